// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Line, Ray3d and Polyline: every member is plain, working math.
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; }
        public Point3d To { get; }

        // t = 0 at From, 1 at To; other values extend the line.
        public Point3d PointAt(double t) => From + (To - From) * t;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", From, To);
    }

    public struct Ray3d
    {
        public Ray3d(Point3d position, Vector3d direction)
        {
            Position = position;
            Direction = direction;
        }

        internal Point3d Position { get; }
        internal Vector3d Direction { get; }

        public Point3d PointAt(double t) => Position + Direction * t;
    }

    // An ordered list of vertices joined by straight segments.
    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> collection) : base(collection)
        {
        }
    }
}
