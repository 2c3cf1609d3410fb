// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The plain curve model: every curve is held as a polyline, a list of vertices,
// and its parameter runs linearly over them (vertex i at T0 + i * (T1 - T0) / (count - 1), so
// [0, count - 1] unless a constructor sets another domain). Every member here works on that
// polyline; the curve members the Brep model serves are in BrepCurve.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum CurveEnd
    {
        None = 0,
        Start = 1,
        End = 2,
        Both = 3,
    }

    public enum CurveOffsetCornerStyle
    {
        Round = 2,
    }

    public enum CurveExtensionStyle
    {
        Smooth = 2,
    }

    public enum CurveKnotStyle
    {
        Uniform = 0,
        Chord = 1,
    }

    public enum CurveOrientation
    {
        Undefined = 0,
        Clockwise = -1,
        CounterClockwise = 1,
    }

    public enum PointContainment
    {
        Unset = 0,
        Inside = 1,
        Outside = 2,
        Coincident = 3,
    }

    public abstract partial class Curve : GeometryBase
    {
        private List<Point3d> vertices;

        // Vertex i sits at parameter i: the domain is [0, count - 1].
        internal Curve(IEnumerable<Point3d> vertices)
        {
            this.vertices = new List<Point3d>(vertices);
            Domain = new Interval(0, Math.Max(0, this.vertices.Count - 1));
        }

        internal Curve(IEnumerable<Point3d> vertices, Interval domain)
        {
            this.vertices = new List<Point3d>(vertices);
            Domain = domain;
        }

        // The polyline holding the curve's shape, for the members of this stand-in to work on.
        internal List<Point3d> Vertices => vertices;

        public Interval Domain { get; internal set; }

        // At least two vertices, all set, no two consecutive ones equal, and an increasing domain.
        public override bool IsValid
        {
            get
            {
                if (vertices.Count < 2 || !(Domain.T0 < Domain.T1)) return false;
                if (!RhinoMath.IsValidDouble(Domain.T0) || !RhinoMath.IsValidDouble(Domain.T1)) return false;
                for (int i = 0; i < vertices.Count; i++)
                {
                    if (!vertices[i].IsValid) return false;
                    if (i > 0 && vertices[i].Equals(vertices[i - 1])) return false;
                }
                return true;
            }
        }

        // Closed when the last vertex is back on the first (within Rhino's zero tolerance) and the
        // polyline has at least three segments, so a segment walked forth and back is not closed.
        public bool IsClosed
        {
            get
            {
                int count = vertices.Count;
                return count >= 4 && vertices[0].DistanceTo(vertices[count - 1]) <= RhinoMath.ZeroTolerance;
            }
        }

        public Point3d PointAtStart => vertices.Count > 0 ? vertices[0] : Point3d.Unset;

        public Point3d PointAtEnd => vertices.Count > 0 ? vertices[vertices.Count - 1] : Point3d.Unset;

        // Linear between the vertices either side of t; beyond the domain the end segments extend.
        public Point3d PointAt(double t)
        {
            int count = vertices.Count;
            if (count == 0) return Point3d.Unset;
            if (count == 1) return vertices[0];
            double s = IndexAt(t);
            int i = SegmentAt(s);
            Point3d a = vertices[i], b = vertices[i + 1];
            return a + (b - a) * (s - i);
        }

        // The unit direction of the segment holding t (at a vertex, the segment after it).
        public Vector3d TangentAt(double t)
        {
            if (vertices.Count < 2) return Vector3d.Zero;
            int i = SegmentAt(IndexAt(t));
            var tangent = vertices[i + 1] - vertices[i];
            tangent.Unitize();
            return tangent;
        }

        public Vector3d TangentAtStart => TangentAt(Domain.T0);

        public double GetLength()
        {
            double length = 0;
            for (int i = 0; i + 1 < vertices.Count; i++) length += vertices[i].DistanceTo(vertices[i + 1]);
            return length;
        }

        public Point3d PointAtNormalizedLength(double length) => PointAt(ParameterAtLength(length * GetLength()));

        // The parameters that cut the curve into segmentCount pieces of equal length; with the ends
        // included, a closed curve's end is left out as it repeats its start.
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            double length = GetLength();
            if (segmentCount < 1 || !(length > 0)) return null;
            int first = includeEnds ? 0 : 1, last = includeEnds && !IsClosed ? segmentCount : segmentCount - 1;
            return Enumerable.Range(first, last - first + 1).Select(k => ParameterAtLength(length * k / segmentCount)).ToArray();
        }

        // The first nearest point over all segments.
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = Domain.T0;
            if (vertices.Count < 2) return vertices.Count == 1;
            double best = double.MaxValue;
            for (int i = 0; i + 1 < vertices.Count; i++)
            {
                Point3d a = vertices[i], b = vertices[i + 1];
                double f = SegmentFraction(testPoint, a, b), distance = testPoint.DistanceToSquared(a + (b - a) * f);
                if (distance < best)
                {
                    best = distance;
                    t = ParameterAtIndex(i + f);
                }
            }
            return true;
        }

        // Only a closed curve has an inside; points within tolerance of it are coincident. Worked in
        // the plane's coordinates by counting crossings of a ray along the plane's X axis.
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Unset;
            var local = InPlane(plane);
            plane.RemapToPlaneSpace(testPoint, out Point3d p);
            p = new Point3d(p.X, p.Y, 0);
            bool inside = false;
            for (int i = 0; i + 1 < local.Count; i++)
            {
                Point3d a = local[i], b = local[i + 1];
                if (p.DistanceTo(a + (b - a) * SegmentFraction(p, a, b)) <= tolerance) return PointContainment.Coincident;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y)) inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        // By the sign of the area the closed curve encloses in the plane's coordinates.
        public CurveOrientation ClosedCurveOrientation(Plane plane)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            var local = InPlane(plane);
            double area = 0;
            for (int i = 0; i + 1 < local.Count; i++) area += local[i].X * local[i + 1].Y - local[i + 1].X * local[i].Y;
            return area > 0 ? CurveOrientation.CounterClockwise : area < 0 ? CurveOrientation.Clockwise : CurveOrientation.Undefined;
        }

        // Degree 1: the control points are the vertices; the domain stays.
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(vertices) { Domain = Domain };

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                var vertex = vertices[i];
                vertex.Transform(xform);
                vertices[i] = vertex;
            }
            return true;
        }

        // Exact for the polyline, so accurate makes no difference.
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(vertices);

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return new BoundingBox(vertices.Select(vertex =>
            {
                vertex.Transform(xform);
                return vertex;
            }));
        }

        public override BoundingBox GetBoundingBox(Plane plane)
        {
            return new BoundingBox(vertices.Select(vertex =>
            {
                plane.RemapToPlaneSpace(vertex, out Point3d local);
                return local;
            }));
        }

        // A copy of the same curve type with its own vertex list.
        public override GeometryBase Duplicate()
        {
            var copy = (Curve)MemberwiseClone();
            copy.vertices = new List<Point3d>(vertices);
            return copy;
        }

        // A curve through the points in order: here the polyline through them (degree and knot
        // style are not modelled), returned as a degree-1 NurbsCurve whose control points are the
        // points, with consecutive repeats dropped. Null for fewer than two distinct points.
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            return CreateInterpolatedCurve(points, degree, CurveKnotStyle.Chord);
        }

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots)
        {
            if (points == null) return null;
            var distinct = WithoutRepeats(points);
            return distinct.Count < 2 ? null : new NurbsCurve(distinct);
        }

        // Chains the curves whose ends meet within joinTolerance, reversing one where needed, into
        // polylines; a chain whose ends meet is closed. Without a tolerance the ends must meet
        // within Rhino's zero tolerance.
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, RhinoMath.ZeroTolerance);

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            if (inputCurves == null) return null;
            bool Near(Point3d a, Point3d b) => a.DistanceTo(b) <= joinTolerance;
            bool Closes(List<Point3d> chain) => chain.Count >= 4 && Near(chain[0], chain[chain.Count - 1]);
            var pieces = inputCurves.Where(curve => curve != null && curve.vertices.Count > 0).Select(curve => new List<Point3d>(curve.vertices)).ToList();
            var joined = new List<Curve>();
            while (pieces.Count > 0)
            {
                var chain = pieces[0];
                pieces.RemoveAt(0);
                while (!Closes(chain))
                {
                    Point3d start = chain[0], end = chain[chain.Count - 1];
                    int k = pieces.FindIndex(piece => new[] { piece[0], piece[piece.Count - 1] }.Any(p => Near(p, start) || Near(p, end)));
                    if (k < 0) break;
                    var next = pieces[k];
                    pieces.RemoveAt(k);
                    bool atEnd = Near(next[0], end) || Near(next[next.Count - 1], end);
                    if (atEnd ? !Near(next[0], end) : !Near(next[next.Count - 1], start)) next.Reverse();
                    if (atEnd) chain.AddRange(next.Skip(1));
                    else chain.InsertRange(0, next.Take(next.Count - 1));
                }
                if (Closes(chain)) chain[chain.Count - 1] = chain[0];
                joined.Add(new PolylineCurve(chain));
            }
            return joined.ToArray();
        }

        // Vertex i of a curve with count vertices sits at index i; an index between two vertices
        // is a point on the segment between them.
        internal double IndexAt(double t) => Domain.Length == 0 ? 0 : (t - Domain.T0) / Domain.Length * (vertices.Count - 1);

        internal double ParameterAtIndex(double index) => Domain.T0 + index * Domain.Length / (vertices.Count - 1);

        // The segment holding the index (at a vertex, the one after it), kept within the polyline.
        private int SegmentAt(double index) => Math.Max(0, Math.Min(vertices.Count - 2, (int)Math.Floor(index)));

        // The parameter at the given length along the curve, clamped to the ends.
        private double ParameterAtLength(double length)
        {
            for (int i = 0; i + 1 < vertices.Count; i++)
            {
                double segment = vertices[i].DistanceTo(vertices[i + 1]);
                if (length <= segment) return ParameterAtIndex(i + (segment > 0 ? Math.Max(0, length) / segment : 0));
                length -= segment;
            }
            return Domain.T1;
        }

        // Where the point projects onto segment ab, from 0 at a to 1 at b.
        internal static double SegmentFraction(Point3d point, Point3d a, Point3d b)
        {
            var d = b - a;
            return d.SquareLength > 0 ? Math.Max(0, Math.Min(1, (point - a) * d / d.SquareLength)) : 0;
        }

        // The vertices in the plane's coordinates, flattened onto it.
        private List<Point3d> InPlane(Plane plane)
        {
            return vertices.Select(vertex =>
            {
                plane.RemapToPlaneSpace(vertex, out Point3d local);
                return new Point3d(local.X, local.Y, 0);
            }).ToList();
        }

        private static List<Point3d> WithoutRepeats(IEnumerable<Point3d> points)
        {
            var distinct = new List<Point3d>();
            foreach (var point in points)
            {
                if (distinct.Count == 0 || !point.Equals(distinct[distinct.Count - 1])) distinct.Add(point);
            }
            return distinct;
        }

        // Within tolerance of the segment between its ends, which must lie farther apart than that.
        public bool IsLinear(double tolerance)
        {
            if (vertices.Count < 2) return false;
            Point3d a = PointAtStart, b = PointAtEnd;
            return a.DistanceTo(b) > tolerance && vertices.All(v => v.DistanceTo(a + (b - a) * SegmentFraction(v, a, b)) <= tolerance);
        }

        // The polyline between t0 and t1, clamped to the domain; null unless t0 < t1.
        public Curve Trim(double t0, double t1)
        {
            t0 = Math.Max(t0, Domain.Min);
            t1 = Math.Min(t1, Domain.Max);
            if (!(t0 < t1)) return null;
            double s1 = IndexAt(t1);
            var points = new List<Point3d> { PointAt(t0) };
            for (int i = (int)Math.Floor(IndexAt(t0)) + 1; i < s1; i++) points.Add(vertices[i]);
            points.Add(PointAt(t1));
            var kept = WithoutRepeats(points);
            return kept.Count < 2 ? null : new PolylineCurve(kept);
        }

        // Straight on: each end vertex moves on along its end segment (every style alike). A
        // closed curve has no ends to extend.
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            if (IsClosed || vertices.Count < 2 || side == CurveEnd.None) return null;
            var copy = (Curve)Duplicate();
            var v = copy.vertices;
            int n = v.Count;
            if (side != CurveEnd.End) v[0] += (v[0] - v[1]) * (length / v[0].DistanceTo(v[1]));
            if (side != CurveEnd.Start) v[n - 1] += (v[n - 1] - v[n - 2]) * (length / v[n - 1].DistanceTo(v[n - 2]));
            return copy;
        }

        public bool SetStartPoint(Point3d point)
        {
            if (vertices.Count == 0) return false;
            vertices[0] = point;
            return true;
        }

        public bool SetEndPoint(Point3d point)
        {
            if (vertices.Count == 0) return false;
            vertices[vertices.Count - 1] = point;
            return true;
        }

        // Moves the end onto the start when they lie within tolerance (any gap when it is not
        // positive).
        public bool MakeClosed(double tolerance)
        {
            if (IsClosed) return true;
            if (vertices.Count < 4 || tolerance > 0 && PointAtStart.DistanceTo(PointAtEnd) > tolerance) return false;
            vertices[vertices.Count - 1] = vertices[0];
            return true;
        }

        // A PolyCurve's segments, an arc whole, and any other curve one line per polyline segment.
        public Curve[] DuplicateSegments()
        {
            if (this is PolyCurve poly) return Enumerable.Range(0, poly.SegmentCount).Select(poly.Segment).ToArray();
            if (this is ArcCurve) return new[] { (Curve)Duplicate() };
            return Enumerable.Range(0, vertices.Count - 1).Select(i => (Curve)new LineCurve(vertices[i], vertices[i + 1])).ToArray();
        }

        // A positive distance goes to the side of tangent x plane normal. Each vertex moves so that
        // both segments at it keep the distance (mitred corners, whatever the corner style); loops
        // the offset may make at inner corners are not trimmed.
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            var v = WithoutRepeats(vertices);
            int n = v.Count;
            if (n < 2) return null;
            bool closed = IsClosed;
            Vector3d Side(int i)
            {
                var side = Vector3d.CrossProduct(v[i + 1] - v[i], plane.ZAxis);
                side.Unitize();
                return side;
            }
            var points = new List<Point3d>();
            for (int i = 0; i < n; i++)
            {
                Vector3d before = i > 0 ? Side(i - 1) : closed ? Side(n - 2) : Side(0);
                Vector3d after = i < n - 1 ? Side(i) : closed ? Side(0) : Side(n - 2);
                double cos = before * after;
                points.Add(v[i] + (cos > -0.999 ? (before + after) * (distance / (1 + cos)) : after * distance));
            }
            return new Curve[] { new PolylineCurve(points) };
        }

        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            if (curve == null) return null;
            var copy = (Curve)curve.Duplicate();
            for (int i = 0; i < copy.vertices.Count; i++) copy.vertices[i] = plane.ClosestPoint(copy.vertices[i]);
            return copy;
        }

        // Each corner turning by more than angleTolerance (radians) is replaced by an arc of the
        // radius tangent to both of its segments, a closed curve's start included. The result is a
        // PolyCurve of LineCurves and ArcCurves; null when the arcs do not fit on the segments.
        public static Curve CreateFilletCornersCurve(Curve curve, double radius, double tolerance, double angleTolerance)
        {
            if (curve == null || !(radius > 0)) return null;
            bool closed = curve.IsClosed;
            var v = WithoutRepeats(curve.vertices);
            if (closed) v.RemoveAt(v.Count - 1);
            int n = v.Count, legs = closed ? n : n - 1;
            if (legs < 1) return null;
            var enter = new Point3d[n];
            var leave = new Point3d[n];
            var arcs = new ArcCurve[n];
            for (int i = 0; i < n; i++)
            {
                enter[i] = leave[i] = v[i];
                if (!closed && (i == 0 || i == n - 1)) continue;
                Vector3d back = v[(i + n - 1) % n] - v[i], on = v[(i + 1) % n] - v[i];
                back.Unitize();
                on.Unitize();
                double half = Math.Acos(Math.Clamp(back * on, -1, 1)) / 2;
                if (Math.PI - 2 * half <= angleTolerance) continue;
                double reach = radius / Math.Tan(half);
                enter[i] = v[i] + back * reach;
                leave[i] = v[i] + on * reach;
                Point3d center = v[i] + (back + on) * (radius / Math.Sin(half) / (back + on).Length);
                arcs[i] = new ArcCurve(new Plane(center, enter[i] - center, leave[i] - center), radius, Math.PI - 2 * half);
            }
            var segments = new List<Curve>();
            for (int i = 0; i < legs; i++)
            {
                int next = (i + 1) % n;
                if (v[i].DistanceTo(leave[i]) + v[next].DistanceTo(enter[next]) > v[i].DistanceTo(v[next]) + tolerance) return null;
                if (arcs[i] != null) segments.Add(arcs[i]);
                if (leave[i].DistanceTo(enter[next]) > tolerance) segments.Add(new LineCurve(leave[i], enter[next]));
            }
            return new PolyCurve(segments);
        }
    }
}
