/*
 * Wraps a shared hardware detector and exposes camera, mic and speaker listing, volume, mute, test
 * and preview operations on it. Events from the detector are relayed one of two ways. In JSON-RPC
 * mode they go out as notifications through NotificationSender, and camera frames go out through a
 * named pipe. Otherwise they are raised as this class's own events. Setters that change a device
 * by id also update the detector's stored "current device" record when that id is the current one,
 * so later reads of the current device agree with the hardware. Most methods log exceptions and
 * swallow them; the per-id volume and mute setters rethrow, and the SetCurrent… methods turn
 * failures into result objects.
 */
using FISLib;
using FISLib.Hardware;
using FISLib.LiveVideo;
using FISLib.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.FIS.CrossPlatform.Common;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Enum;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware.Interface;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;

namespace FISIMPL
{
    public class HardwareServiceForWindows : IHardwareService
    {
        /// <summary>
        /// Taken from CrossPlatformHelper in the constructor and never reassigned. If it is null,
        /// no handlers are attached and every later call on it throws NullReferenceException, which
        /// each method's catch handles.
        /// </summary>
        private readonly IHardwareDetector _hardwareDetector;
        /// <summary>
        /// Id recorded by StartMicTest so that StopMicTest can read that mic's info back
        /// afterwards; StopMicTest's finally block resets it to null.
        /// </summary>
        private string _testMicId;
        /// <summary>
        /// Created only in JSON-RPC mode and null otherwise. OnCameraPreviewReceived uses it only
        /// in that mode.
        /// </summary>
        private FISLib.PipeClient _cameraPreviewPipeClient;
        /// <summary>
        /// A single reusable frame buffer, allocated on the first frame and reallocated only when
        /// the frame size changes. The same object is passed to every CameraPreviewImageReceived
        /// subscriber, so its Data is overwritten when the next frame arrives.
        /// </summary>
        private FISVideoFrameData _videoFrameData;
       

        /// <summary>
        /// Raised only outside JSON-RPC mode, carrying the mic level value from the detector
        /// unchanged.
        /// </summary>
        public event EventHandler<uint> MicVolumeUpdated;
        public event EventHandler<uint> SpeakerVolumeUpdated;
        public event EventHandler<FISVideoFrameData> CameraPreviewImageReceived;
        /// <summary>
        /// Raised by StopMicTest, SetCurrentMicVolume and SetCurrentMicMute, so it fires for mute
        /// changes as well as volume changes.
        /// </summary>
        public event EventHandler<FISMicInfo> CurrentMicVolumeChanged;
        /// <summary>
        /// Raised by SetCurrentSpeakerVolume and SetCurrentSpeakerMute, so it fires for mute
        /// changes as well as volume changes.
        /// </summary>
        public event EventHandler<FISSpeakerInfo> CurrentSpeakerVolumeChanged;

        public HardwareServiceForWindows()
        {
            try
            {
                 // Any exception in the constructor is logged and swallowed, so an instance can
                 // exist with no detector or no pipe client; callers get no sign of this.
                 _hardwareDetector =CrossPlatformHelper.Instance.HardwareDetector;
                if (_hardwareDetector != null)
                {
                    _hardwareDetector.SpeakerVolumeUpdated += OnSpeakerVolumeUpdated;
                    _hardwareDetector.MicVolumeUpdated += OnMicVolumeUpdated;
                    _hardwareDetector.CameraPreviewImageReceived += OnCameraPreviewReceived;
                }

                // The pipe is named "PipeForHardwareCameraPreview", and its second argument is
                // true only when the platform is Mac.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    _cameraPreviewPipeClient = new FISLib.PipeClient("PipeForHardwareCameraPreview",FISIMPL.Platform==FISPlatform.Mac);
                    // The log handler is attached before Start so that messages raised while the
                    // pipe starts are routed into the logger.
                    _cameraPreviewPipeClient.LogMsgThrow += OnLogMsgThrow;
                    _cameraPreviewPipeClient.Start();
                }
            }
            catch(Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows Constructor Error:{ex}");
            }
           
        }

