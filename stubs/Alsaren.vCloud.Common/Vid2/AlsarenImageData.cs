// Stand-in for the VID file library (Alsaren.vCloud.Common.Vid2): VID image files (AlsarenImageData), VCE camera
// extended data and carotid 3D data. A VID file is written in the stand-in layout (see VidLayout) when an object
// opened for writing is disposed, and read back whole when it is opened for reading.
using System;
using System.Collections.Generic;
using System.IO;
using FISLib.Vid;
using Alsaren.vCloud.Common.Vid2.Visuals;

namespace Alsaren.vCloud.Common.Vid2
{
    /// <summary>
    /// How a VID file is opened.
    /// </summary>
    public enum OperationMode
    {
        Read,
        Write
    }

    /// <summary>
    /// Names of the transfer folders that carry VID image bytes between the ultrasound software and FIS (Android).
    /// </summary>
    public static class VidConstants
    {
        public const string VidDataTransferFolder = nameof(VidDataTransferFolder);

        public const string VidFromServiceToUltraImageTrannsferFolder = nameof(VidFromServiceToUltraImageTrannsferFolder);

        public const string VidFromUltraToServiceImageTrannsferFolder = nameof(VidFromUltraToServiceImageTrannsferFolder);
    }

    /// <summary>
    /// The application (exam preset) a probe was used with.
    /// </summary>
    public class AlsarenApplication
    {
        public AlsarenApplication(string applicationId, string applicationOriginalId, string applicationName, string applicationCategoryName, bool isUserDefined)
        {
            ApplicationId = applicationId;
            ApplicationOriginalId = applicationOriginalId;
            ApplicationName = applicationName;
            ApplicationCategoryName = applicationCategoryName;
            IsUserDefined = isUserDefined;
        }

        public string ApplicationId { get; }

        public string ApplicationOriginalId { get; }

        public string ApplicationName { get; }

        public string ApplicationCategoryName { get; }

        public bool IsUserDefined { get; }

        internal static void Write(BinaryWriter writer, AlsarenApplication application)
        {
            VidLayout.WriteString(writer, application.ApplicationId);
            VidLayout.WriteString(writer, application.ApplicationOriginalId);
            VidLayout.WriteString(writer, application.ApplicationName);
            VidLayout.WriteString(writer, application.ApplicationCategoryName);
            writer.Write(application.IsUserDefined);
        }

        internal static AlsarenApplication Read(BinaryReader reader)
        {
            return new AlsarenApplication(VidLayout.ReadString(reader), VidLayout.ReadString(reader), VidLayout.ReadString(reader), VidLayout.ReadString(reader), reader.ReadBoolean());
        }
    }

    /// <summary>
    /// The probe the images of a VID file were taken with.
    /// </summary>
    public class AlsarenProbe
    {
        public AlsarenProbe(string name, FISAlsarenProbeType type, AlsarenApplication application, double frameRate)
        {
            Name = name;
            Type = type;
            Application = application;
            FrameRate = frameRate;
        }

        public string Name { get; }

        public FISAlsarenProbeType Type { get; }

        public AlsarenApplication Application { get; }

        public double FrameRate { get; }

        internal static void Write(BinaryWriter writer, AlsarenProbe probe)
        {
            VidLayout.WriteString(writer, probe.Name);
            writer.Write((int)probe.Type);
            VidLayout.WriteItem(writer, probe.Application, AlsarenApplication.Write);
            writer.Write(probe.FrameRate);
        }

        internal static AlsarenProbe Read(BinaryReader reader)
        {
            return new AlsarenProbe(VidLayout.ReadString(reader), (FISAlsarenProbeType)reader.ReadInt32(), VidLayout.ReadItem(reader, AlsarenApplication.Read), reader.ReadDouble());
        }
    }

    /// <summary>
    /// One image of a VID or VCE file: its encoded bytes, size and visuals.
    /// </summary>
    public class AlsarenImage
    {
        public AlsarenImage(int index, int width, int height, byte[] imageData)
        {
            Index = index;
            Width = width;
            Height = height;
            ImageData = imageData;
        }

