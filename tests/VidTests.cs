using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FISLib;
using FISLib.Vid;
using FISLib.Vid.TransVid;
using FISLib.Vid.Visuals;
using Xunit;

namespace FIS.Tests
{
    public class VidTests
    {
        private static readonly FISAlsarenProbe _probe = new FISAlsarenProbe("C5-2", FISAlsarenProbeType.Convex, new FISAlsarenApplication("abd", "abd0", "Abdomen", "General", false), 30);

        private static byte[] Pixels(int seed)
        {
            return Enumerable.Range(0, 32).Select(i => (byte)(i * seed)).ToArray();
        }

        [Theory]
        [InlineData(FISPlatform.Android)]
        [InlineData(FISPlatform.Windows)]
        public void WritesAVidWithTwoImagesAndReadsThemBack(FISPlatform platform)
        {
            using (var host = new FisHost(platform))
            {
                var vid = host.Service<IVidService>();
                var path = Path.Combine(host.Folder, "exam", "a.vid");
                var written = vid.CreateFISAlsarenImageData(path);
                Assert.True(vid.SetProbe(written.Id, _probe));
                var first = new FISAlsarenImage(0, 4, 2, Pixels(3));
                first.Visuals.Add(new FISAlsaren2DVisual { DisplayMode = FISAlsarenDisplayMode.Dual, PhysicalCoordinates = { [FISAlsarenVisualAreaType.Tissue] = new FISAlsarenConvexTissuePhysicalCoordinate(10, 1, 5, 0.5, 3) } });
                Assert.Equal(1, vid.AddImageToVID_2(written.Id, first));
                Assert.Equal(2, vid.AddImageToVID_2(written.Id, new FISAlsarenImage(1, 4, 2, Pixels(5))));
                Assert.True(vid.CloseFISAlsarenImageData(written.Id));

                var read = vid.OpenFISAlsarenImageData(path);
                Assert.Equal(2, read.ImageCount);
                Assert.Equal("Abdomen", read.Probe.Application.ApplicationName);
                var image = vid.GetImage_2(read.Id, 0, false);
                Assert.Equal(Pixels(3), image.ImageData);
                var visual = Assert.IsType<FISAlsaren2DVisual>(Assert.Single(image.Visuals));
                Assert.Equal(3, Assert.IsType<FISAlsarenConvexTissuePhysicalCoordinate>(visual.PhysicalCoordinates[FISAlsarenVisualAreaType.Tissue]).ZeroRadius);
                Assert.Equal(Pixels(5), vid.GetImage_2(read.Id, 1, false).ImageData);
                Assert.True(vid.CloseFISAlsarenImageData(read.Id));
            }
        }

        [Theory]
        [InlineData(FISPlatform.Android)]
        [InlineData(FISPlatform.Windows)]
        public void ImageAndExtendedDataBytesTravelOverThePerIdPipesOrFolders(FISPlatform platform)
        {
            using (var host = new FisHost(platform))
            {
                var vid = host.Service<IVidService>();
                var path = Path.Combine(host.Folder, "b.vid");
                var id = vid.CreateFISAlsarenImageData(path).Id;
                var extended = vid.ConvertTransVidExtendedDataToBytes(new TransVidExtendedData(new List<FISVidTag> { new FISVidTag(0x10, 0x20) }, new List<TransVidValue> { new TransVidValue(FISValueType.String, "Liver") }));
                using (var toFis = UltrasoundEnd.Sending(host, platform, "Vid", id))
                {
                    Assert.True(toFis.Send(Pixels(7)));
                    Assert.Equal(1, vid.AddImageToVID(id, new TransAlsarenImage(0, 4, 2, 32) { V3DVisuals = { new TransAlsaren3DVisual { Tissue3DAreas = { new FISAlsarenTissue3DArea(new FISAlsarenRect(1, 3, 2, 6), 0.1, new FISAlsarenPoint(1, 2), FISAlsaren3DAreaIndicator.Volume) } } } }));
                    Assert.True(toFis.Send(extended));
                    Assert.True(vid.SetExtendedData(id, extended.Length));
                }
                Assert.True(vid.CloseFISAlsarenImageData(id));

                var read = vid.OpenFISAlsarenImageData(path);
                Assert.Equal("Liver", vid.ConvertBytesToTransVidExtendedData(read.ExtendedData).TransVidValueList.Single().Value);
                using (var fromFis = UltrasoundEnd.Receiving(host, platform, "Vid", read.Id))
                {
                    var image = vid.GetImage(read.Id, 0);
                    Assert.Equal(32, image.Length);
                    Assert.Equal(4, Assert.Single(Assert.Single(image.V3DVisuals).Tissue3DAreas).Bounds.Height);
                    Assert.Equal(Pixels(7), fromFis.Next());
                }

                // VCE: camera images the same way, then its bytes make a second VCE object.
                var vceId = vid.CreateFISAlsarenCameraExtendedData(Path.Combine(host.Folder, "b.vce")).Id;
                using (var toFis = UltrasoundEnd.Sending(host, platform, "Vid", vceId))
                {
                    Assert.True(toFis.Send(Pixels(9)));
                    Assert.Equal(1, vid.AddImageToVCE(vceId, new TransAlsarenImage(0, 4, 2, 32)));
                }
                var copy = vid.ConvertBytesToFISAlsarenCameraExtendedData(null, vid.ConvertFISAlsarenCameraExtendedDataToBytes(vceId));
                Assert.Equal(1, copy.ImageCount);
                using (var fromFis = UltrasoundEnd.Receiving(host, platform, "Vid", copy.Id))
                {
                    Assert.Equal(32, vid.GetImage(copy.Id, 0).Length);
                    Assert.Equal(Pixels(9), fromFis.Next());
                }
                Assert.True(vid.CloseFISAlsarenCameraExtendedData(vceId));
                Assert.True(File.Exists(Path.Combine(host.Folder, "b.vce")));
            }
        }

