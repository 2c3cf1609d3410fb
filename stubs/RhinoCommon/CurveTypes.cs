// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The curve types of the plain curve model (see Curve.cs). All members here work,
// except PolyCurve.SegmentCount, which throws NotImplementedException for now.
using System;
using System.Collections;
using System.Collections.Generic;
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

    public class PolyCurve : Curve
    {
        internal PolyCurve(IEnumerable<Point3d> vertices) : base(vertices)
        {
        }

        public int SegmentCount => throw new NotImplementedException();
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
