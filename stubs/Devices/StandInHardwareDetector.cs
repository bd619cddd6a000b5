// Stand-in for the platform host's hardware detector (the machine's cameras, microphones and speakers): a fixed small list of
// devices, volumes and mutes that hold what was set, a camera preview of computed BGRA pixels at the camera's size, and mic/speaker
// tests that report computed levels (preview and tests each on a thread of their own). The FIS program hands it in: CrossPlatformHelper.Instance.HardwareDetector = new StandInHardwareDetector().
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Enum;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware.Interface;

namespace Devices
{
    public class StandInHardwareDetector : IHardwareDetector, IDisposable
    {
        private const int TestIntervalMs = 100;

        private readonly object _lock = new object();
        private readonly List<HardwareInfo> _devices = new List<HardwareInfo>
        {
            new HardwareInfo(EnumHardwareType.Camera, "camera-1", "USB\\VID_0C45&PID_6366", "Stand-in Camera 1",
                new List<CameraCaptureCapability> { new CameraCaptureCapability(640, 480, 15), new CameraCaptureCapability(320, 240, 15) }),
            new HardwareInfo(EnumHardwareType.Camera, "camera-2", "USB\\VID_046D&PID_0825", "Stand-in Camera 2",
                new List<CameraCaptureCapability> { new CameraCaptureCapability(1280, 720, 10) }),
            new HardwareInfo(EnumHardwareType.Mic, "mic-1", "AUDIO\\MIC_0001", "Stand-in Microphone 1", new List<CameraCaptureCapability>(), 80),
            new HardwareInfo(EnumHardwareType.Mic, "mic-2", "AUDIO\\MIC_0002", "Stand-in Microphone 2", new List<CameraCaptureCapability>(), 60),
            new HardwareInfo(EnumHardwareType.Speaker, "speaker-1", "AUDIO\\SPK_0001", "Stand-in Speaker 1", new List<CameraCaptureCapability>(), 70),
            new HardwareInfo(EnumHardwareType.Speaker, "speaker-2", "AUDIO\\SPK_0002", "Stand-in Speaker 2", new List<CameraCaptureCapability>(), 50)
        };

        private readonly Dictionary<EnumHardwareType, HardwareInfo> _currentDevices = new Dictionary<EnumHardwareType, HardwareInfo>();
        private CancellationTokenSource _previewCts;
        private Thread _previewThread;
        private LevelReporter _micTest;
        private LevelReporter _speakerTest;

        public event EventHandler<uint> MicVolumeUpdated;

        public event EventHandler<uint> SpeakerVolumeUpdated;

        public event EventHandler<ImageFrameData> CameraPreviewImageReceived;

        public IEnumerable<HardwareInfo> GetHardwareList(EnumHardwareType hardwareType)
        {
            lock (_lock)
            {
                return _devices.Where(x => x.HardwareType == hardwareType).Select(Copy).ToList();
            }
        }

        public HardwareInfo GetMicInfo(string micId)
        {
            lock (_lock)
            {
                return Copy(Find(EnumHardwareType.Mic, micId));
            }
        }

        public void StartCameraPreview(string cameraId)
        {
            StopCameraPreview();
            HardwareInfo camera;
            lock (_lock)
            {
                camera = Copy(Find(EnumHardwareType.Camera, cameraId));
            }

            var capability = camera?.Capabilities?.FirstOrDefault();
            if (capability == null)
            {
                Logger.WriteLineError($"StandInHardwareDetector StartCameraPreview: no camera {cameraId}");
                return;
            }

            var seed = _devices.FindIndex(x => x.Id == camera.Id) * 85;
            var cts = new CancellationTokenSource();
            lock (_lock)
            {
                _previewCts = cts;
                _previewThread = new Thread(() => RunPreview(capability.Width, capability.Height, Math.Max(1, capability.Framerate), seed, cts.Token)) { IsBackground = true, Name = "Stand-in camera preview" };
                _previewThread.Start();
            }

            Logger.WriteLineInfo($"StandInHardwareDetector camera preview started: {camera.Id} {capability.Width}x{capability.Height}@{capability.Framerate}");
        }

        public void StopCameraPreview()
        {
            CancellationTokenSource cts;
            Thread thread;
            lock (_lock)
            {
                cts = _previewCts;
                thread = _previewThread;
                _previewCts = null;
                _previewThread = null;
            }

            if (cts == null)
            {
                return;
            }

            cts.Cancel();
            if (thread != Thread.CurrentThread)
            {
                thread.Join(2000);
            }

            Logger.WriteLineInfo("StandInHardwareDetector camera preview stopped");
        }

