using System;
using System.Collections.Generic;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Enum;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware.Interface
{
    /// <summary>
    /// The platform's cameras, microphones and speakers, handed in by the host (CrossPlatformHelper.Instance.HardwareDetector).
    /// A null or empty device id means the current device of that kind.
    /// </summary>
    public interface IHardwareDetector
    {
        /// <summary>
        /// A microphone volume (0-100) changed or was measured during the mic test.
        /// </summary>
        event EventHandler<uint> MicVolumeUpdated;

        /// <summary>
        /// A speaker volume (0-100) changed or was measured during the speaker test.
        /// </summary>
        event EventHandler<uint> SpeakerVolumeUpdated;

        /// <summary>
        /// A frame of the camera preview.
        /// </summary>
        event EventHandler<ImageFrameData> CameraPreviewImageReceived;

        IEnumerable<HardwareInfo> GetHardwareList(EnumHardwareType hardwareType);

        HardwareInfo GetMicInfo(string micId);

        void StartCameraPreview(string cameraId);

        void StopCameraPreview();

        void SetMicVolume(string micId, uint volume);

        void SetSpeakerVolume(string speakerId, uint volume);

        void SetMicMute(string micId, bool isMute);

        void SetSpeakerMute(string speakerId, bool isMute);

        void StartMicTest(string micId, string speakerId);

        void StopMicTest();

        void StartSpeakerTest(string speakerId, string audioFilePath);

        void StopSpeakerTest();

        HardwareInfo GetCurrentCameraDevice();

        void SetCurrentCameraDevice(HardwareInfo camera);

        HardwareInfo GetCurrentMicDevice();

        void SetCurrenMicDevice(HardwareInfo mic);

        HardwareInfo GetCurrentSpeakerDevice();

        void SetCurrentSpeakerDevice(HardwareInfo speaker);
    }
}
