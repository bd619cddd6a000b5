/*
 * Models annotations as a tree: a FISVisual holds visual keys, each key one visual area, each area
 * a list of base areas, and each base area a list of adorners placing text content at a top-left
 * point. Type names are plain strings, not checked against a fixed set.
 */
using System.Collections.Generic;

namespace FISLib.Remedical
{
    /// <summary>
    /// 注释结果
    /// </summary>
    public class FISCommentResults
    {
        public FISVisual Visual { get; set; }
    }

    public class FISVisual
    {
        public List<FISVisualKey> Children { get; set; }
    }

    public class FISVisualKey
    {
        public string VisualKeyTypeName { get; set; }

        public FISVisualArea VisualArea { get; set; }
    }

    public class FISVisualArea
    {
        public List<FISBaseArea> Children { get; set; }
    }

    public class FISBaseArea
    {
        public string VisualAreaTypeName { get; set; }

        public List<FISAdorner> Adorner { get; set; }
    }

    /// <summary>
    /// 注释（文字等）
    /// </summary>
    public class FISAdorner
    {
        public string AdornerTypeName { get; set; }

        public FISPoint TopLeft { get; set; }

        public string Content { get; set; }
    }

    public class FISPoint
    {
        public double x { get; set; }

        public double y { get; set; }
    }
}
