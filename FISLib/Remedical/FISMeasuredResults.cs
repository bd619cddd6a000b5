/*
 * Holds measurement results as a tree: a version string, one node per fetus or examined subject
 * told apart by FetusIndex, and child nodes naming folder, mode and application. Below those child
 * nodes the structure is no longer typed: deeper items stay a JSON string for the reader to parse.
 */
using System.Collections.Generic;

namespace FISLib.Remedical
{
    /// <summary>
    /// 测量结果
    /// </summary>
    public class FISMeasuredResults
    {
        public string Version { get; set; }

        public List<FISFetusNode> FetusNodes { get; set; }
    }

    /// <summary>
    /// 胎儿(或单个检查对象)的测量节点
    /// </summary>
    public class FISFetusNode
    {
        public string TypeName { get; set; }

        public int FetusIndex { get; set; }

        public List<FISChildrenFetusNode> Children { get; set; }
    }

    /// <summary>
    /// 测量子节点
    /// </summary>
    public class FISChildrenFetusNode
    {
        public string TypeName { get; set; }

        public string FolderName { get; set; }

        public string FolderDescription { get; set; }

        public string ModeName { get; set; }

        public string ApplicationId { get; set; }

        public string Application { get; set; }

        /// <summary>
        /// 下级测量项(JSON)
        /// </summary>
        public string Children { get; set; }
    }
}
