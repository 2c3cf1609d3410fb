// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The curve types of the plain curve model (see Curve.cs). All members here work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    // A straight segment; like Rhino's, its domain is [0, length].
    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }, new Interval(0, from.DistanceTo(to)))
        {
        }
    }

    // Vertex i at parameter i.
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points)
        {
        }
    }

    // Modelled as degree 1: the control points are the vertices.
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> controlPoints) : base(controlPoints)
        {
        }

        public NurbsCurvePointList Points => new NurbsCurvePointList(this);
    }

    // Segments joined end to start; its vertices are theirs, the shared ends held once.
    public class PolyCurve : Curve
    {
        // Segment k runs from vertex starts[k] to the next segment's start (the last to the end).
        private readonly List<int> starts = new List<int>();
        private readonly List<bool> arcs = new List<bool>();

        internal PolyCurve(IEnumerable<Curve> segments) : base(Enumerable.Empty<Point3d>())
        {
            foreach (var segment in segments)
            {
                starts.Add(Math.Max(0, Vertices.Count - 1));
                arcs.Add(segment is ArcCurve);
                Vertices.AddRange(Vertices.Count == 0 ? segment.Vertices : segment.Vertices.Skip(1));
            }
            Domain = new Interval(0, Math.Max(0, Vertices.Count - 1));
        }

        public int SegmentCount => starts.Count;

        // A copy of segment k: an ArcCurve, or a LineCurve or PolylineCurve.
        internal Curve Segment(int k)
        {
            int end = k + 1 < starts.Count ? starts[k + 1] : Vertices.Count - 1;
            var points = Vertices.GetRange(starts[k], end - starts[k] + 1);
            return arcs[k] ? new ArcCurve(points) : points.Count == 2 ? new LineCurve(points[0], points[1]) : new PolylineCurve(points);
        }
    }

    // An arc held as a polyline, a segment for every 3 degrees of turn (at least two).
    public class ArcCurve : Curve
    {
        // Around the plane's origin, from its X axis turning angle radians towards its Y axis.
        internal ArcCurve(Plane plane, double radius, double angle) : base(ArcPoints(plane, radius, angle))
        {
        }

        internal ArcCurve(IEnumerable<Point3d> vertices) : base(vertices)
        {
        }

        private static IEnumerable<Point3d> ArcPoints(Plane plane, double radius, double angle)
        {
            int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(angle) / (Math.PI / 60)));
            return Enumerable.Range(0, n + 1).Select(i => plane.PointAt(radius * Math.Cos(angle * i / n), radius * Math.Sin(angle * i / n)));
        }
    }

    public struct ControlPoint
    {
        internal ControlPoint(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; }
    }
}

namespace Rhino.Geometry.Collections
{
    // A live view of a NurbsCurve's control points.
    public class NurbsCurvePointList : IEnumerable<ControlPoint>
    {
        private readonly NurbsCurve curve;

        internal NurbsCurvePointList(NurbsCurve curve)
        {
            this.curve = curve;
        }

        public IEnumerator<ControlPoint> GetEnumerator()
        {
            foreach (var vertex in curve.Vertices) yield return new ControlPoint(vertex);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
