// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The curve Intersection methods work on the curves' polylines (see Curve.cs);
// the class is partial: its mesh part is in MeshIntersection.cs. IntersectionEvent and
// CurveIntersections are plain data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        public static CurveIntersections CurveSelf(Curve curve, double tolerance) => Intersect(curve, curve, tolerance, tolerance, true);

        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance) => Intersect(curveA, curveB, tolerance, overlapTolerance, false);

        // Every pair of segments is tested. A parallel pair within overlapTolerance of each other
        // that shares more than tolerance of length is an overlap; any other pair coming within
        // tolerance gives a point at its closest approach, unless an earlier point event lies there
        // (a crossing at a shared vertex is one event) or it lies on an overlap. Against itself, a
        // curve skips the pairs of neighbouring segments.
        private static CurveIntersections Intersect(Curve curveA, Curve curveB, double tolerance, double overlapTolerance, bool self)
        {
            if (curveA == null || curveB == null) return null;
            List<Point3d> a = curveA.Vertices, b = curveB.Vertices;
            var events = new List<IntersectionEvent>();
            for (int i = 0; i + 1 < a.Count; i++)
            {
                for (int j = self ? i + 2 : 0; j + 1 < b.Count; j++)
                {
                    if (self && i == 0 && j == b.Count - 2 && curveA.IsClosed) continue;
                    Point3d p = a[i], q = b[j];
                    Vector3d u = a[i + 1] - p, v = b[j + 1] - q, r = p - q;
                    double uu = u * u, vv = v * v, uv = u * v, ur = u * r, vr = v * r;
                    if (uu == 0 || vv == 0) continue;
                    double denominator = uu * vv - uv * uv;
                    if (denominator <= 1e-12 * uu * vv && (r + u * (-ur / uu)).Length <= overlapTolerance)
                    {
                        // Parallel and close: the stretch of a that b's ends span.
                        double s0 = -ur / uu, s1 = (b[j + 1] - p) * u / uu;
                        double low = Math.Max(0, Math.Min(s0, s1)), high = Math.Min(1, Math.Max(s0, s1));
                        double OnB(double s) => j + (p + u * s - q) * v / vv;
                        if ((high - low) * Math.Sqrt(uu) > tolerance)
                        {
                            events.Add(new IntersectionEvent
                            {
                                OverlapA = new Interval(curveA.ParameterAtIndex(i + low), curveA.ParameterAtIndex(i + high)),
                                OverlapB = new Interval(curveB.ParameterAtIndex(OnB(low)), curveB.ParameterAtIndex(OnB(high))),
                            });
                            continue;
                        }
                    }
                    // The closest points of the two segments, at fractions sa on a and sb on b.
                    double sa = denominator > 0 ? Math.Clamp((uv * vr - ur * vv) / denominator, 0, 1) : 0;
                    double sb = (uv * sa + vr) / vv;
                    if (sb < 0) (sb, sa) = (0, Math.Clamp(-ur / uu, 0, 1));
                    else if (sb > 1) (sb, sa) = (1, Math.Clamp((uv - ur) / uu, 0, 1));
                    Point3d pointA = p + u * sa, pointB = q + v * sb;
                    if (pointA.DistanceTo(pointB) > tolerance) continue;
                    if (events.Any(e => e.IsPoint && e.PointA.DistanceTo(pointA) <= tolerance && e.PointB.DistanceTo(pointB) <= tolerance)) continue;
                    events.Add(new IntersectionEvent
                    {
                        IsPoint = true,
                        PointA = pointA,
                        PointB = pointB,
                        ParameterA = curveA.ParameterAtIndex(i + sa),
                        ParameterB = curveB.ParameterAtIndex(j + sb),
                    });
                }
            }
            events.RemoveAll(e => e.IsPoint && events.Any(o => o.IsOverlap && e.ParameterA >= o.OverlapA.Min - RhinoMath.SqrtEpsilon && e.ParameterA <= o.OverlapA.Max + RhinoMath.SqrtEpsilon));
            return new CurveIntersections(events);
        }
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
