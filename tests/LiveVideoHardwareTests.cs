/*
 * Drives the hardware and live video services of a hosted FIS through RPC proxies. Results are
 * checked against three things: its notifications, the frames seen by an UltrasoundEnd that
 * receives or sends on a named channel, and what vCloudStandInServer recorded. Platform
 * differences appear as InlineData rows that give each platform its own notification types for the
 * same event. Tests that need a server connect on port 8303, or on 9096 where a log line names the
 * old server. Hosts and channels sit in using blocks so they are closed at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Alsaren.FIS.TRTCClient.Common.Enum;
using Alsaren.vCloud.Common.FIS;
using FISLib;
using FISLib.Connect;
using FISLib.Hardware;
using FISLib.LiveVideo;
using FISLib.Notification;
using Xunit;

namespace FIS.Tests
{
    public class LiveVideoHardwareTests
    {
        [Theory]
        [InlineData(FISPlatform.Android, FISNotificationType.OnCommonClientMicVolumeUpdated, FISNotificationType.OnCameraImageSizeChange)]
        [InlineData(FISPlatform.Windows, FISNotificationType.NotificationType_Current_Mic_Info_Changed, FISNotificationType.NotificationType_Camera_Preview_FrameSize_Changed)]
        public void ListsDevicesSetsAVolumeAndPreviewsACamera(FISPlatform platform, FISNotificationType micChanged, FISNotificationType frameSize)
        {
            using (var host = new FisHost(platform))
            using (var preview = UltrasoundEnd.Receiving(host, platform, "Hardware"))
            {
                var hardware = host.Service<IHardwareService>();
                var camera = hardware.GetCameraList().First();
                var speaker = hardware.GetSpeakerList().Last();
                // Without a current mic Windows refuses its volume; Android sets the first mic's.
                Assert.Equal(platform == FISPlatform.Android, hardware.SetCurrentMicVolume(10).IsSuccess);
                // The mic list is read after that first volume call; its last entry becomes the
                // current mic below.
                var mic = hardware.GetMicList().Last();
                hardware.SetCurrentHardwareDeviceForConsultation(camera, mic, speaker);
                Assert.True(hardware.SetCurrentMicVolume(30).IsSuccess);
                // The payload is accepted either as a bare number or as an object with a Volume
                // property, so one lambda covers both platforms' notifications.
                host.WaitForNotification(micChanged, p => (p.ValueKind == JsonValueKind.Number ? p : p.GetProperty("Volume")).GetUInt32() == 30);
                Assert.True(hardware.SetCurrentSpeakerMute(true).IsSuccess);
                // Mute is checked on a freshly read list, matched by Id, not on the speaker object
                // taken earlier.
                Assert.True(hardware.GetSpeakerList().Single(s => s.Id == speaker.Id).IsMute);
                var current = hardware.GetCurrentHardwareInfo();
                // Comparing tuples checks all three current Ids in one assertion.
                Assert.Equal((camera.Id, mic.Id, speaker.Id), (current.CameraInfo.Id, current.MicInfo.Id, current.SpeakerInfo.Id));
                Assert.Equal(30u, current.MicInfo.Volume);

                hardware.StartCameraPreview(camera.Id);
                // The height of 480 from the frame size notification matches the frame below: 640
                // × 480 pixels × 4 bytes = 1,228,800 bytes.
                Assert.Equal(480, host.WaitForNotification(frameSize).GetProperty("Height").GetInt32());
                var frame = preview.Next();
                hardware.StopCamerPreview();
                Assert.Equal(640 * 480 * 4, frame.Length);
                // The pause lets frames still in flight at the stop arrive. The loop then drains
                // them with zero-wait reads, and the final 500 ms read must find nothing new.
                Thread.Sleep(300);
                while (preview.Next(0) != null)
                {
                }
                Assert.Null(preview.Next(500));
            }
        }

        [Theory]
        [InlineData(FISPlatform.Android, FISNotificationType.CameraPreviewImageSizeChange, FISNotificationType.LiveVideoStateChange)]
        [InlineData(FISPlatform.Windows, FISNotificationType.CameraPreviewImageSizeChanged, FISNotificationType.LiveStatusChanged)]
        public void PreviewBringsCameraFramesAndLiveStreamsTheUltrasoundImages(FISPlatform platform, FISNotificationType previewSize, FISNotificationType liveStatus)
        {
            using (var host = new FisHost(platform))
            {
                var uniqueId = host.Connect(8303, "live-" + Guid.NewGuid()).UniqueId;
                var live = host.Service<ILiveVideoService>();
                var camera = host.Service<IHardwareService>().GetCameraList().Last();
                using (var preview = UltrasoundEnd.Receiving(host, platform, "LiveVideo"))
                {
                    live.ChangeCameraSetting(new CameraSetting { CameraPreviewEnabled = true, CameraSource = camera });
                    Assert.Equal(1280, host.WaitForNotification(previewSize).GetProperty("Width").GetInt32());
                    // A 1280 × 720 preview frame at 4 bytes per pixel is 3,686,400 bytes.
                    Assert.Equal(1280 * 720 * 4, preview.Next().Length);
                }

                // The preview channel is closed before live streaming starts, and the first live
                // status must show the camera's width of 1280.
                live.ChangeCameraSetting(new CameraSetting { LiveVideoEnabled = true, CameraLiveEnabled = true, CameraSource = camera });
                host.WaitForNotification(liveStatus, p => IsLive(p, 1280));
                using (var images = UltrasoundEnd.Sending(host, platform, "LiveVideo"))
                {
                    // First 8 × 6 × 4 = 192 bytes of image go out on the channel, then
                    // CapturedUSImageData tells FIS their length and size. The live width then
                    // changes from the camera's 1280 to the image's 8.
                    Assert.True(images.Send(new byte[8 * 6 * 4]));
                    live.CapturedUSImageData(8 * 6 * 4, 8, 6);
                }
                host.WaitForNotification(liveStatus, p => IsLive(p, 8));
                var stream = vCloudStandInServer.Instance.GetLiveStream(uniqueId);
                // An ImageCount of 1 matches the single image sent above.
                Assert.Equal((1, camera.Id), (stream.ImageCount, stream.CameraSources));

                live.ChangeCameraSetting(new CameraSetting { LiveVideoEnabled = false });
                // Turning live video off must produce a status with IsLive false.
                host.WaitForNotification(liveStatus, p => !p.GetProperty("IsLive").GetBoolean());
            }
        }

        [Fact]
        public void NoCameraNoPreviewAndNoConnectionNoLiveVideo()
        {
            using (var host = new FisHost())
            {
                var live = host.Service<ILiveVideoService>();
                // Before Connect nothing works: enabling live video raises no state change within
                // 300 ms, the speed test fails, and the brand list is empty.
                live.ChangeCameraSetting(new CameraSetting { LiveVideoEnabled = true });
                Assert.False(live.StartSpeedTest());
                Assert.Empty(live.GetBrandList());
                Assert.Throws<TimeoutException>(() => host.WaitForNotification(FISNotificationType.LiveVideoStateChange, null, 300));

                host.Connect(8303);
                // After connecting on 8303 the same calls succeed, and the recommended resolution
                // for the brand's first model has a height of 1080.
                Assert.True(live.StartSpeedTest());
                Assert.Equal(1080, live.GetRecommandResolution("Logitech", live.GetModelList("logitech").First()).Height);
                using (var preview = UltrasoundEnd.Receiving(host, FISPlatform.Android, "LiveVideo"))
                {
                    // An Id that matches no camera makes FIS go live with width 0. No preview
                    // frame arrives within 500 ms, and no preview size notification within 100 ms.
                    live.ChangeCameraSetting(new CameraSetting { CameraPreviewEnabled = true, LiveVideoEnabled = true, CameraLiveEnabled = true, CameraSource = new FISCameraInfo { Id = "no-camera" } });
                    host.WaitForNotification(FISNotificationType.LiveVideoStateChange, p => IsLive(p, 0));
                    Assert.Null(preview.Next(500));
                }
                Assert.Throws<TimeoutException>(() => host.WaitForNotification(FISNotificationType.CameraPreviewImageSizeChange, null, 100));
            }
        }

        [Fact]
        public void OnTheNewServerCaptureAndRecordWriteFilesOfTheStreamAndUploadTheRecords()
        {
            using (var host = new FisHost(FISPlatform.Windows))
            {
                var uniqueId = host.Connect(8303, "live-" + Guid.NewGuid()).UniqueId;
                var live = host.Service<ILiveVideoService>();
                var files = new BlockingCollection<string>();
                // The events are subscribed on the object returned by FISIMPL.FISIMPL.GetService
                // rather than on the RPC proxy. Both handlers feed one blocking collection, so
                // captures and records are taken in the order they arrive.
                var events = FISIMPL.FISIMPL.GetService<ILiveVideoService>();
                events.CaptureImageGenerated += (s, path) => files.Add(path);
                events.RecordVideoGenerated += (s, path) => files.Add(path);

                live.ChangeRealTimeCaptureSetting(true);
                // A width of -1 makes IsLive ignore LiveWidth, so any live status passes.
                host.WaitForNotification(FISNotificationType.LiveStatusChanged, p => IsLive(p, -1));
                using (var images = UltrasoundEnd.Sending(host, FISPlatform.Windows, "LiveVideo"))
                {
                    // Every byte is 7 so that the capture's first pixel byte can be checked.
                    Assert.True(images.Send(Enumerable.Repeat((byte)7, 8 * 6 * 4).ToArray()));
                    live.CapturedUSImageData(8 * 6 * 4, 8, 6);
                    live.CaptureCurrentImage();
                    Assert.True(files.TryTake(out var capture, 5000));
                    var bmp = File.ReadAllBytes(capture);
                    // The capture is a BMP: 54 header bytes plus 8 × 6 × 4 = 192 pixel bytes gives
                    // 246. The width 8 sits at offset 18, and byte 54, the first pixel byte, is 7.
                    Assert.Equal((54 + 8 * 6 * 4, 8, 7), (bmp.Length, BitConverter.ToInt32(bmp, 18), (int)bmp[54]));

                    live.StartRecordVideo();
                    Assert.True(images.Send(new byte[8 * 6 * 4]));
                    live.CapturedUSImageData(8 * 6 * 4, 8, 6);
                    live.StopRecordVideo(false);
                }
                Assert.True(files.TryTake(out var record, 5000));
                Assert.Equal(File.ReadAllBytes(record), vCloudStandInServer.Instance.GetFiles(uniqueId).Single(f => f.FileName == Path.GetFileName(record)).Data);

                // The connection drops while recording: the record left behind goes up on ReUploadRestVid after reconnecting.
                live.StartRecordVideo();
                host.Service<IConnectionService>().Disconnect();
                host.WaitForNotification(FISNotificationType.DeviceStatusChanged, p => p.GetProperty("Status").GetInt32() == (int)TerminalStatus.Offline);
                // Reconnecting with the name of the account from the first Connect keeps the same
                // UniqueId, so its files can be counted.
                host.Connect(8303, vCloudStandInServer.Instance.FindAccount(uniqueId).Name);
                // Counting before ReUploadRestVid shows that this call, not the reconnect, adds
                // the leftover record.
                var before = vCloudStandInServer.Instance.GetFiles(uniqueId).Count();
                live.ReUploadRestVid();
                Assert.True(vCloudStandInServer.Instance.GetFiles(uniqueId).Count() > before);

                var device = new FISVideoDeviceInfo { Category = LiveChannelCategory.Auxiliary1, Id = "camera-2", Width = 320, Height = 240, IsEnable = true };
                live.ChangeCameraSettingForSonopost(new CameraSettingForSonopost { CameraPreviewEnabled = true, CurrentLiveChannelCategory = LiveChannelCategory.Auxiliary1, VideoDeviceInfoList = new List<FISVideoDeviceInfo> { device }, MicDeviceInfo = new FISVideoDeviceInfo { Id = "mic-2", IsEnable = true } });
                host.WaitForNotification(FISNotificationType.CameraPreviewImageSizeChanged, p => p.GetProperty("Width").GetInt32() == 320);
                Assert.Equal("mic-2", vCloudStandInServer.Instance.GetLiveStream(uniqueId).MicId);
            }
        }

        [Theory]
        [InlineData(FISPlatform.Windows, 9096, "CaptureCurrentImage error: old Server doesn't support")]
        [InlineData(FISPlatform.Android, 8303, "CaptureCurrentImage error: Android doesn't support")]
        public void CaptureIsOnlyOnTheNewServerOnWindows(FISPlatform platform, int port, string logLine)
        {
            using (var host = new FisHost(platform))
            {
                host.Connect(port);
                var live = host.Service<ILiveVideoService>();
                // A successful speed test shows the connection works before the capture is
                // refused.
                Assert.True(live.StartSpeedTest());
                live.CaptureCurrentImage();
                // Both the old server on Windows and Android on the new server refuse the capture,
                // and this shows only as an error line in the log; FileShare.ReadWrite allows
                // reading while FIS still writes.
                var log = Directory.GetFiles(Path.Combine(host.Folder, "logs", "FISLogs")).Single();
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // Appending the newline makes the expected text match up to the end of the log
                    // line.
                    Assert.Contains(logLine + Environment.NewLine, reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// True when the status says live and, unless width is negative, LiveWidth equals width;
        /// for example, IsLive(p, 0) matches a live stream with width 0.
        /// </summary>
        private static bool IsLive(JsonElement status, int width)
        {
            return status.GetProperty("IsLive").GetBoolean() && (width < 0 || status.GetProperty("LiveWidth").GetInt32() == width);
        }
    }
}
