/*
 * Keeps open VID image-data objects and VCE camera-extended-data objects in concurrent
 * dictionaries under generated string ids. Through IVidService it adds images, probes and extended
 * data, reads images back, and converts related records to and from bytes. In JSON-RPC mode each
 * created or opened object also gets a FileTransferReader, a FileTransferWriter and a byte queue,
 * all keyed by the same id. The reader's DataReceived handler pushes incoming payloads into that
 * queue, and the Trans-typed add methods poll it for the bytes that belong with the metadata they
 * receive. GetImage works the other way: it returns the metadata and sends the raw image bytes out
 * through the writer. The _2 variants take whole FIS objects and use no queue, and the close
 * methods and Dispose detach handlers and drop per-id state.
 */
using FISLib;
using FISLib.Vid;
using FISLib.Vid.TransVid;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.Common.Vid2;
using static Alsaren.vCloud.Common.Vid2.VidConstants;

namespace FISIMPL
{
    #region VidServiceForAndroid
    /// <summary>
    /// 用于操作VID文件的类
    /// </summary>
    class VidServiceForAndroid : IVidService
    {
        #region Private Fields
        /// <summary>
        /// Id prefix for image-data entries. GetImage tells the two dictionaries apart with
        /// StartsWith on this prefix or the camera prefix below. The two prefixes already differ
        /// after "Alsaren", so neither is a prefix of the other and routing is unambiguous.
        /// </summary>
        const string _stringVinnoImageData = nameof(AlsarenImageData);
        const string _stringVinnoCameraExtendedData = nameof(AlsarenCameraExtendedData);
        /// <summary>
        /// Open image-data objects keyed by generated id. In JSON-RPC mode the same id also keys
        /// the reader, writer and receive-queue dictionaries below, so all per-id state has to be
        /// created and removed together.
        /// </summary>
        readonly ConcurrentDictionary<string, AlsarenImageData> _vinnoImageDataList;
        readonly ConcurrentDictionary<string, AlsarenCameraExtendedData> _vinnoCameraExtendedDataList;
        /// <summary>
        /// Reader and writer dictionaries are only created in JSON-RPC mode and stay null
        /// otherwise. Any access must therefore sit behind an IsRunningJsonRpcMode check or use an
        /// id that was registered in that mode.
        /// </summary>
        readonly ConcurrentDictionary<string, FileTransferReader> _fileReaderList;
        readonly ConcurrentDictionary<string, FileTransferWriter> _fileWriterList;
        /// <summary>
        /// FIFO of payloads received for each id. OnDataReceived is the producer. AddImageToVID,
        /// AddImageToVCE and SetExtendedData are the consumers, and each takes exactly one entry
        /// per call, so the sender must deliver payloads in the same order as those calls. Images
        /// and extended data for one id share a single queue.
        /// </summary>
        readonly ConcurrentDictionary<string, ConcurrentQueue<byte[]>> _fileReaderReceiveCache;
        #endregion

        #region Constructor

