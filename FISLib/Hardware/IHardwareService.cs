/*
 * Contract for listing and controlling the local camera, microphone and speaker. It covers device
 * lists, camera preview, volume and mute by device id, microphone and speaker tests, and choosing
 * the devices a consultation uses. Its events report test volume levels, preview frames and
 * changes to the current devices' volume or mute state. The service is disposable.
 */
using System;
using System.Collections.Generic;
using FISLib.Consultation;
using FISLib.LiveVideo;

namespace FISLib.Hardware
{
    /// <summary>
    /// 本机摄像头、麦克风、扬声器服务
    /// </summary>
    public interface IHardwareService : IService, IDisposable
    {
        /// <summary>
        /// 测试中的麦克风音量（仅进程内模式）
        /// </summary>
        event EventHandler<uint> MicVolumeUpdated;

        /// <summary>
        /// 测试中的扬声器音量（仅进程内模式）
        /// </summary>
        event EventHandler<uint> SpeakerVolumeUpdated;

        /// <summary>
        /// 摄像头预览图像（仅进程内模式；JSON-RPC模式下经管道/传输文件夹送出）
        /// </summary>
        event EventHandler<FISVideoFrameData> CameraPreviewImageReceived;

        /// <summary>
        /// 当前麦克风的音量或静音改变（仅进程内模式）
        /// </summary>
        event EventHandler<FISMicInfo> CurrentMicVolumeChanged;

        /// <summary>
        /// 当前扬声器的音量或静音改变（仅进程内模式）
        /// </summary>
        event EventHandler<FISSpeakerInfo> CurrentSpeakerVolumeChanged;

        IEnumerable<FISCameraInfo> GetCameraList();

        /// <summary>
        /// Frames from the preview are reported through CameraPreviewImageReceived;
        /// StopCamerPreview is the matching stop call.
        /// </summary>
        void StartCameraPreview(string cameraId);

        void StopCamerPreview();

        IEnumerable<FISMicInfo> GetMicList();

        IEnumerable<FISSpeakerInfo> GetSpeakerList();

        /// <summary>
        /// Id-based setters return nothing, so failures are not reported through the return value.
        /// </summary>
        void SetMicVolume(string micId, uint volume);

        void SetSpeakerVolume(string speakerId, uint volume);

        /// <summary>
        /// 开始麦克风测试（麦克风声音从扬声器放出）
        /// </summary>
        void StartMicTest(string micId, string speakerId);

        /// <summary>
        /// 开始扬声器测试（播放音频文件）
        /// </summary>
        void StartSpeakerTest(string speakerId, string audioFilePath);

        /// <summary>
        /// Counterpart of StartMicTest; StopSpeakerTest likewise ends StartSpeakerTest.
        /// </summary>
        void StopMicTest();

        void StopSpeakerTest();

        void SetSpeakerMute(string speakerId, bool isMute);

        void SetMicMute(string micId, bool isMute);

        /// <summary>
        /// 设置会诊使用的当前设备
        /// </summary>
        void SetCurrentHardwareDeviceForConsultation(FISCameraInfo fisCameraInfo, FISMicInfo fisMicInfo, FISSpeakerInfo fisSpeakerInfo);

        /// <summary>
        /// 获得当前设备
        /// </summary>
        FISHardwareInfo GetCurrentHardwareInfo();

        /// <summary>
        /// These SetCurrent methods take no device id and return an FISResultInfoDTO, unlike the
        /// id-based setters above.
        /// </summary>
        FISResultInfoDTO SetCurrentMicVolume(uint volume);

        FISResultInfoDTO SetCurrentSpeakerVolume(uint volume);

        FISResultInfoDTO SetCurrentMicMute(bool isMute);

        FISResultInfoDTO SetCurrentSpeakerMute(bool isMute);
    }
}
