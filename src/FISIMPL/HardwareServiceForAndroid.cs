/*
 * Adapts the platform hardware detector to the FIS camera, microphone and speaker interfaces.
 * Device lists and current devices are read from the detector and converted with FISConverter.
 * Changes are passed back to it, and the cached current mic or speaker record is patched so it
 * matches. Detector volume and preview events are sent on either as JSON-RPC notifications or as
 * this class's own events, depending on FISIMPL.IsRunningJsonRpcMode. Every public method catches
 * and logs its own exceptions, so callers get an empty or default result instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FISLib;
using FISLib.Consultation;
using FISLib.Hardware;
using FISLib.LiveVideo;
using FISLib.Notification;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.FIS.CrossPlatform.Common;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Enum;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware.Interface;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Notification;

namespace FISIMPL
{
    public class HardwareServiceForAndroid : IHardwareService
    {
        /// <summary>
        /// Set once in the constructor and used by every other method. If getting it from
        /// CrossPlatformHelper throws, it stays null, and each later call fails inside its own try
        /// block and is only logged.
        /// </summary>
        private readonly IHardwareDetector _hardwareDetector;
        /// <summary>
        /// Created only in JSON-RPC mode, so it is null otherwise. OnCameraPreviewReceived writes
        /// frames through it only in that mode.
        /// </summary>
        private FileTransferWriter _cameraPreviewFileWriter;
        /// <summary>
        /// One reused frame buffer shared by all preview frames. Event subscribers get this same
        /// instance each time, and the next frame overwrites its bytes, so a subscriber that keeps
        /// a frame must copy it.
        /// </summary>
        private FISVideoFrameData _videoFrameData;

        public event EventHandler<uint> MicVolumeUpdated;

        public event EventHandler<uint> SpeakerVolumeUpdated;



        public event EventHandler<FISVideoFrameData> CameraPreviewImageReceived;

        public event EventHandler<FISMicInfo> CurrentMicVolumeChanged;

        public event EventHandler<FISSpeakerInfo> CurrentSpeakerVolumeChanged;

        public HardwareServiceForAndroid()
        {
            try
            {
                _hardwareDetector = CrossPlatformHelper.Instance.HardwareDetector;
                // The handlers are attached before the writer is built. If the writer throws, the
                // detector events still reach this instance.
                _hardwareDetector.SpeakerVolumeUpdated += OnSpeakerVolumeUpdated;
                _hardwareDetector.MicVolumeUpdated += OnMicVolumeUpdated;
                _hardwareDetector.CameraPreviewImageReceived += OnCameraPreviewReceived;

                // In JSON-RPC mode, preview frames go to a file-transfer writer inside the FIS
                // folder rather than to an in-process event. A null UltrasoundMachineInfo passes a
                // null folder.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    _cameraPreviewFileWriter = new FileTransferWriter("CameraPreviewImageTransferFolderForHardware", "HardwareDataTransferFolder",
                        FISIMPL.UltrasoundMachineInfo?.FISFolder, null);
                    // Turns the writer's log messages into Logger calls of matching severity;
                    // Dispose detaches this handler again.
                    _cameraPreviewFileWriter.LogMsgThrow += OnLogMsgThrow;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid Constructor Error:{ex}");
            }
        }

        public IEnumerable<FISCameraInfo> GetCameraList()
        {
            try
            {
                IEnumerable<HardwareInfo> hardwareData = _hardwareDetector.GetHardwareList(EnumHardwareType.Camera);
                List<FISCameraInfo> result = new List<FISCameraInfo>();
                // A null list from the detector gives an empty result, not an exception.
                if (hardwareData != null)
                {
                    foreach (HardwareInfo data in hardwareData)
                    {
                        result.Add(FISConverter.ConvertHardwareInfoToFISCameraInfo(data));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid GetCameraList Error:{ex}");
                return new List<FISCameraInfo>();
            }
        }

        public IEnumerable<FISMicInfo> GetMicList()
        {
            try
            {
                IEnumerable<HardwareInfo> hardwareData = _hardwareDetector.GetHardwareList(EnumHardwareType.Mic);
                List<FISMicInfo> result = new List<FISMicInfo>();
                if (hardwareData != null)
                {
                    // The current mic is read once before the loop. When its id appears in the
                    // fresh list, its mute and volume are refreshed from that entry and stored
                    // back, so the detector's current-device record matches the hardware state
                    // just enumerated.
                    var currentDevice = _hardwareDetector.GetCurrentMicDevice();
                    foreach (var data in hardwareData)
                    {
                        if (currentDevice != null && currentDevice.Id == data.Id)
                        {
                            currentDevice.IsMute = data.IsMute;
                            currentDevice.Volume = data.Volume;
                            _hardwareDetector.SetCurrenMicDevice(currentDevice);
                        }

                        // Every device is added, including the current one; the sync above does
                        // not change what is returned.
                        result.Add(FISConverter.ConvertHardwareInfoToFISMicInfo(data));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid GetMicList Error:{ex}");
                return new List<FISMicInfo>();
            }
        }

        public IEnumerable<FISSpeakerInfo> GetSpeakerList()
        {
            try
            {
                IEnumerable<HardwareInfo> hardwareData = _hardwareDetector.GetHardwareList(EnumHardwareType.Speaker);
                List<FISSpeakerInfo> result = new List<FISSpeakerInfo>();
                if (hardwareData != null)
                {
                    // Same current-device refresh as in GetMicList, but for speakers, using
                    // SetCurrentSpeakerDevice.
                    var currentDevice = _hardwareDetector.GetCurrentSpeakerDevice();

                    foreach (var data in hardwareData)
                    {
                        if (currentDevice != null && currentDevice.Id == data.Id)
                        {
                            currentDevice.IsMute = data.IsMute;
                            currentDevice.Volume = data.Volume;
                            _hardwareDetector.SetCurrentSpeakerDevice(currentDevice);
                        }


                        result.Add(FISConverter.ConvertHardwareInfoToFISSpeakerInfo(data));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid GetSpeakerList Error:{ex}");
                return new List<FISSpeakerInfo>();
            }
        }

        /// <summary>
        /// First applies the volume to the device, then updates the cached current-mic record only
        /// when micId is the current mic. For example, setting 80 on a non-current mic leaves the
        /// current mic's stored volume unchanged.
        /// </summary>
        public void SetMicVolume(string micId, uint volume)
        {
            try
            {
                _hardwareDetector.SetMicVolume(micId, volume);
                var currentDevice = _hardwareDetector.GetCurrentMicDevice();
                // The id comparison is ordinal string equality, so an id that differs only in case
                // is treated as a different device.
                if (currentDevice != null && currentDevice.Id == micId)
                {
                    currentDevice.Volume = volume;
                    _hardwareDetector.SetCurrenMicDevice(currentDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid SetMicVolume Error:{ex}");
            }
        }

        public void SetSpeakerVolume(string speakerId, uint volume)
        {
            try
            {
                _hardwareDetector.SetSpeakerVolume(speakerId, volume);
                var currentDevice = _hardwareDetector.GetCurrentSpeakerDevice();
                if (currentDevice != null && currentDevice.Id == speakerId)
                {
                    currentDevice.Volume = volume;
                    _hardwareDetector.SetCurrentSpeakerDevice(currentDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid SetSpeakerVolume Error:{ex}");
            }
        }

        /// <summary>
        /// A thin pass-through; the pairing of mic and speaker for the test is left to the
        /// detector, and failures are only logged.
        /// </summary>
        public void StartMicTest(string micId, string speakerId)
        {
            try
            {
                _hardwareDetector.StartMicTest(micId, speakerId);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid StartMicTest Error:{ex}");
            }
        }

        public void StartSpeakerTest(string speakerId, string audioFilePath)
        {
            try
            {
                _hardwareDetector.StartSpeakerTest(speakerId, audioFilePath);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid StartSpeakerTest Error:{ex}");
            }
        }

        public void StopMicTest()
        {
            try
            {
                _hardwareDetector.StopMicTest();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid StopMicTest Error:{ex}");
            }
        }

        public void StopSpeakerTest()
        {
            try
            {
                _hardwareDetector.StopSpeakerTest();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid StopSpeakerTest Error:{ex}");
            }
        }

        /// <summary>
        /// Mirrors SetSpeakerVolume: the mute flag goes to the device first and is copied into the
        /// current-speaker record only when the ids match.
        /// </summary>
        public void SetSpeakerMute(string speakerId, bool isMute)
        {
            try
            {
                _hardwareDetector.SetSpeakerMute(speakerId, isMute);
                var currentDevice = _hardwareDetector.GetCurrentSpeakerDevice();
                if (currentDevice != null && currentDevice.Id == speakerId)
                {
                    currentDevice.IsMute = isMute;
                    _hardwareDetector.SetCurrentSpeakerDevice(currentDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid SetSpeakerMute Error:{ex}");
            }
        }

        public void SetMicMute(string micId, bool isMute)
        {
            try
            {
                _hardwareDetector.SetMicMute(micId, isMute);
                var currentDevice = _hardwareDetector.GetCurrentMicDevice();
                if (currentDevice != null && currentDevice.Id == micId)
                {
                    currentDevice.IsMute = isMute;
                    _hardwareDetector.SetCurrenMicDevice(currentDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid SetMicMute Error:{ex}");
            }
        }

        /// <summary>
        /// The detector subscriptions are removed first, so no more volume or preview callbacks
        /// reach this instance while the writer is being torn down. A second call finds the writer
        /// null and only repeats the harmless unsubscribes.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _hardwareDetector.SpeakerVolumeUpdated -= OnSpeakerVolumeUpdated;
                _hardwareDetector.MicVolumeUpdated -= OnMicVolumeUpdated;
                _hardwareDetector.CameraPreviewImageReceived -= OnCameraPreviewReceived;


                if (_cameraPreviewFileWriter != null)
                {
                    _cameraPreviewFileWriter.Dispose();
                    _cameraPreviewFileWriter.LogMsgThrow -= OnLogMsgThrow;
                    // Setting the field to null is what makes a repeated Dispose skip the writer.
                    _cameraPreviewFileWriter = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid Dispose Error:{ex}");

            }
        }

        public void StartCameraPreview(string cameraId)
        {
            try
            {
                _hardwareDetector.StartCameraPreview(cameraId);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid StartCameraPreview Error:{ex}");
            }
        }

        /// <summary>
        /// Stops whatever preview the detector is running; no camera id is needed.
        /// </summary>
        public void StopCamerPreview()
        {
            try
            {
                _hardwareDetector.StopCameraPreview();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid StopCamerPreview Error:{ex}");
            }
        }

        /// <summary>
        /// Maps the writer's log category to a Logger level. Any category other than Error, Warning
        /// or Verbose, such as an informational one, is written as Info; a null argument is
        /// ignored.
        /// </summary>
        private void OnLogMsgThrow(object sender, FISLogEventArgs e)
        {
            if (e == null)
            {
                return;
            }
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
        /// Copies each detector frame into the shared buffer, then either streams it to the
        /// transfer writer (JSON-RPC mode) or raises CameraPreviewImageReceived. A null frame is
        /// skipped.
        /// </summary>
        private void OnCameraPreviewReceived(object sender, ImageFrameData e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                // The first frame sets the buffer size. A later frame replaces the buffer only
                // when its width or height differs, so frames of the same size reuse one array.
                if (_videoFrameData == null)
                {
                    // Four bytes per pixel; for example a 640x480 frame gives 640*480*4 =
                    // 1,228,800 bytes.
                    _videoFrameData = new FISVideoFrameData(e.Width, e.Height, new byte[e.Width * e.Height * 4]);
                    // The remote side is told the image size whenever the buffer is created or
                    // resized, before the first frame of that size is written, so it can read the
                    // stream with the right dimensions.
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs()
                        {
                            NotificationType = FISNotificationType.OnCameraImageSizeChange,
                            Params = new FISImageSize(e.Width, e.Height)
                        });
                    }
                }
                else if (e.Width != _videoFrameData.Width || e.Height != _videoFrameData.Height)
                {
                    // Width, height and data are changed on the existing object, so any reference
                    // a subscriber holds sees the new size.
                    _videoFrameData.Width = e.Width;
                    _videoFrameData.Height = e.Height;
                    _videoFrameData.Data = new byte[e.Width * e.Height * 4];
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs()
                        {
                            NotificationType = FISNotificationType.OnCameraImageSizeChange,
                            Params = new FISImageSize(e.Width, e.Height)
                        });
                    }
                }

                // The Marshal.Copy overload used here copies e.Size bytes from unmanaged memory
                // into the managed buffer, starting at index 0. A size larger than the buffer
                // throws, and the frame is then logged and dropped.
                System.Runtime.InteropServices.Marshal.Copy(e.Data, _videoFrameData.Data, 0, e.Size);
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    // The whole buffer is written, not just e.Size bytes.
                    _cameraPreviewFileWriter.WriteToFileContinuous(_videoFrameData.Data);
                }
                else
                {
                    CameraPreviewImageReceived?.Invoke(this, _videoFrameData);

                }

            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid OnCameraPreviewReceived Error:{ex}");
            }
        }

        /// <summary>
        /// Converts and applies camera, mic and speaker in that order. If one step throws, the
        /// devices after it are not set, and the error is only logged.
        /// </summary>
        public void SetCurrentHardwareDeviceForConsultation(FISCameraInfo fisCameraInfo, FISMicInfo fisMicInfo,
            FISSpeakerInfo fisSpeakerInfo)
        {
            try
            {
                HardwareInfo cameraInfo = FISConverter.ConvertFISCamearaInfoToHardwareInfo(fisCameraInfo);
                _hardwareDetector.SetCurrentCameraDevice(cameraInfo);
                // The null-conditional keeps the log line from failing when the conversion returns
                // null.
                Logger.WriteLineInfo("HardwareServiceForAndroid Set Current Camera " + cameraInfo?.Id);
                HardwareInfo micInfo = FISConverter.ConvertFISMicInfoToHardwareInfo(fisMicInfo);
                _hardwareDetector.SetCurrenMicDevice(micInfo);
                HardwareInfo speakerInfo = FISConverter.ConvertFISSpeakerInfoToHardwareInfo(fisSpeakerInfo);
                _hardwareDetector.SetCurrentSpeakerDevice(speakerInfo);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid SetCurrentHardwareDeviceForConsultation Error:{ex}");
            }
        }

        /// <summary>
        /// Looks up, in each fresh hardware list, the entry whose id matches the detector's current
        /// device, and returns those entries converted. The mute and volume reported therefore come
        /// from the list, not from the cached current-device records.
        /// </summary>
        public FISHardwareInfo GetCurrentHardwareInfo()
        {
            try
            {
                HardwareInfo currentCameraInfo = _hardwareDetector.GetCurrentCameraDevice();
                // When there is no current camera, the comparison is against a null id, so only an
                // entry whose own id is null would match; otherwise the result is null.
                HardwareInfo cameraInfo = _hardwareDetector.GetHardwareList(EnumHardwareType.Camera)
                    .FirstOrDefault(x => x.Id == currentCameraInfo?.Id);
                HardwareInfo micInfo = _hardwareDetector.GetHardwareList(EnumHardwareType.Mic).FirstOrDefault(x => x.Id == _hardwareDetector.GetCurrentMicDevice()?.Id);
                HardwareInfo speakerInfo = _hardwareDetector.GetHardwareList(EnumHardwareType.Speaker).FirstOrDefault(x => x.Id == _hardwareDetector.GetCurrentSpeakerDevice()?.Id);
                // When the current mic is listed as muted, the mute is applied to the detector
                // again with a null id before the result is built.
                if (micInfo != null && micInfo.IsMute)
                {
                    _hardwareDetector.SetMicMute(null, true);
                }

                FISCameraInfo fisCameraInfo = FISConverter.ConvertHardwareInfoToFISCameraInfo(cameraInfo);
                FISMicInfo fisMicInfo = FISConverter.ConvertHardwareInfoToFISMicInfo(micInfo);
                FISSpeakerInfo fisSpeakerInfo = FISConverter.ConvertHardwareInfoToFISSpeakerInfo(speakerInfo);

                return new FISHardwareInfo(fisCameraInfo, fisMicInfo, fisSpeakerInfo);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid GetCurrentHardwareInfo Error:{ex}");
                // On failure the caller gets a default-constructed FISHardwareInfo rather than
                // null.
                return new FISHardwareInfo();
            }
        }

        /// <summary>
        /// Forwards the detector's mic level either as an OnCommonClientMicVolumeUpdated
        /// notification in JSON-RPC mode or as the MicVolumeUpdated event, never both.
        /// </summary>
        private void OnMicVolumeUpdated(object sender, uint e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs()
                    {
                        Params = e,
                        NotificationType = FISNotificationType.OnCommonClientMicVolumeUpdated
                    });
                }
                else
                {
                    MicVolumeUpdated?.Invoke(this, e);

                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid OnMicVolumeUpdated Error:{ex}");
            }
        }

        /// <summary>
        /// Same routing as OnMicVolumeUpdated, using the speaker notification type and
        /// SpeakerVolumeUpdated.
        /// </summary>
        private void OnSpeakerVolumeUpdated(object sender, uint e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs()
                    {
                        Params = e,
                        NotificationType = FISNotificationType.OnCommonClientSpeakerVolumeUpdated
                    });
                }
                else
                {
                    SpeakerVolumeUpdated?.Invoke(this, e);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForAndroid OnSpeakerVolumeUpdated Error:{ex}");
            }
        }

        /// <summary>
        /// 设置本地麦克风音量
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        public FISResultInfoDTO SetCurrentMicVolume(uint volume)
        {
            try
            {
                // The id is passed as null, so choosing the device is left to the detector. The
                // cached current-mic record is not updated here, unlike in SetMicVolume.
                _hardwareDetector.SetMicVolume(null, volume);
                return new FISResultInfoDTO()
                {
                    IsSuccess = true,
                };
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is returned to the caller in
                // FailMessage as well as logged.
                string errorMsg = $"HardwareServiceForAndroid SetCurrentMicVolume Error:{ex}";
                Alsaren.IUS.Common.Log.Logger.WriteLineError(errorMsg);
                return new FISResultInfoDTO()
                {
                    IsSuccess = false,
                    FailMessage = errorMsg
                };
            }
        }

        /// <summary>
        /// 设置本地扬声器音量
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        public FISResultInfoDTO SetCurrentSpeakerVolume(uint volume)
        {
            try
            {
                // Null id as in SetCurrentMicVolume; the cached current-speaker record is not
                // touched.
                _hardwareDetector.SetSpeakerVolume(null, volume);
                return new FISResultInfoDTO()
                {
                    IsSuccess = true,
                };
            }
            catch (Exception ex)
            {
                string errorMsg = $"HardwareServiceForAndroid SetCurrentSpeakerVolume Error:{ex}";
                Alsaren.IUS.Common.Log.Logger.WriteLineError(errorMsg);
                return new FISResultInfoDTO()
                {
                    IsSuccess = false,
                    FailMessage = errorMsg
                };
            }
        }

        /// <summary>
        /// 设置当前麦克风设备静音
        /// </summary>
        /// <param name="isMute"></param>
        /// <returns></returns>
        public FISResultInfoDTO SetCurrentMicMute(bool isMute)
        {
            try
            {
                // Null id as in the other SetCurrent methods; success means only that the detector
                // call did not throw.
                _hardwareDetector.SetMicMute(null, isMute);
                return new FISResultInfoDTO()
                {
                    IsSuccess = true,
                };
            }
            catch (Exception ex)
            {
                string errorMsg = $"HardwareServiceForAndroid SetCurrentMicMute Error:{ex}";
                Alsaren.IUS.Common.Log.Logger.WriteLineError(errorMsg);
                return new FISResultInfoDTO()
                {
                    IsSuccess = false,
                    FailMessage = errorMsg
                };
            }
        }

        /// <summary>
        /// 设置当前播放设备静音
        /// </summary>
        /// <param name="isMute"></param>
        /// <returns></returns>
        public FISResultInfoDTO SetCurrentSpeakerMute(bool isMute)
        {
            try
            {
                // Null id; any exception becomes IsSuccess false, with the logged message as
                // FailMessage.
                _hardwareDetector.SetSpeakerMute(null, isMute);
                return new FISResultInfoDTO()
                {
                    IsSuccess = true,
                };
            }
            catch (Exception ex)
            {
                string errorMsg = $"HardwareServiceForAndroid SetCurrentSpeakerMute Error:{ex}";
                Alsaren.IUS.Common.Log.Logger.WriteLineError(errorMsg);
                return new FISResultInfoDTO()
                {
                    IsSuccess = false,
                    FailMessage = errorMsg
                };
            }
        }
    }
}
