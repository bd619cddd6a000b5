// Stand-in for the Wing interface library (WingInterfaceLibrary.DTO.*, WingInterfaceLibrary.Enum): the measurement/comment DTOs and
// patient enums the new vCloud server takes with uploaded scan data.
using System.Collections.Generic;

namespace WingInterfaceLibrary.Enum
{
    public enum AgeUnitsEnum
    {
        Year,
        Month,
        Week,
        Day
    }

    public enum GestationalAgeOriginEnum
    {
        Onset,
        VascularWarning,
        SuctionEmbryo,
        IVF,
        SelfDefinition
    }

    public enum AnimalSpeciesEnum
    {
        Canine,
        Feline,
        Equine,
        Bovine,
        Other
    }
}

namespace WingInterfaceLibrary.DTO.Measure
{
    public class MeasuredResultsDTO
    {
        public string Version { get; set; }

        public List<FetusNodeDTO> FetusNodes { get; set; }
    }

    public class FetusNodeDTO
    {
        public string TypeName { get; set; }

        public int FetusIndex { get; set; }

        public List<ChildrenFetusNodeDTO> Children { get; set; }
    }

    public class ChildrenFetusNodeDTO
    {
        public string TypeName { get; set; }

        public string FolderName { get; set; }

        public string FolderDescription { get; set; }

        public string ModeName { get; set; }

        public string ApplicationId { get; set; }

        public string Application { get; set; }

        public string Children { get; set; }
    }

    public class PointDTO
    {
        public double x { get; set; }

        public double y { get; set; }
    }
}

namespace WingInterfaceLibrary.DTO.Comment
{
    using WingInterfaceLibrary.DTO.Measure;

    public class ScanImageDTO
    {
        public VisualDTO Visual { get; set; }
    }

    public class VisualDTO
    {
        public List<VisualKeyDTO> Children { get; set; }
    }

    public class VisualKeyDTO
    {
        public string VisualKeyTypeName { get; set; }

        public VisualAreaDTO VisualArea { get; set; }
    }

    public class VisualAreaDTO
    {
        public List<BaseAreaDTO> Children { get; set; }
    }

    public class BaseAreaDTO
    {
        public string VisualAreaTypeName { get; set; }

        public List<AdornerDTO> Adorner { get; set; }
    }

    public class AdornerDTO
    {
        public string AdornerTypeName { get; set; }

        public PointDTO TopLeft { get; set; }

        public string Content { get; set; }
    }
}
