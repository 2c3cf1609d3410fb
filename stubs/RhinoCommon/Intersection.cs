// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The Intersection methods throw NotImplementedException for now; the class is
// partial so its curve and mesh parts can move to files of their own. IntersectionEvent and
// CurveIntersections are plain data.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        public static CurveIntersections CurveSelf(Curve curve, double tolerance) => throw new NotImplementedException();

        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance) => throw new NotImplementedException();
    }

    public static partial class Intersection
    {
        // The section polylines where the plane cuts the mesh; null when it misses.
        public static Polyline[] MeshPlane(Mesh mesh, Plane plane) => throw new NotImplementedException();

        // The ray parameter of the first hit, or a negative number when the ray misses.
        public static double MeshRay(Mesh mesh, Ray3d ray) => throw new NotImplementedException();
    }

    // One curve intersection: a point (PointA/ParameterA on curve A, PointB/ParameterB on curve B)
    // or an overlap (OverlapA on curve A, OverlapB on curve B).
    public class IntersectionEvent
    {
        internal IntersectionEvent()
        {
        }

        public bool IsPoint { get; internal set; }
        public bool IsOverlap => !IsPoint;
        public Point3d PointA { get; internal set; }
        public Point3d PointB { get; internal set; }
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Interval OverlapA { get; internal set; }
        public Interval OverlapB { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(IEnumerable<IntersectionEvent> events)
        {
            this.events = new List<IntersectionEvent>(events);
        }

        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
