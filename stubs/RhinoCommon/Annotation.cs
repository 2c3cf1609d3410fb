// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. TextEntity and DimensionStyle are plain data holders (TextEntity's inherited
// GeometryBase members throw NotImplementedException for now).
using System;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    public class TextEntity : GeometryBase
    {
        public TextEntity()
        {
        }

        public string PlainText { get; set; } = string.Empty;
        public Plane Plane { get; set; } = Plane.WorldXY;
        public double TextHeight { get; set; } = 1.0;
        public Guid DimensionStyleId { get; set; }
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; } = TextHorizontalAlignment.Left;
        public TextVerticalAlignment TextVerticalAlignment { get; set; } = TextVerticalAlignment.Top;
    }
}

namespace Rhino.DocObjects
{
    public enum TextHorizontalAlignment
    {
        Left = 0,
        Center = 1,
    }

    public enum TextVerticalAlignment
    {
        Top = 0,
    }

    // Id and Index are set when the style is added to a document's DimStyles table; a style not in
    // a table has the empty Id and Index -1.
    public class DimensionStyle
    {
        public DimensionStyle()
        {
        }

        public Guid Id { get; internal set; }
        public int Index { get; internal set; } = -1;
        public string Name { get; set; } = string.Empty;
        public double DimensionScale { get; set; } = 1.0;
        public double TextHeight { get; set; } = 1.0;
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; } = TextHorizontalAlignment.Left;
        public TextVerticalAlignment TextVerticalAlignment { get; set; } = TextVerticalAlignment.Top;

        // A copy with the same settings, Id and Index.
        public DimensionStyle Duplicate() => (DimensionStyle)MemberwiseClone();
    }
}
