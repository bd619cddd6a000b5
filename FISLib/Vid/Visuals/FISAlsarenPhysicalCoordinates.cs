/*
 * Data classes that hold per-area coordinate values for an image and are stored as JSON through
 * System.Text.Json polymorphism. The abstract root registers one discriminator per concrete class,
 * and each discriminator string is the name of the FISPhysicalCoordinateType member that the same
 * class returns from Type. Two abstract branches sit under the root. The tissue branch carries a
 * depth range, width and beam position. The sweep branch carries speed, max and min, and a
 * time-motion layer below it adds its own depth range. Every concrete class has a public
 * parameterless constructor as well as a positional one.
 */
using System.Text.Json.Serialization;

namespace FISLib.Vid.Visuals
{
    /// <summary>
    /// 区域像素与物理量的对应关系，子类保存各类型的值（JSON中以$type区分子类）
    /// </summary>
    [JsonDerivedType(typeof(FISAlsarenConvexTissuePhysicalCoordinate), nameof(FISPhysicalCoordinateType.ConvexTissue))]
    [JsonDerivedType(typeof(FISAlsarenLinearTissuePhysicalCoordinate), nameof(FISPhysicalCoordinateType.LinearTissue))]
    [JsonDerivedType(typeof(FISAlsarenConvexTVTissuePhysicalCoordinate), nameof(FISPhysicalCoordinateType.ConvexTVTissue))]
    [JsonDerivedType(typeof(FISAlsarenLinearTVTissuePhysicalCoordinate), nameof(FISPhysicalCoordinateType.LinearTVTissue))]
    [JsonDerivedType(typeof(FISAlsarenDopplerPhysicalCoordinate), nameof(FISPhysicalCoordinateType.Doppler))]
    [JsonDerivedType(typeof(FISAlsarenTissueTimeMotionPhysicalCoordinate), nameof(FISPhysicalCoordinateType.MotionModeTissue))]
    [JsonDerivedType(typeof(FISAlsarenMAMPhysicalCoordinate), nameof(FISPhysicalCoordinateType.MAM))]
    [JsonDerivedType(typeof(FISAlsarenPWVPhysicalCoordinate), nameof(FISPhysicalCoordinateType.PWV))]
    public abstract class FISAlsarenPhysicalCoordinate
    {
        /// <summary>
        /// Get-only and fixed by each concrete class, so System.Text.Json writes it out but does
        /// not read it back; the class is chosen from the $type discriminator, and Type follows
        /// from that class.
        /// </summary>
        public abstract FISPhysicalCoordinateType Type { get; }
    }

    /// <summary>
    /// 组织物理坐标的公共值
    /// </summary>
    public abstract class FISAlsarenTissuePhysicalCoordinate : FISAlsarenPhysicalCoordinate
    {
        /// <summary>
        /// Reached through the public parameterless constructors of the concrete classes, which
        /// leave every value at 0 until the settable properties are assigned.
        /// </summary>
        protected FISAlsarenTissuePhysicalCoordinate()
        {
        }

        /// <summary>
        /// Depth end comes before depth start here, the reverse of the time-motion constructors
        /// below. Both are doubles, so swapped arguments still compile and are stored as given, and
        /// no check keeps DepthStart at or below DepthEnd.
        /// </summary>
        protected FISAlsarenTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition)
        {
            DepthEnd = depthEnd;
            DepthStart = depthStart;
            Width = width;
            BeamPosition = beamPosition;
        }

        public double DepthEnd { get; set; }

        public double DepthStart { get; set; }

        public double Width { get; set; }