        public void SetMicVolume(string micId, uint volume)
        {
            SetVolume(EnumHardwareType.Mic, micId, volume, MicVolumeUpdated);
        }

        public void SetSpeakerVolume(string speakerId, uint volume)
        {
            SetVolume(EnumHardwareType.Speaker, speakerId, volume, SpeakerVolumeUpdated);
        }

        public void SetMicMute(string micId, bool isMute)
        {
            SetMute(EnumHardwareType.Mic, micId, isMute);
        }

        public void SetSpeakerMute(string speakerId, bool isMute)
        {
            SetMute(EnumHardwareType.Speaker, speakerId, isMute);
        }

        /// <summary>
        /// Loops the microphone to the speaker: every 100 ms MicVolumeUpdated reports the level, a wave of the mic volume (0 when muted).
        /// </summary>
        public void StartMicTest(string micId, string speakerId)
        {
            StopMicTest();
            string id;
            lock (_lock)
            {
                id = Find(EnumHardwareType.Mic, micId)?.Id;
            }

            if (id == null)
            {
                Logger.WriteLineError($"StandInHardwareDetector StartMicTest: no microphone {micId}");
                return;
            }

            var watch = Stopwatch.StartNew();
            var test = new LevelReporter("Stand-in mic test", () =>
            {
                uint level;
                lock (_lock)
                {
                    var mic = _devices.First(x => x.Id == id);
                    level = mic.IsMute ? 0 : (uint)Math.Round(mic.Volume * (0.5 + 0.5 * Math.Sin(watch.Elapsed.TotalSeconds * Math.PI)));
                }

                MicVolumeUpdated?.Invoke(this, level);
            });
            lock (_lock)
            {
                _micTest = test;
            }

            Logger.WriteLineInfo($"StandInHardwareDetector mic test started: {id} -> {speakerId}");
        }

        public void StopMicTest()
        {
            LevelReporter test;
            lock (_lock)
            {
                test = _micTest;
                _micTest = null;
            }

            test?.Dispose();
        }

        /// <summary>
        /// Plays the audio file: every 100 ms SpeakerVolumeUpdated reports the level, the next byte of the file scaled by the speaker volume (0 when muted).
        /// </summary>
        public void StartSpeakerTest(string speakerId, string audioFilePath)
        {
            StopSpeakerTest();
            string id;
            lock (_lock)
            {
                id = Find(EnumHardwareType.Speaker, speakerId)?.Id;
            }

            if (id == null || string.IsNullOrEmpty(audioFilePath) || !File.Exists(audioFilePath))
            {
                Logger.WriteLineError($"StandInHardwareDetector StartSpeakerTest: no speaker {speakerId} or no audio file {audioFilePath}");
                return;
            }

            var samples = File.ReadAllBytes(audioFilePath);
            if (samples.Length == 0)
            {
                Logger.WriteLineError($"StandInHardwareDetector StartSpeakerTest: audio file {audioFilePath} is empty");
                return;
            }

            var position = 0;
            var test = new LevelReporter("Stand-in speaker test", () =>
            {
                uint level;
                lock (_lock)
                {
                    var speaker = _devices.First(x => x.Id == id);
                    level = speaker.IsMute ? 0 : (uint)(speaker.Volume * samples[position % samples.Length] / 255);
                    position++;
                }

                SpeakerVolumeUpdated?.Invoke(this, level);
            });
            lock (_lock)
            {
                _speakerTest = test;
            }

            Logger.WriteLineInfo($"StandInHardwareDetector speaker test started: {id} plays {audioFilePath}");
        }

        public void StopSpeakerTest()
        {
            LevelReporter test;
            lock (_lock)
            {
                test = _speakerTest;
                _speakerTest = null;
            }

            test?.Dispose();
        }

        public HardwareInfo GetCurrentCameraDevice()
        {
            return GetCurrent(EnumHardwareType.Camera);
        }

        public void SetCurrentCameraDevice(HardwareInfo camera)
        {
            SetCurrent(EnumHardwareType.Camera, camera);
        }

        public HardwareInfo GetCurrentMicDevice()
        {
            return GetCurrent(EnumHardwareType.Mic);
        }

        public void SetCurrenMicDevice(HardwareInfo mic)
        {
            SetCurrent(EnumHardwareType.Mic, mic);
        }

        public HardwareInfo GetCurrentSpeakerDevice()
        {
            return GetCurrent(EnumHardwareType.Speaker);
        }

        public void SetCurrentSpeakerDevice(HardwareInfo speaker)
        {
            SetCurrent(EnumHardwareType.Speaker, speaker);
        }

        public void Dispose()
        {
            StopCameraPreview();
            StopMicTest();
            StopSpeakerTest();
        }