        /// <summary>
        /// Copies each native frame into the managed buffer at 4 bytes per pixel. For example, a
        /// 640x480 frame needs 640*480*4 = 1,228,800 bytes. In JSON-RPC mode a size-changed
        /// notification is sent on the first frame and on every size change, before any bytes of
        /// that size go through the pipe, so the receiver can size its own buffer first.
        /// </summary>
        private void OnCameraPreviewReceived(object sender, ImageFrameData e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                if (_videoFrameData == null)
                {
                    _videoFrameData = new FISVideoFrameData(e.Width, e.Height,new byte[e.Width * e.Height * 4]);
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs() { NotificationType = FISNotificationType.NotificationType_Camera_Preview_FrameSize_Changed, Params = new FISImageSize(e.Width, e.Height) });
                    }
                }
                else if (e.Width != _videoFrameData.Width || e.Height != _videoFrameData.Height)
                {
                    // Width, Height and Data are replaced on the existing object rather than
                    // creating a new one, so subscribers holding the old reference see the new
                    // size.
                    _videoFrameData.Width = e.Width;
                    _videoFrameData.Height = e.Height;
                    _videoFrameData.Data = new byte[e.Width * e.Height * 4];
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs() { NotificationType = FISNotificationType.NotificationType_Camera_Preview_FrameSize_Changed, Params = new FISImageSize(e.Width, e.Height) });
                    }
                }

                // Copies e.Size bytes from the native pointer into the buffer. This assumes e.Size
                // is at most Width*Height*4; a larger size makes the copy throw, and the frame is
                // dropped through the catch below.
                Marshal.Copy(e.Data, _videoFrameData.Data, 0, e.Size);

                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    // Sends the whole buffer, whose length is Width*Height*4, whatever the value
                    // of e.Size.
                    _cameraPreviewPipeClient.SendBytes(_videoFrameData.Data);
                }
                else
                {
                    CameraPreviewImageReceived?.Invoke(this, _videoFrameData);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows OnCameraPreviewReceived Error:{ex}");
            }
           
        }

        /// <summary>
        /// Converts each camera entry from the detector. A null list gives an empty result. An
        /// exception also gives an empty result, so callers cannot tell a failure from having no
        /// cameras.
        /// </summary>
        public IEnumerable<FISCameraInfo> GetCameraList()
        {
            try
            {
                var list = _hardwareDetector.GetHardwareList(EnumHardwareType.Camera);
                List<FISCameraInfo> result = new List<FISCameraInfo>();
                if (list != null)
                {
                    foreach (var hardware in list)
                    {
                        result.Add(FISConverter.ConvertHardwareInfoToFISCameraInfo(hardware));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows GetCameraList Error:{ex}");
                return new List<FISCameraInfo>();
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
                Logger.WriteLineError($"HardwareServiceForWindows StartCameraPreview Error:{ex}");
            }
           
        }
        public void StopCamerPreview()
        {
            try
            {
                _hardwareDetector.StopCameraPreview();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows StopCamerPreview Error:{ex}");
            }
           
        }
        /// <summary>
        /// While listing mics, finds the entry whose Id matches the detector's current mic. It
        /// copies that entry's mute state and volume onto the current-mic record and stores the
        /// record back, which refreshes the record from the latest hardware state. Every entry is
        /// still added to the result. If the current mic is absent from the list, its record is
        /// left unchanged.
        /// </summary>
        public IEnumerable<FISMicInfo> GetMicList()
        {
            try
            {
                var list = _hardwareDetector.GetHardwareList(EnumHardwareType.Mic);
                List<FISMicInfo> result = new List<FISMicInfo>();
                if (list != null)
                {
                    var currentMic = _hardwareDetector.GetCurrentMicDevice();
                    foreach (var hardware in list)
                    {
                        if (currentMic != null &&  currentMic.Id == hardware.Id)
                        {
                            currentMic.IsMute = hardware.IsMute;
                            currentMic.Volume = hardware.Volume;
                            _hardwareDetector.SetCurrenMicDevice(currentMic);
                        }
                        result.Add(FISConverter.ConvertHardwareInfoToFISMicInfo(hardware));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows GetMicList Error:{ex}");
                return new List<FISMicInfo>();
            }
           
        }
        /// <summary>
        /// Works like GetMicList: the current-speaker record takes the mute state and volume of the
        /// matching list entry before being stored back.
        /// </summary>
        public IEnumerable<FISSpeakerInfo> GetSpeakerList()
        {
            try
            {
                var list = _hardwareDetector.GetHardwareList(EnumHardwareType.Speaker);
                List<FISSpeakerInfo> result = new List<FISSpeakerInfo>();
                if (list != null)
                {
                    var currentSpeaker = _hardwareDetector.GetCurrentSpeakerDevice();
                    foreach (var hardware in list)
                    {
                        if (currentSpeaker != null && currentSpeaker.Id == hardware.Id)
                        {
                            currentSpeaker.IsMute = hardware.IsMute;
                            currentSpeaker.Volume = hardware.Volume;
                            _hardwareDetector.SetCurrentSpeakerDevice(currentSpeaker);
                        }
                        result.Add(FISConverter.ConvertHardwareInfoToFISSpeakerInfo(hardware));
                    }
                }
                return result;
            }
            catch(Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows GetSpeakerList Error:{ex}");
                return new List<FISSpeakerInfo>();
            }
           
        }
        /// <summary>
        /// Applies the volume to the device with this id. If that device is the current mic, it
        /// also updates the stored current-mic record so that later reads of it match. Exceptions
        /// are logged and rethrown, which lets SetCurrentMicVolume report them as a failure result.
        /// </summary>
        public void SetMicVolume(string micId, uint volume)
        {
            try
            {
                _hardwareDetector.SetMicVolume(micId, volume);

                var currentMic = _hardwareDetector.GetCurrentMicDevice();
                if (currentMic != null && currentMic.Id == micId)
                {
                    currentMic.Volume = volume;
                    _hardwareDetector.SetCurrenMicDevice(currentMic);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows SetMicVolume Error:{ex}");
                throw;
            }
           
        }
        /// <summary>
        /// Same as SetMicVolume, but for speakers and the current-speaker record. Exceptions are
        /// rethrown after logging.
        /// </summary>
        public void SetSpeakerVolume(string speakerId, uint volume)
        {
            try
            {
                _hardwareDetector.SetSpeakerVolume(speakerId, volume);

                var currentSpeaker = _hardwareDetector.GetCurrentSpeakerDevice();
                if (currentSpeaker != null && currentSpeaker.Id == speakerId)
                {
                    currentSpeaker.Volume = volume;
                    _hardwareDetector.SetCurrentSpeakerDevice(currentSpeaker);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows SetSpeakerVolume Error:{ex}");
                throw;
            }
           
        }
        public void StartMicTest(string micId, string speakerId)
        {
            try
            {
                // The id is stored before the detector call, so it stays set even if starting the
                // test throws.
                _testMicId = micId;
                _hardwareDetector.StartMicTest(_testMicId, speakerId);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows StartMicTest Error:{ex}");
            }
            
        }
        /// <summary>
        /// Errors are only logged; the caller gets no sign that the test did not start.
        /// </summary>
        public void StartSpeakerTest(string speakerId, string audioFilePath)
        {
            try
            {
                _hardwareDetector.StartSpeakerTest(speakerId, audioFilePath);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows StartSpeakerTest Error:{ex}");
            }
            
        }
        public void StopMicTest()
        {
            try
            {
                _hardwareDetector.StopMicTest();

                // After the test stops, reads the tested mic's info again so that listeners get
                // its current volume and mute state.
                var micInfo = FISConverter.ConvertHardwareInfoToFISMicInfo(_hardwareDetector.GetMicInfo(_testMicId));
                // A null conversion result sends no notification and raises no event.
                if (micInfo != null)
                {
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs() { Params = micInfo, NotificationType = FISNotificationType.NotificationType_Current_Mic_Info_Changed });

                    }
                    else
                    {
                        CurrentMicVolumeChanged?.Invoke(this, micInfo);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows StopMicTest Error:{ex}");
            }
            finally
            {
                // Cleared whether or not stopping succeeded, so a following StopMicTest without a
                // new StartMicTest has no id to look up.
                _testMicId = null;
            }
        }
        /// <summary>
        /// Errors are only logged, as in StartSpeakerTest.
        /// </summary>
        public void StopSpeakerTest()
        {
            try
            {
                _hardwareDetector.StopSpeakerTest();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows StopSpeakerTest Error:{ex}");
            }
           
        }
        /// <summary>
        /// Sets the mute state on the device with this id, and on the stored current-speaker record
        /// when the ids match. Exceptions are rethrown so that SetCurrentSpeakerMute can report
        /// them.
        /// </summary>
        public void SetSpeakerMute(string speakerId, bool isMute)
        {
            try
            {
                _hardwareDetector.SetSpeakerMute(speakerId, isMute);

                var currentSpeaker = _hardwareDetector.GetCurrentSpeakerDevice();
                if (currentSpeaker != null && currentSpeaker.Id == speakerId)
                {
                    currentSpeaker.IsMute = isMute;
                    _hardwareDetector.SetCurrentSpeakerDevice(currentSpeaker);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows SetSpeakerMute Error:{ex}");
                throw;
            }

            
        }
        /// <summary>
        /// Sets the mute state on the device with this id, and on the stored current-mic record
        /// when the ids match. Exceptions are rethrown so that SetCurrentMicMute can report them.
        /// </summary>
        public void SetMicMute(string micId, bool isMute)
        {
            try
            {
                _hardwareDetector.SetMicMute(micId, isMute);

                var currentMic = _hardwareDetector.GetCurrentMicDevice();
                if (currentMic != null && currentMic.Id == micId)
                {
                    currentMic.IsMute = isMute;
                    _hardwareDetector.SetCurrenMicDevice(currentMic);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows SetMicMute Error:{ex}");
                throw;
            }
           
        }
        /// <summary>
        /// Unhooks the three detector handlers so the shared detector no longer calls into this
        /// instance. It then disposes the pipe client.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_hardwareDetector != null)
                {
                    _hardwareDetector.SpeakerVolumeUpdated -= OnSpeakerVolumeUpdated;
                    _hardwareDetector.MicVolumeUpdated -= OnMicVolumeUpdated;
                    _hardwareDetector.CameraPreviewImageReceived -= OnCameraPreviewReceived;
                }

                if (_cameraPreviewPipeClient != null)
                {
                    // The pipe is disposed before its log handler is removed, so messages raised
                    // during disposal are still logged. The field is then nulled, so a second
                    // Dispose skips this block.
                    _cameraPreviewPipeClient.Dispose();
                    _cameraPreviewPipeClient.LogMsgThrow -= OnLogMsgThrow;
                    _cameraPreviewPipeClient = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows Dispose Error:{ex}");
            }
           
        }
        /// <summary>
        /// Relays a mic level either as a notification or as the MicVolumeUpdated event, never
        /// both, depending on the mode.
        /// </summary>
        private void OnMicVolumeUpdated(object sender, uint e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs() { Params = e, NotificationType = FISNotificationType.NotificationType_Mic_Volume_Updated });
                }
                else
                {
                    MicVolumeUpdated?.Invoke(this,e);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows OnMicVolumeUpdated Error:{ex}");
            }
           
        }
        /// <summary>
        /// Relays a speaker level either as a notification or as the SpeakerVolumeUpdated event,
        /// depending on the mode.
        /// </summary>
        private void OnSpeakerVolumeUpdated(object sender, uint e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs() { Params = e, NotificationType = FISNotificationType.NotificationType_Speaker_Volume_Updated });
                }
                else
                {
                    SpeakerVolumeUpdated?.Invoke(this, e);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows OnSpeakerVolumeUpdated Error:{ex}");
            }
           
        }
        /// <summary>
        /// Routes pipe log messages to the logger by category: Error to error, Warning to warn,
        /// Trace to verbose, and any other category to info. Null arguments are ignored. There is
        /// no try block here, so a logger exception would reach the pipe client.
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
                case FISDeviceLogCategory.Trace:
                    Logger.WriteLineVerbose(e.Msg);
                    break;
                default:
                    Logger.WriteLineInfo(e.Msg);
                    break;
            }
        }

        /// <summary>
        /// Stores the three given devices as current, in the order camera, mic, speaker. If one
        /// conversion or store throws, the devices before it stay set, the ones after it are not
        /// set, and the error is only logged.
        /// </summary>
        public void SetCurrentHardwareDeviceForConsultation(FISCameraInfo fisCameraInfo, FISMicInfo fisMicInfo, FISSpeakerInfo fisSpeakerInfo)
        {
            try
            {
                HardwareInfo cameraInfo = FISConverter.ConvertFISCamearaInfoToHardwareInfo(fisCameraInfo);
                _hardwareDetector.SetCurrentCameraDevice(cameraInfo);

                HardwareInfo micInfo = FISConverter.ConvertFISMicInfoToHardwareInfo(fisMicInfo);
                _hardwareDetector.SetCurrenMicDevice(micInfo);

                HardwareInfo speakerInfo = FISConverter.ConvertFISSpeakerInfoToHardwareInfo(fisSpeakerInfo);
                _hardwareDetector.SetCurrentSpeakerDevice(speakerInfo);

                // The null-conditional ids let the log line print empty ids for any device that
                // converted to null.
                Logger.WriteLineInfo($"HardwareServiceForWindows Set Current Camera {cameraInfo?.Id},Current Mic:{micInfo?.Id},Current Speaker:{speakerInfo?.Id}");
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows SetCurrentHardwareDeviceForConsultation Error:{ex}");
            }
        }

        /// <summary>
        /// Looks up each current device's Id in a fresh device list, so the result carries the
        /// latest hardware values rather than the stored record. If any GetHardwareList call
        /// returns null, FirstOrDefault throws and the catch returns an empty FISHardwareInfo.
        /// </summary>
        public FISHardwareInfo GetCurrentHardwareInfo()
        {
            try
            {
                var currentCamera = _hardwareDetector.GetCurrentCameraDevice();
                var currentMic = _hardwareDetector.GetCurrentMicDevice();
                var currentSpeaker = _hardwareDetector.GetCurrentSpeakerDevice();

                var cameraInfo = _hardwareDetector.GetHardwareList(EnumHardwareType.Camera).FirstOrDefault(x => x.Id == currentCamera?.Id);
                var micInfo = _hardwareDetector.GetHardwareList(EnumHardwareType.Mic).FirstOrDefault(x => x.Id == currentMic?.Id);
                var speakerInfo = _hardwareDetector.GetHardwareList(EnumHardwareType.Speaker).FirstOrDefault(x => x.Id == currentSpeaker?.Id);

                var currentCameraInfo = FISConverter.ConvertHardwareInfoToFISCameraInfo(cameraInfo);
                var currentMicInfo = FISConverter.ConvertHardwareInfoToFISMicInfo(micInfo);
                var currentSpeakerInfo = FISConverter.ConvertHardwareInfoToFISSpeakerInfo(speakerInfo);

                return new FISHardwareInfo(currentCameraInfo, currentMicInfo, currentSpeakerInfo);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"HardwareServiceForWindows GetCurrentHardwareInfo Error:{ex}");
                return new FISHardwareInfo();
            }
        }

        public FISLib.Consultation.FISResultInfoDTO SetCurrentMicVolume(uint volume)
        {
            try
            {
                // Reads the current mic from the detector and converts it; a null conversion
                // result is reported as "Current Mic is not set".
                var currentMicInfo = FISConverter.ConvertHardwareInfoToFISMicInfo(_hardwareDetector.GetCurrentMicDevice());
                if (currentMicInfo != null)
                {
                    // SetMicVolume changes the device and the stored record. If it throws, the
                    // catch below returns the exception text as the failure message.
                    SetMicVolume(currentMicInfo.Id, volume);
                    // The local copy was read before the change, so the new volume is set on it
                    // before it is sent out.
                    currentMicInfo.Volume = volume;
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs() { Params = currentMicInfo, NotificationType = FISNotificationType.NotificationType_Current_Mic_Info_Changed });
                    }
                    else
                    {
                        CurrentMicVolumeChanged?.Invoke(this, currentMicInfo);
                    }

                    return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = true };
                }
                else
                {
                    return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = false, FailMessage = "Current Mic is not set" };
                }
            }
            catch (Exception ex)
            {
                var failMessage = $"HardwareServiceForWindows SetCurrentMicVolume Error:{ex}";
                Logger.WriteLineError(failMessage);
                return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = false, FailMessage = failMessage };
            }

        }

        /// <summary>
        /// Same flow as SetCurrentMicVolume for the current speaker, using the speaker notification
        /// type and CurrentSpeakerVolumeChanged.
        /// </summary>
        public FISLib.Consultation.FISResultInfoDTO SetCurrentSpeakerVolume(uint volume)
        {
            try
            {
                var currentSpeakerInfo = FISConverter.ConvertHardwareInfoToFISSpeakerInfo(_hardwareDetector.GetCurrentSpeakerDevice());
                if (currentSpeakerInfo != null)
                {
                    SetSpeakerVolume(currentSpeakerInfo.Id, volume);
                    // Updates the copy read before the change so the payload shows the new volume.
                    currentSpeakerInfo.Volume = volume;
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs() { Params = currentSpeakerInfo, NotificationType = FISNotificationType.NotificationType_Current_Speaker_Info_Changed });
                    }
                    else
                    {
                        CurrentSpeakerVolumeChanged?.Invoke(this, currentSpeakerInfo);
                    }

                    return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = true };
                }
                else
                {
                    return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = false, FailMessage = "Current Speaker is not set" };
                }
            }
            catch (Exception ex)
            {
                var failMessage = $"HardwareServiceForWindows SetCurrentSpeakerVolume Error:{ex}";
                Logger.WriteLineError(failMessage);
                return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = false, FailMessage = failMessage };
            }
        }

        /// <summary>
        /// Same flow as SetCurrentMicVolume, but for mute. It sends the same mic-info notification
        /// or raises the same CurrentMicVolumeChanged event.
        /// </summary>
        public FISLib.Consultation.FISResultInfoDTO SetCurrentMicMute(bool isMute)
        {
            try
            {
                var currentMicInfo = FISConverter.ConvertHardwareInfoToFISMicInfo(_hardwareDetector.GetCurrentMicDevice());
                if (currentMicInfo != null)
                {
                    SetMicMute(currentMicInfo.Id, isMute);
                    // Updates the copy read before the change so the payload shows the new mute
                    // state.
                    currentMicInfo.IsMute = isMute;
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs() { Params = currentMicInfo, NotificationType = FISNotificationType.NotificationType_Current_Mic_Info_Changed });
                    }
                    else
                    {
                        CurrentMicVolumeChanged?.Invoke(this, currentMicInfo);
                    }

                    return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = true };
                }
                else
                {
                    return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = false, FailMessage = "Current Mic is not set" };
                }
            }
            catch (Exception ex)
            {
                var failMessage = $"HardwareServiceForWindows SetCurrentMicMute Error:{ex}";
                Logger.WriteLineError(failMessage);
                return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = false, FailMessage = failMessage };
            }

        }

        /// <summary>
        /// Same flow as SetCurrentMicMute for the current speaker. A missing current speaker gives
        /// "Current Speaker is not set", and exceptions rethrown by SetSpeakerMute become the
        /// failure message.
        /// </summary>
        public FISLib.Consultation.FISResultInfoDTO SetCurrentSpeakerMute(bool isMute)
        {
            try
            {
                var currentSpeakerInfo = FISConverter.ConvertHardwareInfoToFISSpeakerInfo(_hardwareDetector.GetCurrentSpeakerDevice());
                if (currentSpeakerInfo != null)
                {
                    SetSpeakerMute(currentSpeakerInfo.Id, isMute);
                    // Updates the copy read before the change so the payload shows the new mute
                    // state.
                    currentSpeakerInfo.IsMute = isMute;
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs() { Params = currentSpeakerInfo, NotificationType = FISNotificationType.NotificationType_Current_Speaker_Info_Changed });
                    }
                    else
                    {
                        CurrentSpeakerVolumeChanged?.Invoke(this, currentSpeakerInfo);
                    }
                    return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = true };
                }
                else
                {
                    return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = false, FailMessage = "Current Speaker is not set" };
                }
            }
            catch (Exception ex)
            {
                var failMessage = $"HardwareServiceForWindows SetCurrentSpeakerMute Error:{ex}";
                Logger.WriteLineError(failMessage);
                return new FISLib.Consultation.FISResultInfoDTO() { IsSuccess = false, FailMessage = failMessage };
            }


        }
    }
}
