// Stand-in for the video devices behind the vCloud terminal SDK's live video and consultation (camera capture, TRTC video):
// frames of computed BGRA pixels (4 bytes a pixel) at a camera's capture size taken from the platform's hardware detector.
using System;
using System.IO;
using System.Linq;
using Alsaren.vCloud.FIS.CrossPlatform.Common;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Enum;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;

namespace Alsaren.vCloud.Common.FIS.LiveVideos
{
    /// <summary>
    /// 替身视频：计算出的帧、摄像头尺寸、帧写成文件
    /// </summary>
    internal static class StandInVideo
    {
        /// <summary>
        /// 帧间隔（毫秒）
        /// </summary>
        internal const int FrameIntervalMs = 200;

        /// <summary>
        /// 计算一帧BGRA像素：随帧号移动的渐变，seed区分画面来源
        /// </summary>
        internal static byte[] MakeFrame(int width, int height, int frameNumber, int seed)
        {
            var data = new byte[width * height * 4];
            var index = 0;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    data[index++] = (byte)(x + frameNumber * 4);
                    data[index++] = (byte)(y + frameNumber * 2);
                    data[index++] = (byte)(seed * 53 + (x ^ y));
                    data[index++] = 255;
                }
            }
            return data;
        }

        /// <summary>
        /// 摄像头（按Id或硬件Id，空时为当前摄像头）的采集尺寸；没有该摄像头时为null
        /// </summary>
        internal static HardwareInfo FindCamera(string cameraId)
        {
            var detector = CrossPlatformHelper.Instance.HardwareDetector;
            if (detector == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(cameraId))
            {
                return detector.GetCurrentCameraDevice();
            }
            return detector.GetHardwareList(EnumHardwareType.Camera)?.FirstOrDefault(c => c.Id == cameraId || c.HardwareId == cameraId);
        }

        internal static ImageSize CameraSize(string cameraId)
        {
            var capability = FindCamera(cameraId)?.Capabilities?.FirstOrDefault();
            return capability == null ? null : new ImageSize(capability.Width, capability.Height);
        }

        /// <summary>
        /// 一帧写成32位BMP文件
        /// </summary>
        internal static void WriteBmp(string path, int width, int height, byte[] bgra)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write((ushort)0x4D42);
                writer.Write(54 + bgra.Length);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(width);
                writer.Write(-height);
                writer.Write((ushort)1);
                writer.Write((ushort)32);
                writer.Write(0);
                writer.Write(bgra.Length);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
                writer.Write(bgra);
            }
        }

        /// <summary>
        /// 终端的文件目录（FIS目录，没有时为临时目录）下的子目录
        /// </summary>
        internal static string FolderOf(vCloudTerminalBase terminal, string name)
        {
            var root = terminal?.ConnectionInfo?.FISFolder;
            return Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, name);
        }

        internal static string NewFileName(string prefix, string extension)
        {
            return $"{prefix}_{DateTime.Now:yyyyMMddHHmmssfff}{extension}";
        }
    }
}
