/*
 * Creates, opens and closes VID and VCE objects. Callers then address each object by the Id string
 * in the returned handle to add or read images, probe and extended data. Each data-carrying
 * operation has two forms. The plain form passes only a description, such as an image's size and
 * byte length or the extended-data length, while the bytes travel separately. The _2 form passes
 * the bytes or the in-memory image directly. Other methods convert extended data and carotid 3D
 * data between byte and object forms.
 */
using System;
using FISLib.Vid.TransVid;

namespace FISLib.Vid
{
    /// <summary>
    /// VID/VCE图像文件服务。
    /// JSON-RPC模式下图像与扩展数据的字节经管道（Windows）或传输文件夹（Android）传递，方法只传描述；
    /// 带_2后缀的方法直接传字节，供进程内使用。
    /// </summary>
    public interface IVidService : IService, IDisposable
    {
        /// <summary>
        /// 创建一个新的VID文件对象
        /// </summary>
        FISAlsarenImageData CreateFISAlsarenImageData(string filePath);

        /// <summary>
        /// 打开VID文件
        /// </summary>
        FISAlsarenImageData OpenFISAlsarenImageData(string filePath);

        /// <summary>
        /// 创建一个新的VCE文件对象
        /// </summary>
        FISAlsarenCameraExtendedData CreateFISAlsarenCameraExtendedData(string filePath);

        /// <summary>
        /// 由VCE字节创建VCE对象
        /// </summary>
        FISAlsarenCameraExtendedData ConvertBytesToFISAlsarenCameraExtendedData(string filePath, byte[] bytes);

        /// <summary>
        /// 设置VID文件的扩展数据，字节经管道/传输文件夹送达
        /// </summary>
        bool SetExtendedData(string fisAlsarenImageDataId, int extendedDataLength);

        /// <summary>
        /// 设置VID文件的扩展数据
        /// </summary>
        bool SetExtendedData_2(string fisAlsarenImageDataId, byte[] extendedData);

        /// <summary>
        /// Turns the tag and value lists into extended-data bytes;
        /// ConvertBytesToTransVidExtendedData takes the opposite direction.
        /// </summary>
        byte[] ConvertTransVidExtendedDataToBytes(TransVidExtendedData transVidExtendedData);

        byte[] ConvertFISVidExtendedDataToBytes(FISVidExtendedData fisVidExtendedData);

        /// <summary>
        /// Takes the VCE object's Id rather than the handle, like the other methods that act on an
        /// object already created or opened.
        /// </summary>
        byte[] ConvertFISAlsarenCameraExtendedDataToBytes(string fisAlsarenCameraExtendedDataId);

        /// <summary>
        /// 设置VID文件的探头信息
        /// </summary>
        bool SetProbe(string fisAlsarenImageDataId, FISAlsarenProbe fisAlsarenProbe);

        /// <summary>
        /// 向VID文件添加图像，图像数据经管道/传输文件夹送达；返回图像数，失败返回-1
        /// </summary>
        int AddImageToVID(string id, TransAlsarenImage transAlsarenImage);

        /// <summary>
        /// 向VID文件添加图像；返回图像数，失败返回-1
        /// </summary>
        int AddImageToVID_2(string id, FISAlsarenImage fisAlsarenImage);

        /// <summary>
        /// 向VCE文件添加图像，图像数据经管道/传输文件夹送达；返回图像数，失败返回-1
        /// </summary>
        int AddImageToVCE(string id, TransAlsarenImage transAlsarenImage);

        /// <summary>
        /// 向VCE文件添加图像；返回图像数，失败返回-1
        /// </summary>
        int AddImageToVCE_2(string id, FISAlsarenImage fisAlsarenImage);

        /// <summary>
        /// 获得图像描述，图像数据经管道/传输文件夹送出
        /// </summary>
        TransAlsarenImage GetImage(string id, int index);

        /// <summary>
        /// 获得图像（仅进程内模式）
        /// </summary>
        FISAlsarenImage GetImage_2(string id, int index, bool isRunningJsonRpcMode);

        /// <summary>
        /// Both close methods take the Id from the handle that the matching create or open call
        /// returned, and return a bool result.
        /// </summary>
        bool CloseFISAlsarenImageData(string id);

        bool CloseFISAlsarenCameraExtendedData(string id);

        /// <summary>
        /// This method and the next form a pair that converts carotid 3D data between bytes and the
        /// transport object.
        /// </summary>
        TransAlsarenCarotid3DPhysicalData ConvertBytesToTransAlsarenCarotid3DPhysicalData(byte[] bytes);

        byte[] ConvertTransAlsarenCarotid3DPhysicalDataToBytes(TransAlsarenCarotid3DPhysicalData transAlsarenCarotid3DPhysicalData);

        /// <summary>
        /// Reads the same bytes either into the in-process dictionary form or into the transport
        /// lists form returned by the next method.
        /// </summary>
        FISVidExtendedData ConvertBytesToFISVidExtendedData(byte[] bytes);

        TransVidExtendedData ConvertBytesToTransVidExtendedData(byte[] bytes);
    }
}