        [Theory]
        [InlineData(FISPlatform.Android)]
        [InlineData(FISPlatform.Windows)]
        public void MissingFileUnknownIdAndIndexPastTheEndAnswerAsTheCodeSays(FISPlatform platform)
        {
            using (var host = new FisHost(platform))
            {
                var vid = host.Service<IVidService>();
                Assert.Null(vid.OpenFISAlsarenImageData(Path.Combine(host.Folder, "none.vid")));
                const string unknown = "AlsarenImageData-0";
                Assert.Equal(-1, vid.AddImageToVID_2(unknown, new FISAlsarenImage(0, 1, 1, new byte[4])));
                Assert.Equal(-1, vid.AddImageToVID(unknown, new TransAlsarenImage(0, 1, 1, 4)));
                Assert.False(vid.SetProbe(unknown, _probe));
                Assert.Null(vid.GetImage(unknown, 0));
                Assert.False(vid.CloseFISAlsarenImageData(unknown));
                Assert.Null(vid.ConvertFISAlsarenCameraExtendedDataToBytes("AlsarenCameraExtendedData-0"));

                var path = Path.Combine(host.Folder, "c.vid");
                var id = vid.CreateFISAlsarenImageData(path).Id;
                Assert.Equal(-1, vid.AddImageToVID(id, new TransAlsarenImage(0, 1, 1, 4)));
                Assert.Equal(1, vid.AddImageToVID_2(id, new FISAlsarenImage(0, 1, 1, new byte[4])));
                Assert.True(vid.CloseFISAlsarenImageData(id));
                Assert.False(vid.CloseFISAlsarenImageData(id));

                var read = vid.OpenFISAlsarenImageData(path).Id;
                Assert.Null(vid.GetImage_2(read, 1, false));
                Assert.Null(vid.GetImage(read, 1));
                Assert.Null(vid.GetImage_2(read, 0, true));
                Assert.Equal(-1, vid.AddImageToVID_2(read, new FISAlsarenImage(1, 1, 1, new byte[4])));
            }
        }

