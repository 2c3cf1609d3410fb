// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The Intersection methods throw NotImplementedException for now; the class is
// partial: its mesh part is in MeshIntersection.cs. IntersectionEvent and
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