        public int Index { get; }

        public int Width { get; }

        public int Height { get; }

        public byte[] ImageData { get; }

        public List<AlsarenVisual> Visuals { get; } = new List<AlsarenVisual>();

        internal static void Write(BinaryWriter writer, AlsarenImage image)
        {
            writer.Write(image.Index);
            writer.Write(image.Width);
            writer.Write(image.Height);
            VidLayout.WriteBytes(writer, image.ImageData);
            VidLayout.WriteList(writer, image.Visuals, AlsarenVisual.Write);
        }

        internal static AlsarenImage Read(BinaryReader reader)
        {
            var image = new AlsarenImage(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), VidLayout.ReadBytes(reader));
            image.Visuals.AddRange(VidLayout.ReadList(reader, AlsarenVisual.Read));
            return image;
        }
    }

    /// <summary>
    /// A list of images kept in memory, shared by VID and VCE objects.
    /// </summary>
    public abstract class AlsarenImageList
    {
        private readonly List<AlsarenImage> _images = new List<AlsarenImage>();

        public int ImageCount
        {
            get
            {
                lock (_images)
                {
                    return _images.Count;
                }
            }
        }

        public virtual void AddImage(AlsarenImage image)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            lock (_images)
            {
                _images.Add(image);
            }
        }

        /// <summary>
        /// Gets the image at index; an index outside the images throws ArgumentOutOfRangeException.
        /// </summary>
        public AlsarenImage GetImage(int index)
        {
            lock (_images)
            {
                if (index < 0 || index >= _images.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), $"Image index {index} is outside the {_images.Count} images.");
                }
                return _images[index];
            }
        }

        /// <summary>
        /// The first image's bytes, or null when there is none.
        /// </summary>
        protected byte[] FirstImageData
        {
            get
            {
                lock (_images)
                {
                    return _images.Count > 0 ? _images[0].ImageData : null;
                }
            }
        }

        protected void WriteImages(BinaryWriter writer)
        {
            lock (_images)
            {
                VidLayout.WriteList(writer, _images, AlsarenImage.Write);
            }
        }

        protected void ReadImages(BinaryReader reader)
        {
            _images.AddRange(VidLayout.ReadList(reader, AlsarenImage.Read));
        }

        protected static void SaveFile(string filePath, byte[] bytes)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(filePath, bytes);
        }
    }

    /// <summary>
    /// A VID file: probe, extended data and images. Opened for writing it starts empty and is written on Dispose;
    /// opened for reading it is read whole from the file (or from the given file bytes) and is not written.
    /// </summary>
    public class AlsarenImageData : AlsarenImageList, IDisposable
    {
        private const string Magic = "AVID";
        private readonly string _filePath;
        private readonly OperationMode _mode;
        private bool _disposed;

        public AlsarenImageData(string filePath, OperationMode mode, byte[] fileBytes = null)
        {
            _filePath = filePath;
            _mode = mode;
            Version = VidLayout.CurrentVersion;
            if (mode == OperationMode.Read)
            {
                VidLayout.FromBytes(fileBytes ?? File.ReadAllBytes(filePath), Magic, (reader, version) =>
                {
                    Version = version;
                    Probe = VidLayout.ReadItem(reader, AlsarenProbe.Read);
                    ExtendedData = VidLayout.ReadBytes(reader);
                    ReadImages(reader);
                    return this;
                });
            }
        }

        /// <summary>
        /// The layout version of the file.
        /// </summary>
        public int Version { get; private set; }

        public AlsarenProbe Probe { get; private set; }

        /// <summary>
        /// The encoding of the images, told from the first image's bytes.
        /// </summary>
        public FISVidImageFormat ImageFormat => DetectFormat(FirstImageData);

        public byte[] ExtendedData { get; private set; }

        public void AddProbe(AlsarenProbe probe)
        {
            CheckWritable();
            Probe = probe;
        }

        public void AddExtendedData(byte[] extendedData)
        {
            CheckWritable();
            ExtendedData = extendedData;
        }

        public override void AddImage(AlsarenImage image)
        {
            CheckWritable();
            base.AddImage(image);
        }

        /// <summary>
        /// Closes the file; a file opened for writing is written to its path now.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_mode == OperationMode.Write)
            {
                SaveFile(_filePath, VidLayout.ToBytes(Magic, writer =>
                {
                    VidLayout.WriteItem(writer, Probe, AlsarenProbe.Write);
                    VidLayout.WriteBytes(writer, ExtendedData);
                    WriteImages(writer);
                }));
            }
        }

        /// <summary>
        /// JPEG and PNG are told by their signatures; anything else (or no image yet) counts as raw pixels.
        /// </summary>
        private static FISVidImageFormat DetectFormat(byte[] data)
        {
            if (data != null && data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF)
            {
                return FISVidImageFormat.Jpeg;
            }
            if (data != null && data.Length >= 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                return FISVidImageFormat.Png;
            }
            return FISVidImageFormat.Raw;
        }

        private void CheckWritable()
        {
            if (_mode != OperationMode.Write || _disposed)
            {
                throw new InvalidOperationException($"The VID file {_filePath} is not open for writing.");
            }
        }
    }

    /// <summary>
    /// VCE data: the camera images that go with a VID file. Made new it is written to its path on Dispose;
    /// made from bytes it is written only when images were added.
    /// </summary>
    public class AlsarenCameraExtendedData : AlsarenImageList, IDisposable
    {
        private const string Magic = "AVCE";
        private readonly string _filePath;
        private bool _changed;
        private bool _disposed;

        public AlsarenCameraExtendedData(string filePath, byte[] bytes = null)
        {
            _filePath = filePath;
            _changed = bytes == null;
            if (bytes != null)
            {
                VidLayout.FromBytes(bytes, Magic, (reader, version) =>
                {
                    ReadImages(reader);
                    return this;
                });
            }
        }

        public static AlsarenCameraExtendedData FromBytes(byte[] bytes, string filePath)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            return new AlsarenCameraExtendedData(filePath, bytes);
        }

        public override void AddImage(AlsarenImage image)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(AlsarenCameraExtendedData));
            }
            base.AddImage(image);
            _changed = true;
        }

        public byte[] ToBytes()
        {
            return VidLayout.ToBytes(Magic, WriteImages);
        }

        /// <summary>
        /// Closes the data; new or changed data is written to its path (when it has one).
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_changed && !string.IsNullOrEmpty(_filePath))
            {
                SaveFile(_filePath, ToBytes());
            }
        }
    }

    /// <summary>
    /// The physical data of a carotid 3D scan: carotid type, probe and visuals.
    /// </summary>
    public class AlsarenCarotid3DPhysicalData
    {
        private const string Magic = "AVC3";

        public AlsarenCarotid3DPhysicalData(FISCarotidType carotidType, AlsarenProbe alsarenProbe, List<AlsarenVisual> alsarenVisuals)
        {
            CarotidType = carotidType;
            AlsarenProbe = alsarenProbe;
            AlsarenVisuals = alsarenVisuals ?? new List<AlsarenVisual>();
        }

        public FISCarotidType CarotidType { get; }

        public AlsarenProbe AlsarenProbe { get; }

        public List<AlsarenVisual> AlsarenVisuals { get; }

        public byte[] ToBytes()
        {
            return VidLayout.ToBytes(Magic, writer =>
            {
                writer.Write((int)CarotidType);
                VidLayout.WriteItem(writer, AlsarenProbe, AlsarenProbe.Write);
                VidLayout.WriteList(writer, AlsarenVisuals, AlsarenVisual.Write);
            });
        }

        public static AlsarenCarotid3DPhysicalData FromBytes(byte[] bytes)
        {
            return VidLayout.FromBytes(bytes, Magic, (reader, version) => new AlsarenCarotid3DPhysicalData(
                (FISCarotidType)reader.ReadInt32(),
                VidLayout.ReadItem(reader, AlsarenProbe.Read),
                VidLayout.ReadList(reader, AlsarenVisual.Read)));
        }
    }
}