        /// <summary>
        /// The device with this id; a null or empty id means the current device of the kind, else the first one.
        /// </summary>
        private HardwareInfo Find(EnumHardwareType hardwareType, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                id = _currentDevices.TryGetValue(hardwareType, out var current) ? current.Id : null;
            }

            return _devices.FirstOrDefault(x => x.HardwareType == hardwareType && (id == null || x.Id == id));
        }

        private HardwareInfo GetCurrent(EnumHardwareType hardwareType)
        {
            lock (_lock)
            {
                if (!_currentDevices.TryGetValue(hardwareType, out var current))
                {
                    return null;
                }

                // A listed device reports its present volume and mute.
                return Copy(_devices.FirstOrDefault(x => x.HardwareType == hardwareType && x.Id == current.Id) ?? current);
            }
        }

        private void SetCurrent(EnumHardwareType hardwareType, HardwareInfo device)
        {
            lock (_lock)
            {
                if (device == null)
                {
                    _currentDevices.Remove(hardwareType);
                }
                else
                {
                    _currentDevices[hardwareType] = Copy(device);
                }
            }
        }

        private void SetVolume(EnumHardwareType hardwareType, string id, uint volume, EventHandler<uint> volumeUpdated)
        {
            volume = Math.Min(volume, 100u);
            lock (_lock)
            {
                var device = Find(hardwareType, id);
                if (device == null)
                {
                    Logger.WriteLineError($"StandInHardwareDetector SetVolume: no {hardwareType} {id}");
                    return;
                }

                device.Volume = volume;
            }

            volumeUpdated?.Invoke(this, volume);
        }

        private void SetMute(EnumHardwareType hardwareType, string id, bool isMute)
        {
            lock (_lock)
            {
                var device = Find(hardwareType, id);
                if (device == null)
                {
                    Logger.WriteLineError($"StandInHardwareDetector SetMute: no {hardwareType} {id}");
                    return;
                }

                device.IsMute = isMute;
            }
        }

        /// <summary>
        /// Raises a frame at the frame rate until cancelled: BGRA pixels computed from x, y, the frame number and the camera.
        /// </summary>
        private void RunPreview(int width, int height, int framerate, int seed, CancellationToken token)
        {
            var size = width * height * 4;
            var pixels = new byte[size];
            var buffer = Marshal.AllocHGlobal(size);
            var frame = new ImageFrameData { Width = width, Height = height, Data = buffer, Size = size };
            var watch = Stopwatch.StartNew();
            try
            {
                for (var n = 0; !token.IsCancellationRequested; n++)
                {
                    var i = 0;
                    for (var y = 0; y < height; y++)
                    {
                        for (var x = 0; x < width; x++)
                        {
                            pixels[i++] = (byte)(x + n * 4);
                            pixels[i++] = (byte)(y + n * 2);
                            pixels[i++] = (byte)((x ^ y) + seed);
                            pixels[i++] = 255;
                        }
                    }

                    Marshal.Copy(pixels, 0, buffer, size);
                    try
                    {
                        CameraPreviewImageReceived?.Invoke(this, frame);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLineError($"StandInHardwareDetector CameraPreviewImageReceived handler Error:{ex}");
                    }

                    var wait = (int)((n + 1) * 1000L / framerate - watch.ElapsedMilliseconds);
                    if (wait > 0)
                    {
                        token.WaitHandle.WaitOne(wait);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Runs a report every 100 ms on a thread of its own until disposed: one report at a time, however long its handlers take.
        /// </summary>
        private sealed class LevelReporter : IDisposable
        {
            private readonly CancellationTokenSource _cts = new CancellationTokenSource();

            public LevelReporter(string name, Action report)
            {
                new Thread(() =>
                {
                    while (!_cts.IsCancellationRequested)
                    {
                        try
                        {
                            report();
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLineError($"StandInHardwareDetector {name} handler Error:{ex}");
                        }

                        _cts.Token.WaitHandle.WaitOne(TestIntervalMs);
                    }
                }) { IsBackground = true, Name = name }.Start();
            }

            /// <summary>
            /// Stops the reports without waiting for one under way (as a timer's Dispose).
            /// </summary>
            public void Dispose()
            {
                _cts.Cancel();
            }
        }

        private static HardwareInfo Copy(HardwareInfo device)
        {
            if (device == null)
            {
                return null;
            }

            var capabilities = device.Capabilities?.Select(x => new CameraCaptureCapability(x.Width, x.Height, x.Framerate)).ToList();
            return new HardwareInfo(device.HardwareType, device.Id, device.HardwareId, device.Name, capabilities, device.Volume, device.IsMute);
        }
    }
}