        public double BeamPosition { get; set; }
    }

    public class FISAlsarenConvexTissuePhysicalCoordinate : FISAlsarenTissuePhysicalCoordinate
    {
        public FISAlsarenConvexTissuePhysicalCoordinate()
        {
        }

        public FISAlsarenConvexTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition, double zeroRadius)
            : base(depthEnd, depthStart, width, beamPosition)
        {
            ZeroRadius = zeroRadius;
        }

        /// <summary>
        /// ZeroRadius is declared separately in the convex, convex TV and linear TV classes rather
        /// than on the shared base, so code holding a FISAlsarenTissuePhysicalCoordinate must cast
        /// to the concrete type to read it.
        /// </summary>
        public double ZeroRadius { get; set; }

        public override FISPhysicalCoordinateType Type => FISPhysicalCoordinateType.ConvexTissue;
    }

    public class FISAlsarenLinearTissuePhysicalCoordinate : FISAlsarenTissuePhysicalCoordinate
    {
        public FISAlsarenLinearTissuePhysicalCoordinate()
        {
        }

        public FISAlsarenLinearTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition, double steer)
            : base(depthEnd, depthStart, width, beamPosition)
        {
            Steer = steer;
        }

        /// <summary>
        /// Steer exists only on this class; the linear TV variant carries ZeroRadius instead.
        /// </summary>
        public double Steer { get; set; }

        public override FISPhysicalCoordinateType Type => FISPhysicalCoordinateType.LinearTissue;
    }

    public class FISAlsarenConvexTVTissuePhysicalCoordinate : FISAlsarenTissuePhysicalCoordinate
    {
        public FISAlsarenConvexTVTissuePhysicalCoordinate()
        {
        }

        /// <summary>
        /// ZeroRadius, OriginalZeroRadius and OriginalRocx are stored as three independent values.
        /// Nothing here derives one from another, so a caller must supply all three.
        /// </summary>
        public FISAlsarenConvexTVTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition, double zeroRadius, double originalZeroRadius, double originalRocx)
            : base(depthEnd, depthStart, width, beamPosition)
        {
            ZeroRadius = zeroRadius;
            OriginalZeroRadius = originalZeroRadius;
            OriginalRocx = originalRocx;
        }

        public double ZeroRadius { get; set; }

        public double OriginalZeroRadius { get; set; }

        public double OriginalRocx { get; set; }

        public override FISPhysicalCoordinateType Type => FISPhysicalCoordinateType.ConvexTVTissue;
    }

    public class FISAlsarenLinearTVTissuePhysicalCoordinate : FISAlsarenTissuePhysicalCoordinate
    {
        public FISAlsarenLinearTVTissuePhysicalCoordinate()
        {
        }

        public FISAlsarenLinearTVTissuePhysicalCoordinate(double depthEnd, double depthStart, double width, double beamPosition, double zeroRadius)
            : base(depthEnd, depthStart, width, beamPosition)
        {
            ZeroRadius = zeroRadius;
        }

        public double ZeroRadius { get; set; }

        public override FISPhysicalCoordinateType Type => FISPhysicalCoordinateType.LinearTVTissue;
    }

    /// <summary>
    /// 扫描类（多普勒、时间运动）物理坐标的公共值
    /// </summary>
    public abstract class FISAlsarenSweepPhysicalCoordinate : FISAlsarenPhysicalCoordinate
    {
        protected FISAlsarenSweepPhysicalCoordinate()
        {
        }

        /// <summary>
        /// Max and Min are stored unchecked, so a Max below Min is kept exactly as given.
        /// </summary>
        protected FISAlsarenSweepPhysicalCoordinate(double sweepSpeed, double max, double min)
        {
            SweepSpeed = sweepSpeed;
            Max = max;
            Min = min;
        }

        public double SweepSpeed { get; set; }

        public double Max { get; set; }

        public double Min { get; set; }
    }

    public class FISAlsarenDopplerPhysicalCoordinate : FISAlsarenSweepPhysicalCoordinate
    {
        public FISAlsarenDopplerPhysicalCoordinate()
        {
        }

        /// <summary>
        /// BaseLine is stored on its own, and nothing clamps it into the Min to Max range.
        /// </summary>
        public FISAlsarenDopplerPhysicalCoordinate(double sweepSpeed, double max, double min, double baseLine)
            : base(sweepSpeed, max, min)
        {
            BaseLine = baseLine;
        }

        public double BaseLine { get; set; }

        public override FISPhysicalCoordinateType Type => FISPhysicalCoordinateType.Doppler;
    }

    /// <summary>
    /// 时间运动类物理坐标：扫描值与深度范围
    /// </summary>
    public abstract class FISAlsarenTimeMotionPhysicalCoordinate : FISAlsarenSweepPhysicalCoordinate
    {
        protected FISAlsarenTimeMotionPhysicalCoordinate()
        {
        }

        /// <summary>
        /// Unlike the tissue constructors, depth start comes before depth end here.
        /// </summary>
        protected FISAlsarenTimeMotionPhysicalCoordinate(double sweepSpeed, double max, double min, double depthStart, double depthEnd)
            : base(sweepSpeed, max, min)
        {
            DepthStart = depthStart;
            DepthEnd = depthEnd;
        }

        /// <summary>
        /// These depth properties are declared apart from the tissue branch's properties of the
        /// same names, so no shared base type exposes a depth range for both families.
        /// </summary>
        public double DepthStart { get; set; }

        public double DepthEnd { get; set; }
    }

    /// <summary>
    /// This class, MAM and PWV have identical members and differ only in Type, so the JSON
    /// discriminator is the only thing that tells their stored data apart.
    /// </summary>
    public class FISAlsarenTissueTimeMotionPhysicalCoordinate : FISAlsarenTimeMotionPhysicalCoordinate
    {
        public FISAlsarenTissueTimeMotionPhysicalCoordinate()
        {
        }

        public FISAlsarenTissueTimeMotionPhysicalCoordinate(double sweepSpeed, double max, double min, double depthStart, double depthEnd)
            : base(sweepSpeed, max, min, depthStart, depthEnd)
        {
        }

        public override FISPhysicalCoordinateType Type => FISPhysicalCoordinateType.MotionModeTissue;
    }

    public class FISAlsarenMAMPhysicalCoordinate : FISAlsarenTimeMotionPhysicalCoordinate
    {
        public FISAlsarenMAMPhysicalCoordinate()
        {
        }

        public FISAlsarenMAMPhysicalCoordinate(double sweepSpeed, double max, double min, double depthStart, double depthEnd)
            : base(sweepSpeed, max, min, depthStart, depthEnd)
        {
        }

        public override FISPhysicalCoordinateType Type => FISPhysicalCoordinateType.MAM;
    }

    public class FISAlsarenPWVPhysicalCoordinate : FISAlsarenTimeMotionPhysicalCoordinate
    {
        public FISAlsarenPWVPhysicalCoordinate()
        {
        }

        public FISAlsarenPWVPhysicalCoordinate(double sweepSpeed, double max, double min, double depthStart, double depthEnd)
            : base(sweepSpeed, max, min, depthStart, depthEnd)
        {
        }

        /// <summary>
        /// Renaming the PWV enum member changes both this value and the discriminator produced by
        /// nameof on the root, so previously stored JSON would no longer resolve to this class.
        /// </summary>
        public override FISPhysicalCoordinateType Type => FISPhysicalCoordinateType.PWV;
    }
}
