/*
 * Exercises IVidService on both platforms: creating VID files, adding images with probe and visual
 * data, closing, reopening and reading them back, and byte conversions for extended and carotid 3D
 * data. The Trans image calls carry only metadata and a size. Their pixel bytes travel separately
 * through UltrasoundEnd, a named pipe on Windows or a transfer folder under the host folder on
 * Android, named after the VID or VCE id. The error-case test pins the -1, null and false answers
 * for unknown ids, missing bytes, closed ids and indexes past the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FISLib;
using FISLib.Vid;
using FISLib.Vid.TransVid;
using FISLib.Vid.Visuals;
using Xunit;

namespace FIS.Tests
{
    public class VidTests
    {
        /// <summary>
        /// The tests share this one probe, and its application name Abdomen is what the read-back
        /// check compares.
        /// </summary>
        private static readonly FISAlsarenProbe _probe = new FISAlsarenProbe("C5-2", FISAlsarenProbeType.Convex, new FISAlsarenApplication("abd", "abd0", "Abdomen", "General", false), 30);

        /// <summary>
        /// Makes 32 bytes, the size given to every TransAlsarenImage here, with byte i equal to
        /// i*seed cut to eight bits. For example, seed 9 and i=29 give 261, stored as 5.
        /// </summary>
        private static byte[] Pixels(int seed) => Enumerable.Range(0, 32).Select(i => (byte)(i * seed)).ToArray();

        [Theory]
        [InlineData(FISPlatform.Android)]
        [InlineData(FISPlatform.Windows)]
        public void WritesAVidWithTwoImagesAndReadsThemBack(FISPlatform platform)
        {
            using (var host = new FisHost(platform))
            {
                var vid = host.Service<IVidService>();
                var path = Path.Combine(host.Folder, "exam", "a.vid");
                // The Id of the returned object is the handle every later call takes.
                var id = vid.CreateFISAlsarenImageData(path).Id;
                Assert.True(vid.SetProbe(id, _probe));
                var first = new FISAlsarenImage(0, 4, 2, Pixels(3));
                first.Visuals.Add(new FISAlsaren2DVisual { PhysicalCoordinates = { [FISAlsarenVisualAreaType.Tissue] = new FISAlsarenConvexTissuePhysicalCoordinate(10, 1, 5, 0.5, 3) } });
                // AddImageToVID_2 returns the image count after adding, so it gives 1 and then 2.
                Assert.Equal(1, vid.AddImageToVID_2(id, first));
                Assert.Equal(2, vid.AddImageToVID_2(id, new FISAlsarenImage(1, 4, 2, Pixels(5))));
                Assert.True(vid.CloseFISAlsarenImageData(id));

                // The data is read back through a fresh open of the closed file, under the id this
                // open returns.
                var read = vid.OpenFISAlsarenImageData(path);
                Assert.Equal((2, "Abdomen"), (read.ImageCount, read.Probe.Application.ApplicationName));
                var image = vid.GetImage_2(read.Id, 0, false);
                Assert.Equal(Pixels(3), image.ImageData);
                var visual = Assert.IsType<FISAlsaren2DVisual>(Assert.Single(image.Visuals));
                // ZeroRadius must come back as the 3 given to the convex tissue coordinate.
                Assert.Equal(3, Assert.IsType<FISAlsarenConvexTissuePhysicalCoordinate>(visual.PhysicalCoordinates[FISAlsarenVisualAreaType.Tissue]).ZeroRadius);
                Assert.Equal(Pixels(5), vid.GetImage_2(read.Id, 1, false).ImageData);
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
                    // Both images' bytes wait in FIS before the calls take them, first come first taken.
                    Assert.True(toFis.Send(Pixels(7)));
                    Assert.True(toFis.Send(Pixels(8)));
                    // The pause lets FIS take in both sends before the image calls ask for them.
                    Thread.Sleep(300);
                    var area = new FISAlsarenTissue3DArea(new FISAlsarenRect(1, 3, 2, 6), 0.1, new FISAlsarenPoint(1, 2), FISAlsaren3DAreaIndicator.Volume);
                    // Each image takes its 32 bytes from what FIS received, in sending order, so
                    // image 0 gets Pixels(7) and image 1 gets Pixels(8).
                    Assert.Equal(1, vid.AddImageToVID(id, new TransAlsarenImage(0, 4, 2, 32) { V3DVisuals = { new TransAlsaren3DVisual { Tissue3DAreas = { area } } } }));
                    // A null tissue coordinate is written, and reading image 1 back gives an empty
                    // coordinate map.
                    Assert.Equal(2, vid.AddImageToVID(id, new TransAlsarenImage(1, 4, 2, 32) { V2DVisuals = { new TransAlsaren2DVisual { ConvexTissuePhysicalCoordinates = { [FISAlsarenVisualAreaType.Tissue] = null } } } }));
                    Assert.True(toFis.Send(extended));
                    // SetExtendedData takes only the length, because the bytes themselves were
                    // just sent over the channel.
                    Assert.True(vid.SetExtendedData(id, extended.Length));
                }
                Assert.True(vid.CloseFISAlsarenImageData(id));

                var read = vid.OpenFISAlsarenImageData(path);
                Assert.Equal("Liver", vid.ConvertBytesToTransVidExtendedData(read.ExtendedData).TransVidValueList.Single().Value);
                // Reading runs the other way: each GetImage call returns the metadata and sends
                // the pixel bytes to this end, where Next takes them in order.
                using (var fromFis = UltrasoundEnd.Receiving(host, platform, "Vid", read.Id))
                {
                    // The 3D area's rectangle must come back with Height 4.
                    Assert.Equal(4, Assert.Single(Assert.Single(vid.GetImage(read.Id, 0).V3DVisuals).Tissue3DAreas).Bounds.Height);
                    Assert.Equal(Pixels(7), fromFis.Next());
                    Assert.Empty(Assert.Single(vid.GetImage(read.Id, 1).V2DVisuals).ConvexTissuePhysicalCoordinates);
                    Assert.Equal(Pixels(8), fromFis.Next());
                }

                // VCE: camera images the same way; its bytes make a second VCE object that holds them.
                var vceId = vid.CreateFISAlsarenCameraExtendedData(Path.Combine(host.Folder, "b.vce")).Id;
                using (var toFis = UltrasoundEnd.Sending(host, platform, "Vid", vceId))
                {
                    Assert.True(toFis.Send(Pixels(9)));
                    // AddImageToVCE likewise takes its 32 bytes from the channel named after the
                    // VCE id.
                    Assert.Equal(1, vid.AddImageToVCE(vceId, new TransAlsarenImage(0, 4, 2, 32)));
                }
                // The copy gets its own id, so reading it does not depend on vceId, which is
                // closed next.
                var copy = vid.ConvertBytesToFISAlsarenCameraExtendedData(null, vid.ConvertFISAlsarenCameraExtendedDataToBytes(vceId));
                Assert.Equal(Pixels(9), vid.GetImage_2(copy.Id, 0, false).ImageData);
                Assert.True(vid.CloseFISAlsarenCameraExtendedData(vceId));
                // Closing the VCE leaves its file at the path given when it was created.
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
                // An id that was never created gives -1 on add and null on get or convert.
                Assert.Equal(-1, vid.AddImageToVID(unknown, new TransAlsarenImage(0, 1, 1, 4)));
                Assert.Null(vid.GetImage(unknown, 0));
                Assert.Null(vid.ConvertFISAlsarenCameraExtendedDataToBytes("AlsarenCameraExtendedData-0"));

                // No bytes came for the image; a closed id is gone; a file opened for reading takes no images.
                var path = Path.Combine(host.Folder, "c.vid");
                var id = vid.CreateFISAlsarenImageData(path).Id;
                // Without bytes sent over the channel, the Trans add fails with -1. The _2 add,
                // which carries its pixels inline, succeeds.
                Assert.Equal(-1, vid.AddImageToVID(id, new TransAlsarenImage(0, 1, 1, 4)));
                Assert.Equal(1, vid.AddImageToVID_2(id, new FISAlsarenImage(0, 1, 1, new byte[4])));
                Assert.True(vid.CloseFISAlsarenImageData(id));
                // A second close of the same id returns false.
                Assert.False(vid.CloseFISAlsarenImageData(id));
                var read = vid.OpenFISAlsarenImageData(path).Id;
                // Index 1 is past the single image, and an id from an opened file takes no new
                // image, giving -1.
                Assert.Null(vid.GetImage_2(read, 1, false));
                Assert.Null(vid.GetImage(read, 1));
                Assert.Equal(-1, vid.AddImageToVID_2(read, new FISAlsarenImage(1, 1, 1, new byte[4])));
            }
        }

        [Fact]
        public void ExtendedAndCarotid3DDataConvertToBytesAndBack()
        {
            using (var host = new FisHost())
            {
                var vid = host.Service<IVidService>();
                // ulong.MaxValue checks that the largest value survives the trip through bytes and
                // comes back as its full decimal text.
                var fis = new FISVidExtendedData(new Dictionary<FISVidTag, IFISVidValue> { [new FISVidTag(1, 2)] = new FISVidDoubleValueElement(2.5), [new FISVidTag(1, 3)] = new FISVidUlongValueElement(ulong.MaxValue) });
                var trans = vid.ConvertBytesToTransVidExtendedData(vid.ConvertFISVidExtendedDataToBytes(fis));
                Assert.Equal(new[] { "2.5", ulong.MaxValue.ToString() }, trans.TransVidValueList.Select(v => v.Value));
                // The Trans form, converted to bytes and then to the FIS form, restores 2.5 under
                // its tag.
                Assert.Equal(2.5, vid.ConvertBytesToFISVidExtendedData(vid.ConvertTransVidExtendedDataToBytes(trans)).Data[new FISVidTag(1, 2)].GetValue());

                var doppler = new TransAlsaren2DVisual { AlsarenDopplerPhysicalCoordinates = { [FISAlsarenVisualAreaType.Doppler] = new FISAlsarenDopplerPhysicalCoordinate(4, 60, -60, 0.5) } };
                var carotid = new TransAlsarenCarotid3DPhysicalData(FISCarotidType.Right, _probe, new List<TransAlsarenVisual>(), new List<TransAlsaren2DVisual> { doppler }, new List<TransAlsaren3DVisual>());
                var back = vid.ConvertBytesToTransAlsarenCarotid3DPhysicalData(vid.ConvertTransAlsarenCarotid3DPhysicalDataToBytes(carotid));
                // The negative Min of -60 must survive the carotid round trip.
                Assert.Equal(-60, Assert.Single(back.V2DVisuals).AlsarenDopplerPhysicalCoordinates[FISAlsarenVisualAreaType.Doppler].Min);
            }
        }
    }

    /// <summary>
    /// The ultrasound software's end of a FIS image channel: a named pipe (Windows) or a transfer folder under the FIS folder (Android).
    /// </summary>
    internal sealed class UltrasoundEnd : IDisposable
    {
        // FIS-to-ultrasound pipe, ultrasound-to-FIS pipe, FIS-to-ultrasound folder, ultrasound-to-FIS folder, transfer folder (per-id VID channels end in _id).
        private static readonly Dictionary<string, string[]> _names = new Dictionary<string, string[]>
        {
            ["Vid"] = new[] { "PipeFromEXEToUltraForVid_", "PipeFromUltraToEXEForVid_", "VidFromServiceToUltraImageTrannsferFolder_", "VidFromUltraToServiceImageTrannsferFolder_", "VidDataTransferFolder" },
            ["Hardware"] = new[] { "PipeForHardwareCameraPreview", null, "CameraPreviewImageTransferFolderForHardware", null, "HardwareDataTransferFolder" },
            ["LiveVideo"] = new[] { "PipeForLiveVideoCameraPreviewImage", "PipeForLiveVideoUltrasoundImage", "CameraPreviewImageImageTransferFolderForLiveVideo", "UltrasoundImageImageTransferFolderForLiveVideo", "LiveVideoDataTransferFolder" }
        };

        /// <summary>
        /// Data from FIS arrives on a pipe or reader callback. The blocking collection lets Next
        /// wait for it with a timeout.
        /// </summary>
        private readonly BlockingCollection<byte[]> _received = new BlockingCollection<byte[]>();
        /// <summary>
        /// Holds the pipe client, pipe server, writer or reader that was opened, released by
        /// Dispose.
        /// </summary>
        private readonly IDisposable _end;
        /// <summary>
        /// Stays null for a receiving end, so Send works only on an end made by Sending.
        /// </summary>
        private readonly Func<byte[], bool> _send;

        private UltrasoundEnd(FisHost host, FISPlatform platform, string area, string id, bool sending)
        {
            // Names 1 and 3 are used for sending and 0 and 2 for receiving, each with the id
            // appended. Name 4 is the shared transfer folder. Hardware has no ultrasound-to-FIS
            // names.
            var names = _names[area];
            if (platform == FISPlatform.Windows && sending)
            {
                // On Windows a sending end connects as a client to the pipe FIS serves. A
                // receiving end serves the pipe that FIS connects to.
                var client = new PipeClient(names[1] + id, false);
                client.Start();
                (_send, _end) = (client.SendBytes, client);
            }
            else if (platform == FISPlatform.Windows)
            {
                var server = new PipeServer(names[0] + id);
                server.DataReceived += (s, data) => _received.Add(data);
                server.StartAndReceive();
                _end = server;
            }
            else if (sending)
            {
                // On Android the end writes into the named folder under the host folder for FIS to
                // pick up, or reads what FIS writes there.
                var writer = new FileTransferWriter(names[3] + id, names[4], host.Folder);
                (_send, _end) = (writer.WriteToFileContinuous, writer);
            }
            else
            {
                var reader = new FileTransferReader(names[2] + id, names[4], host.Folder);
                reader.DataReceived += (s, data) => _received.Add(data);
                reader.StartContinuousRead();
                _end = reader;
            }
        }

        /// <summary>
        /// The id defaults to empty, giving the bare names used by channels that are not per id.
        /// </summary>
        public static UltrasoundEnd Receiving(FisHost host, FISPlatform platform, string area, string id = "") => new UltrasoundEnd(host, platform, area, id, false);

        public static UltrasoundEnd Sending(FisHost host, FISPlatform platform, string area, string id = "") => new UltrasoundEnd(host, platform, area, id, true);

        public bool Send(byte[] data) => _send(data);

        /// <summary>
        /// The next data FIS sent, or null when none came in time.
        /// </summary>
        public byte[] Next(int timeout = 5000) => _received.TryTake(out var data, timeout) ? data : null;

        public void Dispose() => _end.Dispose();
    }
}
