// Reads one item of a definition into the plain value for an input of the given goo type.
using System;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

/// <summary>
/// Turns one item string of a definition into a plain value for the given goo type, such as a
/// double, Interval, Point3d, Curve, Brep or Mesh. It returns the value itself, not a goo, and
/// parse errors from the .NET parsers are allowed to propagate.
/// </summary>
static class Reader
{
    /// <summary>
    /// Tolerance passed to CreatePlanarBreps when a polygon is turned into a planar Brep.
    /// </summary>
    const double Tolerance = 0.001;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Matches the goo type by exact equality, so a goo type not listed here, including a subclass
    /// of a listed one, falls through to the FormatException at the end.
    /// </summary>
    public static object Read(Type goo, string text)
    {
        if (goo == typeof(GH_Number)) return Number(text);
        // NumberStyles.Integer allows only a sign and surrounding white space, so "2.5" or "1e3"
        // throws here.
        if (goo == typeof(GH_Integer)) return int.Parse(text, NumberStyles.Integer, Inv);
        if (goo == typeof(GH_Boolean)) return bool.Parse(text);
        if (goo == typeof(GH_String)) return text;
        // "0,10" gives Interval(0,10); the two ends are not reordered, so "10,0" gives a reversed
        // interval.
        if (goo == typeof(GH_Interval)) { var t = Numbers(text, 2); return new Interval(t[0], t[1]); }
        if (goo == typeof(GH_Point)) return Point(text);
        if (goo == typeof(GH_Vector)) { var v = Numbers(text, 3); return new Vector3d(v[0], v[1], v[2]); }
        // Only the origin is read; the plane's axes are always world X and Y.
        if (goo == typeof(GH_Plane)) return new Plane(Point(text), Vector3d.XAxis, Vector3d.YAxis);
        // Uses the first two points and ignores any more; a single point throws
        // IndexOutOfRangeException.
        if (goo == typeof(GH_Line)) { var p = Points(text); return new Line(p[0], p[1]); }
        if (goo == typeof(GH_Curve)) return Curve(text);
        if (goo == typeof(GH_Brep)) return Brep(text);
        // A surface is the first face of the Brep, so "box:..." yields just one face of the box.
        if (goo == typeof(GH_Surface)) return Brep(text).Faces[0];
        if (goo == typeof(GH_Mesh)) return Mesh(text);
        if (goo == typeof(IGH_GeometricGoo) || goo == typeof(IGH_Goo)) return Any(text);
        throw new FormatException($"no reader for {goo.Name}");
    }

    // A geometry or generic item: text:VALUE@x,y,z, a point, a curve, a number or else text.
    static object Any(string text)
    {
        // LastIndexOf lets the text itself hold '@': "text:a@b@1,2,3" gives PlainText "a@b" placed
        // at 1,2,3 on a plane with normal world Z.
        if (text.StartsWith("text:"))
        {
            int at = text.LastIndexOf('@');
            if (at < 0) throw new FormatException($"'{text}': expected text:VALUE@x,y,z");
            return new TextEntity { PlainText = text.Substring(5, at - 5), Plane = new Plane(Point(text.Substring(at + 1)), Vector3d.ZAxis) };
        }
        // Every ';' part must be three numbers: "1,2,3" is a point and "0,0,0;1,0,0" a polyline.
        // Anything else becomes a double if it parses, so "5" is a double rather than an integer,
        // and otherwise stays as text.
        if (text.Split(';').All(IsXyz)) return text.Contains(';') ? Curve(text) : Point(text);
        return double.TryParse(text, NumberStyles.Float, Inv, out double number) ? number : text;
    }

    // A planar polygon, or box:x,y,z;x,y,z, the box with those two opposite corners.
    static Brep Brep(string text)
    {
        // The two points are corners on world XY; the message covers the case where CreateFromBox
        // returns null.
        if (text.StartsWith("box:"))
            return Rhino.Geometry.Brep.CreateFromBox(new Box(Plane.WorldXY, Points(text.Substring(4))))
                ?? throw new FormatException($"'{text}' is not a box with volume");
        // The polygon is closed first, and only the first of the planar Breps is kept.
        return Rhino.Geometry.Brep.CreatePlanarBreps(new[] { Closed(Points(text)) }, Tolerance)?.FirstOrDefault()
            ?? throw new FormatException($"'{text}' is not a planar polygon");
    }

    static Mesh Mesh(string text)
    {
        // A repeated closing point is dropped so it does not become a duplicate vertex.
        var points = Open(Points(text));
        var mesh = new Mesh();
        foreach (var point in points) mesh.Vertices.Add(point);
        // Four points make one quad. Otherwise faces fan out from vertex 0: five points give the
        // triangles (0,1,2), (0,2,3) and (0,3,4), three give one, and two give none.
        if (points.Length == 4) mesh.Faces.AddFace(0, 1, 2, 3);
        else for (int i = 1; i + 1 < points.Length; i++) mesh.Faces.AddFace(0, i, i + 1);
        return mesh;
    }

    // A polyline through the points, closed when the last point repeats the first.
    static Curve Curve(string text) => new PolylineCurve(Points(text));

    // A polygon's polyline, closed whether or not the last point repeats the first.
    static Curve Closed(Point3d[] points) =>
        new PolylineCurve(points[^1].Equals(points[0]) ? points : points.Append(points[0]).ToArray());

    /// <summary>
    /// Only lists longer than three points are trimmed, so "0,0,0;1,0,0;0,0,0" keeps all three
    /// points.
    /// </summary>
    static Point3d[] Open(Point3d[] points) => points.Length > 3 && points[^1].Equals(points[0]) ? points[..^1] : points;

    static Point3d[] Points(string text) => text.Split(';').Select(Point).ToArray();

    static double Number(string text) => double.Parse(text, NumberStyles.Float, Inv);

    /// <summary>
    /// True only for exactly three comma-separated parts that each parse as a number.
    /// </summary>
    static bool IsXyz(string text) =>
        text.Split(',') is { Length: 3 } parts && parts.All(part => double.TryParse(part, NumberStyles.Float, Inv, out _));

    static Point3d Point(string text) { var p = Numbers(text, 3); return new Point3d(p[0], p[1], p[2]); }

    /// <summary>
    /// Every part is parsed before the count is checked, so "1,x" fails in double.Parse rather than
    /// with the count message.
    /// </summary>
    static double[] Numbers(string text, int count)
    {
        var numbers = text.Split(',').Select(Number).ToArray();
        if (numbers.Length != count) throw new FormatException($"'{text}': expected {count} numbers");
        return numbers;
    }
}
