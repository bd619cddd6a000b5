using System;
using System.Collections.Generic;

namespace FISLib.LiveVideo
{
    /// <summary>
    /// 直播（摄像头与超声图像推流）服务
    /// </summary>
    public interface ILiveVideoService : IService, IDisposable
    {
        /// <summary>
        /// 摄像头预览图像到达（仅进程内模式；JSON-RPC模式下图像经管道/传输文件夹送出）
        /// </summary>
        event EventHandler<FISImageFrameData> PreviewCameraCaptured;

        /// <summary>
        /// 截图生成，参数为文件路径
        /// </summary>
        event EventHandler<string> CaptureImageGenerated;

        /// <summary>
        /// 录像生成，参数为文件路径
        /// </summary>
        event EventHandler<string> RecordVideoGenerated;

        /// <summary>
        /// 修改摄像头与直播设置
        /// </summary>
        void ChangeCameraSetting(CameraSetting cameraSetting);

        /// <summary>
        /// 修改Sonopost多路直播设置
        /// </summary>
        void ChangeCameraSettingForSonopost(CameraSettingForSonopost cameraSetting);

        /// <summary>
        /// 开始网速测试
        /// </summary>
        bool StartSpeedTest();

        /// <summary>
        /// 超声图像已送出（图像数据经管道/传输文件夹送达）
        /// </summary>
        void CapturedUSImageData(int length, int width, int height);

        List<string> GetBrandList();

        List<string> GetModelList(string brand);

        FISDeviceRecommandResolution GetRecommandResolution(string brand, string model);

        /// <summary>
        /// 开始或停止实时截图
        /// </summary>
        void ChangeRealTimeCaptureSetting(bool isStart);

        /// <summary>
        /// 截取当前图像
        /// </summary>
        void CaptureCurrentImage();

        void StartRecordVideo();

        void StopRecordVideo(bool isTimeOut);

        /// <summary>
        /// 重新上传剩余的VID
        /// </summary>
        void ReUploadRestVid();
    }
}
