// Stand-in for the VID file library (Alsaren.vCloud.Common.Vid2.Visuals): the visuals of a VID image (display mode,
// modes, 2D logical/physical coordinates, 3D tissue areas), each able to write itself in the stand-in layout.
using System.Collections.Generic;
using System.IO;
using FISLib.Vid.Visuals;

namespace Alsaren.vCloud.Common.Vid2.Visuals
{
    /// <summary>
    /// A point of an image.
    /// </summary>
    public class AlsarenPoint
    {
        public AlsarenPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        internal static void Write(BinaryWriter writer, AlsarenPoint point)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
        }

        internal static AlsarenPoint Read(BinaryReader reader)
        {
            return new AlsarenPoint(reader.ReadDouble(), reader.ReadDouble());
        }
    }

    /// <summary>
    /// A rectangle of an image given by its left-top corner and its size.
    /// </summary>
    public class AlsarenRect
    {
        public AlsarenRect(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; }

        public double Top { get; }

        public double Width { get; }

        public double Height { get; }

        public double Right => Left + Width;

        public double Bottom => Top + Height;

        internal static void Write(BinaryWriter writer, AlsarenRect rect)
        {
            writer.Write(rect.Left);
            writer.Write(rect.Top);
            writer.Write(rect.Width);
            writer.Write(rect.Height);
        }

        internal static AlsarenRect Read(BinaryReader reader)
        {
            return new AlsarenRect(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
        }
    }

    /// <summary>
    /// An imaging mode shown in a visual.
    /// </summary>
    public class AlsarenMode
    {
        public AlsarenMode(string name, string displayName, FISAlsarenModeType type)
        {
            Name = name;
            DisplayName = displayName;
            Type = type;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public FISAlsarenModeType Type { get; }

        internal static void Write(BinaryWriter writer, AlsarenMode mode)
        {
            VidLayout.WriteString(writer, mode.Name);
            VidLayout.WriteString(writer, mode.DisplayName);
            writer.Write((int)mode.Type);
        }

        internal static AlsarenMode Read(BinaryReader reader)
        {
            return new AlsarenMode(VidLayout.ReadString(reader), VidLayout.ReadString(reader), (FISAlsarenModeType)reader.ReadInt32());
        }
    }

    /// <summary>
    /// How a region's pixels map to logical units.
    /// </summary>
    public class AlsarenLogicalCoordinate
    {
        public AlsarenLogicalCoordinate(bool isFlipHorizontal, bool isFlipVertical, AlsarenRect region, FISAlsarenUnit xUnit, FISAlsarenUnit yUnit)
        {
            IsFlipHorizontal = isFlipHorizontal;
            IsFlipVertical = isFlipVertical;
            Region = region;
            XUnit = xUnit;
            YUnit = yUnit;
        }

        public bool IsFlipHorizontal { get; }

        public bool IsFlipVertical { get; }

        public AlsarenRect Region { get; }

        public FISAlsarenUnit XUnit { get; }

        public FISAlsarenUnit YUnit { get; }

        internal static void Write(BinaryWriter writer, AlsarenLogicalCoordinate coordinate)
        {
            writer.Write(coordinate.IsFlipHorizontal);
            writer.Write(coordinate.IsFlipVertical);
            VidLayout.WriteItem(writer, coordinate.Region, AlsarenRect.Write);
            writer.Write((int)coordinate.XUnit);
            writer.Write((int)coordinate.YUnit);
        }

        internal static AlsarenLogicalCoordinate Read(BinaryReader reader)
        {
            return new AlsarenLogicalCoordinate(reader.ReadBoolean(), reader.ReadBoolean(), VidLayout.ReadItem(reader, AlsarenRect.Read), (FISAlsarenUnit)reader.ReadInt32(), (FISAlsarenUnit)reader.ReadInt32());
        }
    }

    /// <summary>
    /// Kinds of physical coordinates.
    /// </summary>
    public enum PhysicalCoordinateType
    {
        None,
        Normal,
        ConvexTissue,
        LinearTissue,
        ConvexTVTissue,
        LinearTVTissue,
        Doppler,
        MotionModeTissue,
        MAM,
        PWV
    }

    /// <summary>
    /// How a region's pixels map to physical values; the subclasses hold the values of each kind.
    /// </summary>
    public abstract class AlsarenPhysicalCoordinate
    {
        public abstract PhysicalCoordinateType Type { get; }

        /// <summary>
        /// The values in the order of the subclass's constructor.
        /// </summary>
        internal abstract double[] Values { get; }

        internal static void Write(BinaryWriter writer, AlsarenPhysicalCoordinate coordinate)
        {
            writer.Write((int)coordinate.Type);
            var values = coordinate.Values;
            writer.Write(values.Length);
            foreach (var value in values)
            {
                writer.Write(value);
            }
        }

        internal static AlsarenPhysicalCoordinate Read(BinaryReader reader)
        {
            var type = (PhysicalCoordinateType)reader.ReadInt32();
            var v = new double[reader.ReadInt32()];
            for (var i = 0; i < v.Length; i++)
            {
                v[i] = reader.ReadDouble();
            }
            switch (type)
            {
                case PhysicalCoordinateType.ConvexTissue:
                    return new AlsarenConvexTissuePhysicalCoordinate(v[0], v[1], v[2], v[3], v[4]);
                case PhysicalCoordinateType.LinearTissue:
                    return new AlsarenLinearTissuePhysicalCoordinate(v[0], v[1], v[2], v[3], v[4]);
                case PhysicalCoordinateType.ConvexTVTissue:
                    return new AlsarenConvexTVTissuePhysicalCoordinate(v[0], v[1], v[2], v[3], v[4], v[5], v[6]);
                case PhysicalCoordinateType.LinearTVTissue:
                    return new AlsarenLinearTVTissuePhysicalCoordinate(v[0], v[1], v[2], v[3], v[4]);
                case PhysicalCoordinateType.Doppler:
                    return new AlsarenDopplerPhysicalCoordinate(v[0], v[1], v[2], v[3]);
                case PhysicalCoordinateType.MotionModeTissue:
                    return new AlsarenTissueTimeMotionPhysicalCoordinate(v[0], v[1], v[2], v[3], v[4]);
                case PhysicalCoordinateType.MAM:
                    return new AlsarenMAMPhysicalCoordinate(v[0], v[1], v[2], v[3], v[4]);
                case PhysicalCoordinateType.PWV:
                    return new AlsarenPWVPhysicalCoordinate(v[0], v[1], v[2], v[3], v[4]);
                default:
                    throw new InvalidDataException($"Unknown physical coordinate type {type}.");
            }
        }
    }

    /// <summary>
    /// The values shared by the tissue physical coordinates.
    /// </summary>
    public abstract class AlsarenTissuePhysicalCoordinate : AlsarenPhysicalCoordinate
    {
        protected AlsarenTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition)
        {
            DepthEnd = depthEnd;
            DepthStart = depthStart;
            Width = width;
            BeamPosition = beamPosition;
        }

        public double DepthEnd { get; }

        public double DepthStart { get; }

        public double Width { get; }

        public double BeamPosition { get; }
    }

    public class AlsarenConvexTissuePhysicalCoordinate : AlsarenTissuePhysicalCoordinate
    {
        public AlsarenConvexTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition, double zeroRadius)
            : base(depthEnd, depthStart, width, beamPosition)
        {
            ZeroRadius = zeroRadius;
        }

        public double ZeroRadius { get; }

        public override PhysicalCoordinateType Type => PhysicalCoordinateType.ConvexTissue;

        internal override double[] Values => new[] { DepthEnd, DepthStart, Width, BeamPosition, ZeroRadius };
    }

    public class AlsarenLinearTissuePhysicalCoordinate : AlsarenTissuePhysicalCoordinate
    {
        public AlsarenLinearTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition, double steer)
            : base(depthEnd, depthStart, width, beamPosition)
        {
            Steer = steer;
        }

        public double Steer { get; }

        public override PhysicalCoordinateType Type => PhysicalCoordinateType.LinearTissue;

        internal override double[] Values => new[] { DepthEnd, DepthStart, Width, BeamPosition, Steer };
    }

    public class AlsarenConvexTVTissuePhysicalCoordinate : AlsarenTissuePhysicalCoordinate
    {
        public AlsarenConvexTVTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition, double zeroRadius, double originalZeroRadius, double originalRocx)
            : base(depthEnd, depthStart, width, beamPosition)
        {
            ZeroRadius = zeroRadius;
            OriginalZeroRadius = originalZeroRadius;
            OriginalRocx = originalRocx;
        }

        public double ZeroRadius { get; }

        public double OriginalZeroRadius { get; }

        public double OriginalRocx { get; }

        public override PhysicalCoordinateType Type => PhysicalCoordinateType.ConvexTVTissue;

        internal override double[] Values => new[] { DepthEnd, DepthStart, Width, BeamPosition, ZeroRadius, OriginalZeroRadius, OriginalRocx };
    }

    public class AlsarenLinearTVTissuePhysicalCoordinate : AlsarenTissuePhysicalCoordinate
    {
        public AlsarenLinearTVTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition, double zeroRadius)
            : base(depthEnd, depthStart, width, beamPosition)
        {
            ZeroRadius = zeroRadius;
        }

        public double ZeroRadius { get; }

        public override PhysicalCoordinateType Type => PhysicalCoordinateType.LinearTVTissue;

        internal override double[] Values => new[] { DepthEnd, DepthStart, Width, BeamPosition, ZeroRadius };
    }

    /// <summary>
    /// The values shared by the sweeping (Doppler and time-motion) physical coordinates.
    /// </summary>
    public abstract class AlsarenSweepPhysicalCoordinate : AlsarenPhysicalCoordinate
    {
        protected AlsarenSweepPhysicalCoordinate(double sweepSpeed, double max, double min)
        {
            SweepSpeed = sweepSpeed;
            Max = max;
            Min = min;
        }

        public double SweepSpeed { get; }

        public double Max { get; }

        public double Min { get; }
    }

    public class AlsarenDopplerPhysicalCoordinate : AlsarenSweepPhysicalCoordinate
    {
        public AlsarenDopplerPhysicalCoordinate(double sweepSpeed, double max, double min, double baseLine)
            : base(sweepSpeed, max, min)
        {
            BaseLine = baseLine;
        }

        public double BaseLine { get; }

        public override PhysicalCoordinateType Type => PhysicalCoordinateType.Doppler;

        internal override double[] Values => new[] { SweepSpeed, Max, Min, BaseLine };
    }

    /// <summary>
    /// The time-motion physical coordinates: sweep values and a depth range; the subclasses name the kind.
    /// </summary>
    public abstract class AlsarenTimeMotionPhysicalCoordinate : AlsarenSweepPhysicalCoordinate
    {
        protected AlsarenTimeMotionPhysicalCoordinate(double sweepSpeed, double max, double min, double depthStart, double depthEnd)
            : base(sweepSpeed, max, min)
        {
            DepthStart = depthStart;
            DepthEnd = depthEnd;
        }

        public double DepthStart { get; }

        public double DepthEnd { get; }

        internal override double[] Values => new[] { SweepSpeed, Max, Min, DepthStart, DepthEnd };
    }

    public class AlsarenTissueTimeMotionPhysicalCoordinate : AlsarenTimeMotionPhysicalCoordinate
    {
        public AlsarenTissueTimeMotionPhysicalCoordinate(double sweepSpeed, double max, double min, double depthStart, double depthEnd)
            : base(sweepSpeed, max, min, depthStart, depthEnd)
        {
        }

        public override PhysicalCoordinateType Type => PhysicalCoordinateType.MotionModeTissue;
    }

    public class AlsarenMAMPhysicalCoordinate : AlsarenTimeMotionPhysicalCoordinate
    {
        public AlsarenMAMPhysicalCoordinate(double sweepSpeed, double max, double min, double depthStart, double depthEnd)
            : base(sweepSpeed, max, min, depthStart, depthEnd)
        {
        }

        public override PhysicalCoordinateType Type => PhysicalCoordinateType.MAM;
    }

    public class AlsarenPWVPhysicalCoordinate : AlsarenTimeMotionPhysicalCoordinate
    {
        public AlsarenPWVPhysicalCoordinate(double sweepSpeed, double max, double min, double depthStart, double depthEnd)
            : base(sweepSpeed, max, min, depthStart, depthEnd)
        {
        }

        public override PhysicalCoordinateType Type => PhysicalCoordinateType.PWV;
    }

    /// <summary>
    /// A 3D tissue area of a 3D visual.
    /// </summary>
    public class AlsarenTissue3DArea
    {
        public AlsarenTissue3DArea(AlsarenRect bounds, double cmPerPixel, AlsarenPoint globalOffset, FISAlsaren3DAreaIndicator indicator)
        {
            Bounds = bounds;
            CmPerPixel = cmPerPixel;
            GlobalOffset = globalOffset;
            Indicator = indicator;
        }

        public AlsarenRect Bounds { get; }

        public double CmPerPixel { get; }

        public AlsarenPoint GlobalOffset { get; }

        public FISAlsaren3DAreaIndicator Indicator { get; }

        internal static void Write(BinaryWriter writer, AlsarenTissue3DArea area)
        {
            VidLayout.WriteItem(writer, area.Bounds, AlsarenRect.Write);
            writer.Write(area.CmPerPixel);
            VidLayout.WriteItem(writer, area.GlobalOffset, AlsarenPoint.Write);
            writer.Write((int)area.Indicator);
        }

        internal static AlsarenTissue3DArea Read(BinaryReader reader)
        {
            return new AlsarenTissue3DArea(VidLayout.ReadItem(reader, AlsarenRect.Read), reader.ReadDouble(), VidLayout.ReadItem(reader, AlsarenPoint.Read), (FISAlsaren3DAreaIndicator)reader.ReadInt32());
        }
    }

    /// <summary>
    /// What is shown of an image: display mode, indicator and the imaging modes.
    /// </summary>
    public class AlsarenVisual
    {
        private const byte PlainKind = 0;
        private const byte Kind2D = 1;
        private const byte Kind3D = 2;

        public FISAlsarenDisplayMode DisplayMode { get; set; }

        public FISAlsarenVisualIndicator Indicator { get; set; }

        public FISAlsarenModeType ActiveModeType { get; set; }

        public List<AlsarenMode> Modes { get; } = new List<AlsarenMode>();

        internal static void Write(BinaryWriter writer, AlsarenVisual visual)
        {
            var v2D = visual as Alsaren2DVisual;
            var v3D = visual as Alsaren3DVisual;
            writer.Write(v2D != null ? Kind2D : v3D != null ? Kind3D : PlainKind);
            writer.Write((int)visual.DisplayMode);
            writer.Write((int)visual.Indicator);
            writer.Write((int)visual.ActiveModeType);
            VidLayout.WriteList(writer, visual.Modes, AlsarenMode.Write);
            if (v2D != null)
            {
                VidLayout.WriteMap(writer, v2D.LogicalCoordinates, (w, key) => w.Write((int)key), AlsarenLogicalCoordinate.Write);
                VidLayout.WriteMap(writer, v2D.PhysicalCoordinates, (w, key) => w.Write((int)key), AlsarenPhysicalCoordinate.Write);
            }
            else if (v3D != null)
            {
                VidLayout.WriteList(writer, v3D.Tissue3DAreas, AlsarenTissue3DArea.Write);
            }
        }

        internal static AlsarenVisual Read(BinaryReader reader)
        {
            var kind = reader.ReadByte();
            var visual = kind == Kind2D ? new Alsaren2DVisual() : kind == Kind3D ? new Alsaren3DVisual() : new AlsarenVisual();
            visual.DisplayMode = (FISAlsarenDisplayMode)reader.ReadInt32();
            visual.Indicator = (FISAlsarenVisualIndicator)reader.ReadInt32();
            visual.ActiveModeType = (FISAlsarenModeType)reader.ReadInt32();
            visual.Modes.AddRange(VidLayout.ReadList(reader, AlsarenMode.Read));
            if (visual is Alsaren2DVisual v2D)
            {
                VidLayout.ReadMap(reader, v2D.LogicalCoordinates, r => (FISAlsarenVisualAreaType)r.ReadInt32(), AlsarenLogicalCoordinate.Read);
                VidLayout.ReadMap(reader, v2D.PhysicalCoordinates, r => (FISAlsarenVisualAreaType)r.ReadInt32(), AlsarenPhysicalCoordinate.Read);
            }
            else if (visual is Alsaren3DVisual v3D)
            {
                v3D.Tissue3DAreas.AddRange(VidLayout.ReadList(reader, AlsarenTissue3DArea.Read));
            }
            return visual;
        }
    }

    /// <summary>
    /// A 2D visual: logical and physical coordinates of its regions.
    /// </summary>
    public class Alsaren2DVisual : AlsarenVisual
    {
        public Dictionary<FISAlsarenVisualAreaType, AlsarenLogicalCoordinate> LogicalCoordinates { get; } = new Dictionary<FISAlsarenVisualAreaType, AlsarenLogicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, AlsarenPhysicalCoordinate> PhysicalCoordinates { get; } = new Dictionary<FISAlsarenVisualAreaType, AlsarenPhysicalCoordinate>();
    }

    /// <summary>
    /// A 3D visual: its tissue areas.
    /// </summary>
    public class Alsaren3DVisual : AlsarenVisual
    {
        public List<AlsarenTissue3DArea> Tissue3DAreas { get; } = new List<AlsarenTissue3DArea>();
    }
}