        /// <summary>
        /// 构造函数
        /// </summary>
        public VidServiceForAndroid()
        {
            // Exceptions are only logged, so a failure here leaves the remaining readonly fields
            // null instead of stopping construction.
            try
            {
                _vinnoImageDataList = new ConcurrentDictionary<string, AlsarenImageData>();
                _vinnoCameraExtendedDataList = new ConcurrentDictionary<string, AlsarenCameraExtendedData>();
                // The transfer dictionaries exist only in this mode. Every later path that creates
                // or tears down channels tests the same static flag, so the flag must not change
                // during the service's lifetime.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    _fileReaderList = new ConcurrentDictionary<string, FileTransferReader>();
                    _fileWriterList = new ConcurrentDictionary<string, FileTransferWriter>();
                    _fileReaderReceiveCache = new ConcurrentDictionary<string, ConcurrentQueue<byte[]>>();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid Constructor Error:{ex}");
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Forwards log events raised by readers and writers to Logger at the matching level. A
        /// null event is ignored, and any category other than Error, Warning or Verbose is written
        /// as info.
        /// </summary>
        private void OnLogMsgThrow(object sender, FISLogEventArgs e)
        {
            if (e == null)
                return;
            switch (e.LogType)
            {
                case FISDeviceLogCategory.Error:
                    Logger.WriteLineError(e.Msg);
                    break;
                case FISDeviceLogCategory.Warning:
                    Logger.WriteLineWarn(e.Msg);
                    break;
                case FISDeviceLogCategory.Verbose:
                    Logger.WriteLineVerbose(e.Msg);
                    break;
                default:
                    Logger.WriteLineInfo(e.Msg);
                    break;
            }
        }
        /// <summary>
        /// 创建一个新的VID文件对象
        /// </summary>
        /// <param name="filePath">VID文件路径</param>
        public FISAlsarenImageData CreateFISAlsarenImageData(string filePath)
        {
            try
            {
                // The object is opened in Write mode, and the converter below is told the same
                // mode.
                var vinnoImageData = new AlsarenImageData(filePath, OperationMode.Write);
                if (vinnoImageData == null)
                {
                    Logger.WriteLineError("Create Vinno Image Data Failed.");
                    return null;
                }
                // The id is the type prefix, a hyphen, and the GUID in "N" format (32 hex digits
                // with no hyphens) upper-cased, for example "AlsarenImageData-" followed by 32
                // uppercase hex characters. It contains no underscore, which OnDataReceived relies
                // on when it splits reader names.
                var id = $"{_stringVinnoImageData}-{Guid.NewGuid().ToString("N").ToUpper()}";
                // Regenerates the id if it collides with one already registered here. Only this
                // dictionary is checked.
                while (_vinnoImageDataList.ContainsKey(id))
                {
                    id = $"{_stringVinnoImageData}-{Guid.NewGuid().ToString("N").ToUpper()}";
                }
                // Outside JSON-RPC mode the converter receives the registered IVidService; in
                // JSON-RPC mode it receives null.
                var fisVinnoImageData = FISConverter.ConvertAlsarenImageDataToFISAlsarenImageData(vinnoImageData, FISOperationMode.Write, id, FISIMPL.IsRunningJsonRpcMode ? null : FISIMPL.GetService<IVidService>());
                // The object is registered before any channel setup. If setup below throws, the
                // catch returns null while the entry stays in this dictionary until it is closed
                // or disposed.
                if (!_vinnoImageDataList.TryAdd(fisVinnoImageData.Id, vinnoImageData))
                {
                    Logger.WriteLineError("Add Vinno Image Data To List Failed.");
                    return null;
                }
                // Creates the channel pair and receive queue for this id. The ContainsKey checks
                // stop a repeat call from registering a second reader or writer for the same id.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    if (!_fileWriterList.ContainsKey(fisVinnoImageData.Id))
                        CreateNewFileWriter(fisVinnoImageData.Id);
                    if (!_fileReaderList.ContainsKey(fisVinnoImageData.Id))
                        CreateNewFileReader(fisVinnoImageData.Id);
                    if (!_fileReaderReceiveCache.ContainsKey(fisVinnoImageData.Id))
                    {
                        // A failed add throws into the catch below, which logs it and returns null
                        // to the caller.
                        if (!_fileReaderReceiveCache.TryAdd(id, new ConcurrentQueue<byte[]>()))
                        {
                            throw new Exception($"Try Add FileReaderReceiveCache {id} Error");
                        }
                    }
                }
                return fisVinnoImageData;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid CreateFISVinnoImageData Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// Creates the outgoing channel for an id. Its name is a fixed prefix, an underscore and
        /// the id, and it lives in the data-transfer folder under the machine's FIS folder, which
        /// is passed as null when no machine info is set. Throws if a writer is already registered
        /// for the id.
        /// </summary>
        private void CreateNewFileWriter(string id)
        {
            var writer = new FileTransferWriter($"{nameof(VidFromServiceToUltraImageTrannsferFolder)}_{id}", nameof(VidDataTransferFolder), FISIMPL.UltrasoundMachineInfo?.FISFolder);
            if (!_fileWriterList.TryAdd(id, writer))
            {
                throw new Exception($"Try Add File Writer {writer.Name} Error");
            }
            writer.LogMsgThrow += OnLogMsgThrow;
        }

        /// <summary>
        /// Creates the incoming channel with the same prefix_id name shape. OnDataReceived recovers
        /// the id from this name, so the naming format here and the split there must stay in step.
        /// </summary>
        private void CreateNewFileReader(string id)
        {
            var reader = new FileTransferReader($"{nameof(VidFromUltraToServiceImageTrannsferFolder)}_{id}", nameof(VidDataTransferFolder), FISIMPL.UltrasoundMachineInfo?.FISFolder);
            if (!_fileReaderList.TryAdd(id, reader))
            {
                throw new Exception($"Try Add File Reader {reader.Name} Error");
            }
            reader.LogMsgThrow += OnLogMsgThrow;
            // The handler is attached before continuous reading starts, so a block that arrives
            // immediately still reaches the queue.
            reader.DataReceived += OnDataReceived;
            reader.StartContinuousRead();
        }

        /// <summary>
        /// 通过VID文件路径打开VID文件
        /// </summary>
        /// <param name="filePath">VID文件路径</param>
        public FISAlsarenImageData OpenFISAlsarenImageData(string filePath)
        {
            try
            {
                // Follows the same registration path as CreateFISAlsarenImageData but opens in
                // Read mode. It first returns null when the path does not exist, without creating
                // an id or channels.
                if (!File.Exists(filePath))
                {
                    Logger.WriteLineError("Vinno Image Data is Not Exist.");
                    return null;
                }
                var vinnoImageData = new AlsarenImageData(filePath, OperationMode.Read);
                if (vinnoImageData == null)
                {
                    Logger.WriteLineError("Open Vinno Image Data Failed.");
                    return null;
                }
                var id = $"{_stringVinnoImageData}-{Guid.NewGuid().ToString("N").ToUpper()}";
                while (_vinnoImageDataList.ContainsKey(id))
                {
                    id = $"{_stringVinnoImageData}-{Guid.NewGuid().ToString("N").ToUpper()}";
                }
                var fisVinnoImageData = FISConverter.ConvertAlsarenImageDataToFISAlsarenImageData(vinnoImageData, FISOperationMode.Read, id, FISIMPL.IsRunningJsonRpcMode ? null : FISIMPL.GetService<IVidService>());
                // As in the create path, the object is registered before channels are set up, so a
                // setup failure leaves it registered while null is returned.
                if (!_vinnoImageDataList.TryAdd(fisVinnoImageData.Id, vinnoImageData))
                {
                    Logger.WriteLineError("Add Vinno Image Data To List Failed.");
                    return null;
                }
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    if (!_fileWriterList.ContainsKey(fisVinnoImageData.Id))
                        CreateNewFileWriter(fisVinnoImageData.Id);
                    if (!_fileReaderList.ContainsKey(fisVinnoImageData.Id))
                        CreateNewFileReader(fisVinnoImageData.Id);
                    if (!_fileReaderReceiveCache.ContainsKey(fisVinnoImageData.Id))
                    {
                        if (!_fileReaderReceiveCache.TryAdd(id, new ConcurrentQueue<byte[]>()))
                        {
                            throw new Exception($"Try Add FileReaderReceiveCache {id} Error");
                        }
                    }
                }
                return fisVinnoImageData;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid OpenFISVinnoImageData Error:{ex}");
                return null;
            }
        }
        /// <summary>
        /// 创建一个新的VCE文件对象
        /// </summary>
        /// <param name="filePath">VCE文件路径</param>
        public FISAlsarenCameraExtendedData CreateFISAlsarenCameraExtendedData(string filePath)
        {
            try
            {
                var vinnoCameraExtendedData = new AlsarenCameraExtendedData(filePath);
                if (vinnoCameraExtendedData == null)
                {
                    Logger.WriteLineError("Create Vinno Camera Extended Data Failed.");
                    return null;
                }
                // Camera-extended-data ids use the camera prefix, which sends them to the camera
                // dictionary in GetImage, GetImage_2 and the VCE add methods.
                var id = $"{_stringVinnoCameraExtendedData}-{Guid.NewGuid().ToString("N").ToUpper()}";
                while (_vinnoCameraExtendedDataList.ContainsKey(id))
                {
                    id = $"{_stringVinnoCameraExtendedData}-{Guid.NewGuid().ToString("N").ToUpper()}";
                }
                // Registered in Write mode; the bytes-based constructor further down registers in
                // Read mode instead.
                var fisVinnoCameraExtendedData = FISConverter.ConvertAlsarenCameraExtendedDataToFISAlsarenCameraExtendedData(vinnoCameraExtendedData, FISOperationMode.Write, id, FISIMPL.IsRunningJsonRpcMode ? null : FISIMPL.GetService<IVidService>());
                if (!_vinnoCameraExtendedDataList.TryAdd(fisVinnoCameraExtendedData.Id, vinnoCameraExtendedData))
                {
                    Logger.WriteLineError("Add Vinno Camera Extended Data To List Failed.");
                    return null;
                }
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    if (!_fileWriterList.ContainsKey(fisVinnoCameraExtendedData.Id))
                        CreateNewFileWriter(fisVinnoCameraExtendedData.Id);
                    if (!_fileReaderList.ContainsKey(fisVinnoCameraExtendedData.Id))
                        CreateNewFileReader(fisVinnoCameraExtendedData.Id);
                    if (!_fileReaderReceiveCache.ContainsKey(fisVinnoCameraExtendedData.Id))
                    {
                        if (!_fileReaderReceiveCache.TryAdd(id, new ConcurrentQueue<byte[]>()))
                        {
                            throw new Exception($"Try Add FileReaderReceiveCache {id} Error");
                        }
                    }
                }
                return fisVinnoCameraExtendedData;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid CreateFISVinnoCameraExtendedData Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// Parses serialized camera-extended-data bytes with the given path and registers the
        /// result in Read mode. It uses the same id scheme, channels and queue as the create path.
        /// Returns null if parsing yields null or anything throws.
        /// </summary>
        public FISAlsarenCameraExtendedData ConvertBytesToFISAlsarenCameraExtendedData(string filePath, byte[] bytes)
        {
            try
            {
                var vinnoCameraExtendedData = AlsarenCameraExtendedData.FromBytes(bytes, filePath);
                if (vinnoCameraExtendedData == null)
                {
                    Logger.WriteLineError("Create Vinno Camera Extended Data Failed.");
                    return null;
                }
                var id = $"{_stringVinnoCameraExtendedData}-{Guid.NewGuid().ToString("N").ToUpper()}";
                while (_vinnoCameraExtendedDataList.ContainsKey(id))
                {
                    id = $"{_stringVinnoCameraExtendedData}-{Guid.NewGuid().ToString("N").ToUpper()}";
                }
                var fisVinnoCameraExtendedData = FISConverter.ConvertAlsarenCameraExtendedDataToFISAlsarenCameraExtendedData(vinnoCameraExtendedData, FISOperationMode.Read, id, FISIMPL.IsRunningJsonRpcMode ? null : FISIMPL.GetService<IVidService>());
                if (!_vinnoCameraExtendedDataList.TryAdd(fisVinnoCameraExtendedData.Id, vinnoCameraExtendedData))
                {
                    Logger.WriteLineError("Add Vinno Camera Extended Data To List Failed.");
                    return null;
                }
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    if (!_fileWriterList.ContainsKey(fisVinnoCameraExtendedData.Id))
                        CreateNewFileWriter(fisVinnoCameraExtendedData.Id);
                    if (!_fileReaderList.ContainsKey(fisVinnoCameraExtendedData.Id))
                        CreateNewFileReader(fisVinnoCameraExtendedData.Id);
                    if (!_fileReaderReceiveCache.ContainsKey(fisVinnoCameraExtendedData.Id))
                    {
                        if (!_fileReaderReceiveCache.TryAdd(id, new ConcurrentQueue<byte[]>()))
                        {
                            throw new Exception($"Try Add FileReaderReceiveCache {id} Error");
                        }
                    }
                }
                return fisVinnoCameraExtendedData;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid ConvertBytesToFISVinnoCameraExtendedData Error:{ex}");
                return null;
            }
        }
        /// <summary>
        /// 通过Vinno Image Data对象Id添加VidExtendedData
        /// </summary>
        /// <param name="fisVinnoImageDataId">Vinno Image Data对象的Id</param>
        /// <param name="extendedDataLength">VidExtendedData的长度</param>
        public bool SetExtendedData(string fisVinnoImageDataId, int extendedDataLength)
        {
            try
            {
                byte[] extendedDataBytes = null;
                // Only ids registered in JSON-RPC mode have a queue, so any other id fails here
                // with false.
                if (!_fileReaderReceiveCache.ContainsKey(fisVinnoImageDataId))
                {
                    Logger.WriteLineError($"SetExtendedData FileReaderReceiveCache Doesn't contain Id:{fisVinnoImageDataId},");
                    return false;
                }
                int waitCount = 0;
                // Polls the id's queue every 10 ms, giving up after 100 empty tries (100 × 10 ms ≈
                // 1 s) while waiting for the extended-data bytes from the reader channel. The loop
                // exits at once when a payload is dequeued.
                while (!_fileReaderReceiveCache[fisVinnoImageDataId].TryDequeue(out extendedDataBytes) && waitCount < 100)//最长等待1s
                {
                    Thread.Sleep(10);
                    waitCount++;
                }
                // TryDequeue sets the out value to null on failure, so null here means the wait
                // ran out with the queue still empty.
                if (extendedDataBytes == null)
                {
                    Logger.WriteLineError($"FileReaderReceiveCache SetExtendedData Failed,Id:{fisVinnoImageDataId},");
                    return false;
                }

                // The payload has already been dequeued at this point, so if the id is not an open
                // image-data object, those bytes are consumed and lost.
                if (!_vinnoImageDataList.TryGetValue(fisVinnoImageDataId, out var vinnoImageData))
                {
                    Logger.WriteLineError("The Vid File isn't open.");
                    return false;
                }

                vinnoImageData.AddExtendedData(extendedDataBytes);

                _vinnoImageDataList[fisVinnoImageDataId] = vinnoImageData;
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid Set Extended Data Error,ex{ex}");
                return false;
            }
        }

        /// <summary>
        /// Takes the extended-data bytes directly instead of from the receive queue, so it needs no
        /// transfer channel and no wait. It works in either mode as long as the id is open.
        /// </summary>
        public bool SetExtendedData_2(string fisVinnoImageDataId, byte[] extendedData)
        {
            try
            {
                if (!_vinnoImageDataList.TryGetValue(fisVinnoImageDataId, out var vinnoImageData))
                {
                    Logger.WriteLineError("The Vid File isn't open.");
                    return false;
                }
                vinnoImageData.AddExtendedData(extendedData);

                _vinnoImageDataList[fisVinnoImageDataId] = vinnoImageData;
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForWindows Set Extended Data Error,ex{ex}");
                return false;
            }
        }

        /// <summary>
        /// 将TransVidExtendedData对象转成byte[]
        /// </summary>
        /// <param name="transVidExtendedData">TransVidExtendedData对象</param>
        /// <returns>VidExtendedData的byte[]形式</returns>
        public byte[] ConvertTransVidExtendedDataToBytes(TransVidExtendedData transVidExtendedData)
        {
            try
            {
                var vidExtendedData = FISConverter.ConvertTransVidExtendedDataToVidExtendedData(transVidExtendedData);
                // A null converter result gives null, and any exception from conversion or ToBytes
                // is logged and also gives null.
                return vidExtendedData == null ? null : vidExtendedData.ToBytes();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid ConvertTransVidExtendedDataToBytes Error,ex{ex}");
                return null;
            }
        }

        public byte[] ConvertFISVidExtendedDataToBytes(FISVidExtendedData fisVidExtendedData)
        {
            try
            {
                var vidExtendedData = FISConverter.ConvertFISVidExtendedDataToVidExtendedData(fisVidExtendedData);
                // Same shape as the Trans variant, starting from the FIS type instead.
                return vidExtendedData == null ? null : vidExtendedData.ToBytes();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForWindows ConvertTransVidExtendedDataToBytes Error,ex{ex}");
                return null;
            }
        }

        public byte[] ConvertFISAlsarenCameraExtendedDataToBytes(string fisVinnoCameraExtendedDataId)
        {
            try
            {
                // Serializes an open camera-extended-data object. An unknown id gives null, not an
                // exception.
                if (!_vinnoCameraExtendedDataList.TryGetValue(fisVinnoCameraExtendedDataId, out var vinnoCameraExtendedData))
                {
                    Logger.WriteLineError("The VCE File isn't open.");
                    return null;
                }

                return vinnoCameraExtendedData.ToBytes();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid ConvertFISVinnoCameraExtendedDataToBytes Error,ex{ex}");
                return null;
            }
        }

        /// <summary>
        /// 向VID的文件添加探头型号
        /// </summary>
        /// <param name="fisVinnoImageDataId">Vinno Image Data对象的Id</param>
        /// <param name="fisVinnoProbe">探头信息</param>
        public bool SetProbe(string fisVinnoImageDataId, FISAlsarenProbe fisVinnoProbe)
        {
            try
            {
                // Probes can only be added to image-data objects; camera ids fail this lookup and
                // return false.
                if (!_vinnoImageDataList.TryGetValue(fisVinnoImageDataId, out var vinnoImageData))
                {
                    Logger.WriteLineError("The VID File isn't open.");
                    return false;
                }
                // Converts the FIS probe to the library type before adding it. A conversion
                // exception is caught and returns false.
                var vinnoProbe = FISConverter.ConvertFISAlsarenProbeToAlsarenProbe(fisVinnoProbe);
                vinnoImageData.AddProbe(vinnoProbe);
                _vinnoImageDataList[fisVinnoImageDataId] = vinnoImageData;
                return true;
            }
            catch(Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid Set Probe Error,ex:{ex}");
                return false;
            }
        }
        /// <summary>
        /// 向VID文件添加图像对象
        /// </summary>
        /// <param name="id">Vinno Image Data对象的Id</param>
        /// <param name="transVinnoImage">VinnoImage对象</param>
        public int AddImageToVID(string id, TransAlsarenImage transVinnoImage)
        {
            try
            {
                byte[] imageBytes = null;
                // Requires a receive queue for the id, which only exists for objects registered in
                // JSON-RPC mode.
                if (!_fileReaderReceiveCache.ContainsKey(id))
                {
                    Logger.WriteLineError($"AddImageToVID FileReaderReceiveCache Doesn't contain Id:{id},");
                    return -1;
                }
                int waitCount = 0;
                // Waits up to 50 × 10 ms = 500 ms for the image bytes, half the wait
                // SetExtendedData allows.
                while (!_fileReaderReceiveCache[id].TryDequeue(out imageBytes) && waitCount < 50)//最长等待500ms
                {
                    Thread.Sleep(10);
                    waitCount++;
                }
                if (imageBytes == null)
                {
                    Logger.WriteLineError($"AddImageToVID FileReaderReceiveCache Get Image Failed,Id:{id},Index:{transVinnoImage.Index},Length:{transVinnoImage?.Length}");
                    return -1;
                }
                // Combines the metadata from transVinnoImage with the dequeued bytes into one
                // image. As in SetExtendedData, the bytes are consumed before the open check, so a
                // missing id discards them.
                var vinnoImage = FISConverter.ConvertTransAlsarenImageToAlsarenImage(transVinnoImage, imageBytes);
                if (!_vinnoImageDataList.TryGetValue(id, out var vinnoImageData))
                {
                    Logger.WriteLineError("The VID File isn't open.");
                    return -1;
                }
                vinnoImageData.AddImage(vinnoImage);
                _vinnoImageDataList[id] = vinnoImageData;
                // Returns the image count after the add, for example 1 after the first image.
                // Every failure path returns -1 instead.
                return vinnoImageData.ImageCount;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid Add Image To VID error:{ex}");
                return -1;
            }
        }
        /// <summary>
        /// Takes a complete FIS image, including its data, so there is no queue wait and no
        /// dependence on transfer channels.
        /// </summary>
        public int AddImageToVID_2(string id, FISAlsarenImage fisVinnoImage)
        {
            try
            {
                var vinnoImage = FISConverter.ConvertFISAlsarenImageToAlsarenImage(fisVinnoImage);
                if (!_vinnoImageDataList.TryGetValue(id, out var vinnoImageData))
                {
                    Logger.WriteLineError("The VID File isn't open.");
                    return -1;
                }
                vinnoImageData.AddImage(vinnoImage);
                _vinnoImageDataList[id] = vinnoImageData;
                return vinnoImageData.ImageCount;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid Add Image To VID error:{ex}");
                return -1;
            }
        }
        /// <summary>
        /// 向VCE文件添加图像对象
        /// </summary>
        /// <param name="id">Vinno Image Data对象的Id</param>
        /// <param name="transVinnoImage">VinnoImage对象</param>
        public int AddImageToVCE(string id, TransAlsarenImage transVinnoImage)
        {
            try
            {
                byte[] imageBytes = null;
                // Same queue precondition as AddImageToVID, but the image goes into an open
                // camera-extended-data object.
                if (!_fileReaderReceiveCache.ContainsKey(id))
                {
                    Logger.WriteLineError($"AddImageToVCE FileReaderReceiveCache Doesn't contain Id:{id},");
                    return -1;
                }
                int waitCount = 0;
                // Waits up to 50 × 10 ms = 500 ms for the pixel bytes belonging to this call.
                while (!_fileReaderReceiveCache[id].TryDequeue(out imageBytes) && waitCount < 50)//最长等待500ms
                {
                    Thread.Sleep(10);
                    waitCount++;
                }
                if (imageBytes == null)
                {
                    Logger.WriteLineError($"AddImageToVCE FileReaderReceiveCache Get Image Failed,Id:{id},Index:{transVinnoImage.Index},Length:{transVinnoImage?.Length}");
                    return -1;
                }
                var vinnoImage = FISConverter.ConvertTransAlsarenImageToAlsarenImage(transVinnoImage, imageBytes);
                if (!_vinnoCameraExtendedDataList.TryGetValue(id, out var vinnoCameraExtendedData))
                {
                    Logger.WriteLineError("The VCE File isn't open.");
                    return -1;
                }
                vinnoCameraExtendedData.AddImage(vinnoImage);
                _vinnoCameraExtendedDataList[id] = vinnoCameraExtendedData;
                // Returns the camera object's image count after the add, or -1 on any failure.
                return vinnoCameraExtendedData.ImageCount;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid Add Image To VCE error:{ex}");
                return -1;
            }
        }
        /// <summary>
        /// Direct variant for VCE objects that takes the image with its data, so it uses no queue.
        /// </summary>
        public int AddImageToVCE_2(string id, FISAlsarenImage fisVinnoImage)
        {
            try
            {
                var vinnoImage = FISConverter.ConvertFISAlsarenImageToAlsarenImage(fisVinnoImage);
                if (!_vinnoCameraExtendedDataList.TryGetValue(id, out var vinnoCameraExtendedData))
                {
                    Logger.WriteLineError("The VCE File isn't open.");
                    return -1;
                }
                vinnoCameraExtendedData.AddImage(vinnoImage);
                _vinnoCameraExtendedDataList[id] = vinnoCameraExtendedData;
                return vinnoCameraExtendedData.ImageCount;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid Add Image To VCE error:{ex}");
                return -1;
            }
        }
        /// <summary>
        /// 通过Vid对象的ID和图像对象的Index获取图像对象
        /// </summary>
        /// <param name="id">Vinno Image Data对象的Id</param>
        /// <param name="index">图像对象的Index</param>
        /// <returns>VinnoImage对象</returns>
        public TransAlsarenImage GetImage(string id, int index)
        {
            try
            {
                AlsarenImage vinnoImage = null;
                // The id prefix picks the dictionary. An id with neither prefix leaves vinnoImage
                // null and passes it to the converter.
                if (id.StartsWith(_stringVinnoImageData))
                {
                    if (!_vinnoImageDataList.TryGetValue(id, out var vinnoImageData))
                    {
                        Logger.WriteLineError("The VID File isn't open.");
                        return null;
                    }
                    vinnoImage = vinnoImageData.GetImage(index);
                }
                else if (id.StartsWith(_stringVinnoCameraExtendedData))
                {
                    if (!_vinnoCameraExtendedDataList.TryGetValue(id, out var vinnoCameraExtendedData))
                    {
                        Logger.WriteLineError("The VCE File isn't open.");
                        return null;
                    }
                    vinnoImage = vinnoCameraExtendedData.GetImage(index);
                }
                var transVinnoImage = FISConverter.ConvertAlsarenImageToTransAlsarenImage(vinnoImage);
                // A null conversion returns before anything is written to the channel.
                if (transVinnoImage == null)
                    return null;
                // The metadata goes back to the caller while the image bytes go out over the id's
                // writer. A writer must be registered under the id; otherwise the lookup throws
                // and the catch returns null.
                _fileWriterList[id].WriteToFileContinuous(vinnoImage.ImageData);
                return transVinnoImage;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid GetImage error:{ex}");
                return null;
            }
        }
        /// <summary>
        /// 通过Vid对象的ID和图像对象的Index获取图像对象
        /// </summary>
        /// <param name="id">Vinno Image Data对象的Id</param>
        /// <param name="index">图像对象的Index</param>
        /// <returns>VinnoImage对象</returns>
        public FISAlsarenImage GetImage_2(string id, int index, bool isRunningJsonRpcMode)
        {
            try
            {
                // Only the flag passed in is tested, not FISIMPL.IsRunningJsonRpcMode. When it is
                // true, the method returns null without any lookup.
                if (!isRunningJsonRpcMode)
                {
                    AlsarenImage vinnoImage = null;
                    if (id.StartsWith(_stringVinnoImageData))
                    {
                        if (!_vinnoImageDataList.TryGetValue(id, out var vinnoImageData))
                        {
                            Logger.WriteLineError("The VID File isn't open.");
                            return null;
                        }
                        vinnoImage = vinnoImageData.GetImage(index);
                    }
                    else if (id.StartsWith(_stringVinnoCameraExtendedData))
                    {
                        if (!_vinnoCameraExtendedDataList.TryGetValue(id, out var vinnoCameraExtendedData))
                        {
                            Logger.WriteLineError("The VCE File isn't open.");
                            return null;
                        }
                        vinnoImage = vinnoCameraExtendedData.GetImage(index);
                    }
                    // Returns the whole image, data included, directly instead of sending the
                    // bytes through a writer.
                    return FISConverter.ConvertAlsarenImageToFISAlsarenImage(vinnoImage);
                }
                else
                    return null;
                
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid GetImage error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// 关闭VID文件
        /// </summary>
        /// <param name="id">Vinno Image Data对象的Id</param>
        public bool CloseFISAlsarenImageData(string id)
        {
            try
            {
                // In JSON-RPC mode, removes the id's channels and queue first, then the data
                // object. Each TryRemove is skipped quietly if nothing was registered.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    if (_fileReaderList.TryRemove(id, out var reader))
                    {
                        // DataReceived is detached before Dispose so the reader no longer feeds
                        // this service's queues.
                        reader.DataReceived -= OnDataReceived;
                        reader.Dispose();
                        reader.LogMsgThrow -= OnLogMsgThrow;
                    }
                    if (_fileWriterList.TryRemove(id, out var writer))
                    {
                        writer.Dispose();
                        writer.LogMsgThrow -= OnLogMsgThrow;
                    }
                    // Any payloads still queued for the id are dropped along with the queue.
                    _fileReaderReceiveCache.TryRemove(id, out var cache);
                }
                // Only the image dictionary is searched, so true means an open VID object was
                // found, removed and disposed. Any other id returns false.
                if (_vinnoImageDataList.TryRemove(id, out var vinnoImageData))
                {
                    vinnoImageData.Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid CloseFISVinnoImageData error:{ex}");
                return false;
            }

        }
        /// <summary>
        /// 关闭VCE文件
        /// </summary>
        /// <param name="id">Vinno Image Data对象的Id</param>
        public bool CloseFISAlsarenCameraExtendedData(string id)
        {
            try
            {
                // Same teardown order as CloseFISAlsarenImageData: channels and queue, then the
                // camera object.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    if (_fileReaderList.TryRemove(id, out var reader))
                    {
                        reader.DataReceived -= OnDataReceived;
                        reader.Dispose();
                        reader.LogMsgThrow -= OnLogMsgThrow;
                    }
                    if (_fileWriterList.TryRemove(id, out var writer))
                    {
                        writer.Dispose();
                        writer.LogMsgThrow -= OnLogMsgThrow;
                    }
                    _fileReaderReceiveCache.TryRemove(id, out var cache);
                }
                // Only the camera dictionary is searched; true means an open VCE object was
                // removed and disposed.
                if (_vinnoCameraExtendedDataList.TryRemove(id, out var vinnoCameraExtendedData))
                {
                    vinnoCameraExtendedData.Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid CloseFISVinnoCameraExtendedData error:{ex}");
                return false;
            }
        }

        public TransAlsarenCarotid3DPhysicalData ConvertBytesToTransAlsarenCarotid3DPhysicalData(byte[] bytes)
        {
            try
            {
                // Null or empty input returns null without calling FromBytes.
                if (bytes == null || !bytes.Any())
                    return null;
                return FISConverter.ConvertAlsarenCarotid3DPhysicalDataToTransAlsarenCarotid3DPhysicalData(AlsarenCarotid3DPhysicalData.FromBytes(bytes));
            }
            catch(Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid ConvertBytesToTransVinnoCarotid3DPhysicalData error:{ex}");
                return null;
            }
        }

        public byte[] ConvertTransAlsarenCarotid3DPhysicalDataToBytes(TransAlsarenCarotid3DPhysicalData transVinnoCarotid3DPhysicalData)
        {
            try
            {
                // There is no input guard here. Any exception from conversion or ToBytes is logged
                // and returns null.
                return FISConverter.ConvertTransAlsarenCarotid3DPhysicalDataToAlsarenCarotid3DPhysicalData(transVinnoCarotid3DPhysicalData).ToBytes();
            }
            catch(Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid ConvertTransVinnoCarotid3DPhysicalDataToBytes error:{ex}");
                return null;
            }
        }

        public FISVidExtendedData ConvertBytesToFISVidExtendedData(byte[] bytes)
        {
            try
            {
                // Unlike the carotid method, this has no empty-input guard. Parse failures end in
                // the catch and return null.
                return FISConverter.ConvertVidExtendedDataToFISVidExtendData(VidExtendedData.FromBytes(bytes));
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForWindows ConvertBytesToFISVidExtendedData error:{ex}");
                return null;
            }
        }

        public TransVidExtendedData ConvertBytesToTransVidExtendedData(byte[] bytes)
        {
            try
            {
                // Same parsing as the FIS variant, converted to the Trans type instead.
                return FISConverter.ConvertVidExtendedDataToTransVidExtendData(VidExtendedData.FromBytes(bytes));
            }
            catch(Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid ConvertBytesToTransVidExtendedData error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Teardown order is writers, readers, queues, then data objects. Keys are copied
                // with ToArray so each entry present at the start is removed and disposed once.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    foreach (var key in _fileWriterList.Keys.ToArray())
                    {
                        if (_fileWriterList.TryRemove(key, out var writer))
                        {
                            writer.Dispose();
                            writer.LogMsgThrow -= OnLogMsgThrow;
                        }
                    }
                    // Clear after the loop also drops any entry added while the loop was running.
                    _fileWriterList.Clear();
                    foreach (var key in _fileReaderList.Keys.ToArray())
                    {
                        if (_fileReaderList.TryRemove(key, out var reader))
                        {
                            // The handler is detached before Dispose, matching the order used by
                            // the close methods.
                            reader.DataReceived -= OnDataReceived;
                            reader.Dispose();
                            reader.LogMsgThrow -= OnLogMsgThrow;
                        }
                    }
                    _fileReaderList.Clear();
                    foreach (var key in _fileReaderReceiveCache.Keys.ToArray())
                    {
                        _fileReaderReceiveCache.TryRemove(key, out var cache);
                    }
                    _fileReaderReceiveCache.Clear();
                }
                // Data objects are disposed in either mode, since their dictionaries always exist.
                foreach (var key in _vinnoImageDataList.Keys.ToArray())
                {
                    if (_vinnoImageDataList.TryRemove(key, out var vinnoImageData))
                    {
                        vinnoImageData.Dispose();
                    }
                }
                foreach (var key in _vinnoCameraExtendedDataList.Keys.ToArray())
                {
                    if (_vinnoCameraExtendedDataList.TryRemove(key, out var vinnoCameraExtendedData))
                    {
                        vinnoCameraExtendedData.Dispose();
                    }
                }
                _vinnoImageDataList.Clear();
                _vinnoCameraExtendedDataList.Clear();
            }
            catch (Exception ex)
            {
                // An exception stops the remaining steps, so later dictionaries may keep entries.
                // It is logged and not rethrown.
                Logger.WriteLineError($"VidServiceForAndroid Dispose error:{ex}");
            }
        }

        /// <summary>
        /// Runs from the reader's callback, and sender must be a FileTransferReader. Each received
        /// block is appended to the queue of the id encoded in the reader's name.
        /// </summary>
        private void OnDataReceived(object sender, byte[] e)
        {
            try
            {
                var reader = (FileTransferReader)sender;
                // Reader names are prefix_id, and neither the nameof prefix nor the generated id
                // contains an underscore, so element 1 is the whole id. For example,
                // "VidFromUltraToServiceImageTrannsferFolder_AlsarenImageData-ABC" yields
                // "AlsarenImageData-ABC".
                var id = reader.Name.Split('_')[1];
                // Blocks that arrive after the id's queue was removed are logged and dropped.
                if (!_fileReaderReceiveCache.ContainsKey(id))
                {
                    Logger.WriteLineError($"OnDataReceived FileReaderReceiveCache Doesn't contain Id:{id},");
                    return;
                }
                // Enqueue order is the arrival order, which the polling consumers depend on to
                // match bytes to calls.
                _fileReaderReceiveCache[id].Enqueue(e);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"VidServiceForAndroid OnDataReceived Error:{ex}");
            }
        }
        #endregion
    }
    #endregion
}