        [Fact]
        public void ExtendedAndCarotid3DDataConvertToBytesAndBack()
        {
            using (var host = new FisHost())
            {
                var vid = host.Service<IVidService>();
                var fis = new FISVidExtendedData(new Dictionary<FISVidTag, IFISVidValue> { [new FISVidTag(1, 2)] = new FISVidDoubleValueElement(2.5), [new FISVidTag(1, 3)] = new FISVidUlongValueElement(ulong.MaxValue) });
                var trans = vid.ConvertBytesToTransVidExtendedData(vid.ConvertFISVidExtendedDataToBytes(fis));
                Assert.Equal(new[] { "2.5", ulong.MaxValue.ToString() }, trans.TransVidValueList.Select(v => v.Value));
                Assert.Equal(FISValueType.Ulong, trans.TransVidValueList[1].Type);
                var back = vid.ConvertBytesToFISVidExtendedData(vid.ConvertTransVidExtendedDataToBytes(trans));
                Assert.Equal(2.5, back.Data[new FISVidTag(1, 2)].GetValue());

                var carotid = new TransAlsarenCarotid3DPhysicalData(FISCarotidType.Right, _probe, new List<TransAlsarenVisual> { new TransAlsarenVisual { Indicator = FISAlsarenVisualIndicator.B } },
                    new List<TransAlsaren2DVisual> { new TransAlsaren2DVisual { AlsarenDopplerPhysicalCoordinates = { [FISAlsarenVisualAreaType.Doppler] = new FISAlsarenDopplerPhysicalCoordinate(4, 60, -60, 0.5) } } }, new List<TransAlsaren3DVisual>());
                var carotidBack = vid.ConvertBytesToTransAlsarenCarotid3DPhysicalData(vid.ConvertTransAlsarenCarotid3DPhysicalDataToBytes(carotid));
                Assert.Equal(FISCarotidType.Right, carotidBack.CarotidType);
                Assert.Equal(FISAlsarenVisualIndicator.B, Assert.Single(carotidBack.AlsarenVisuals).Indicator);
                Assert.Equal(-60, Assert.Single(carotidBack.V2DVisuals).AlsarenDopplerPhysicalCoordinates[FISAlsarenVisualAreaType.Doppler].Min);
                Assert.Null(vid.ConvertBytesToTransAlsarenCarotid3DPhysicalData(new byte[0]));
            }
        }
    }

    /// <summary>
    /// The ultrasound software's end of one of FIS's image channels: a named pipe (Windows) or a transfer folder under the FIS folder (Android).
    /// </summary>
    internal sealed class UltrasoundEnd : IDisposable
    {
        private static readonly Dictionary<string, string[]> _names = new Dictionary<string, string[]>
        {
            // area: FIS-to-ultrasound pipe, ultrasound-to-FIS pipe, FIS-to-ultrasound folder, ultrasound-to-FIS folder, transfer folder
            ["Vid"] = new[] { "PipeFromEXEToUltraForVid_", "PipeFromUltraToEXEForVid_", "VidFromServiceToUltraImageTrannsferFolder_", "VidFromUltraToServiceImageTrannsferFolder_", "VidDataTransferFolder" },
            ["Hardware"] = new[] { "PipeForHardwareCameraPreview", null, "CameraPreviewImageTransferFolderForHardware", null, "HardwareDataTransferFolder" },
            ["LiveVideo"] = new[] { "PipeForLiveVideoCameraPreviewImage", "PipeForLiveVideoUltrasoundImage", "CameraPreviewImageImageTransferFolderForLiveVideo", "UltrasoundImageImageTransferFolderForLiveVideo", "LiveVideoDataTransferFolder" }
        };

        private readonly BlockingCollection<byte[]> _received = new BlockingCollection<byte[]>();
        private IDisposable _end;
        private Func<byte[], bool> _send;

        /// <summary>
        /// Receives what FIS sends on the area's channel (id appended for the per-id VID channels).
        /// </summary>
        public static UltrasoundEnd Receiving(FisHost host, FISPlatform platform, string area, string id = "")
        {
            var names = _names[area];
            var end = new UltrasoundEnd();
            if (platform == FISPlatform.Windows)
            {
                var server = new PipeServer(names[0] + id);
                server.DataReceived += (s, data) => end._received.Add(data);
                server.StartAndReceive();
                end._end = server;
            }
            else
            {
                var reader = new FileTransferReader(names[2] + id, names[4], host.Folder);
                reader.DataReceived += (s, data) => end._received.Add(data);
                reader.StartContinuousRead();
                end._end = reader;
            }
            return end;
        }

        /// <summary>
        /// Sends to FIS on the area's channel.
        /// </summary>
        public static UltrasoundEnd Sending(FisHost host, FISPlatform platform, string area, string id = "")
        {
            var names = _names[area];
            var end = new UltrasoundEnd();
            if (platform == FISPlatform.Windows)
            {
                var client = new PipeClient(names[1] + id, false);
                client.Start();
                end._send = client.SendBytes;
                end._end = client;
            }
            else
            {
                var writer = new FileTransferWriter(names[3] + id, names[4], host.Folder);
                end._send = writer.WriteToFileContinuous;
                end._end = writer;
            }
            return end;
        }

        public bool Send(byte[] data)
        {
            return _send(data);
        }

        /// <summary>
        /// The next data FIS sent, or null when none came within the time.
        /// </summary>
        public byte[] Next(int timeout = 5000)
        {
            return _received.TryTake(out var data, timeout) ? data : null;
        }

        public void Dispose()
        {
            _end.Dispose();
        }
    }
}
