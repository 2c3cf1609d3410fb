// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The plain curve model: every curve is held as a polyline, a list of vertices,
// and its parameter runs linearly over them (vertex i at T0 + i * (T1 - T0) / (count - 1), so
// [0, count - 1] unless a constructor sets another domain). Working now: Domain, IsValid, IsClosed,
// PointAt, PointAtStart, PointAtEnd, Transform, GetBoundingBox, Duplicate and
// CreateInterpolatedCurve. Every other member throws NotImplementedException for now.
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
        None = 0,
        Sharp = 1,
        Round = 2,
        Smooth = 3,
        Chamfer = 4,
    }

    public enum CurveExtensionStyle
    {
        Line = 0,
        Arc = 1,
        Smooth = 2,
    }

    public enum CurveKnotStyle
    {
        Uniform = 0,
        Chord = 1,
        ChordSquareRoot = 2,
        UniformPeriodic = 3,
        ChordPeriodic = 4,
        ChordSquareRootPeriodic = 5,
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
            double s = Domain.Length == 0 ? 0 : (t - Domain.T0) / Domain.Length * (count - 1);
            int i = (int)Math.Floor(s);
            i = Math.Max(0, Math.Min(count - 2, i));
            double f = s - i;
            Point3d a = vertices[i], b = vertices[i + 1];
            return a + (b - a) * f;
        }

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
            var distinct = new List<Point3d>();
            foreach (var point in points)
            {
                if (distinct.Count == 0 || !point.Equals(distinct[distinct.Count - 1])) distinct.Add(point);
            }
            return distinct.Count < 2 ? null : new NurbsCurve(distinct);
        }

        // Not implemented yet.

        public Vector3d TangentAtStart => throw new NotImplementedException();

        public Vector3d TangentAt(double t) => throw new NotImplementedException();

        public double GetLength() => throw new NotImplementedException();

        public Point3d PointAtNormalizedLength(double length) => throw new NotImplementedException();

        public double[] DivideByCount(int segmentCount, bool includeEnds) => throw new NotImplementedException();

        public bool ClosestPoint(Point3d testPoint, out double t) => throw new NotImplementedException();

        public bool IsLinear(double tolerance) => throw new NotImplementedException();

        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance) => throw new NotImplementedException();

        public CurveOrientation ClosedCurveOrientation(Plane plane) => throw new NotImplementedException();

        public NurbsCurve ToNurbsCurve() => throw new NotImplementedException();

        public Curve Trim(double t0, double t1) => throw new NotImplementedException();

        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style) => throw new NotImplementedException();

        public bool SetStartPoint(Point3d point) => throw new NotImplementedException();

        public bool SetEndPoint(Point3d point) => throw new NotImplementedException();

        public bool MakeClosed(double tolerance) => throw new NotImplementedException();

        public Curve[] DuplicateSegments() => throw new NotImplementedException();

        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle) => throw new NotImplementedException();

        public static Curve ProjectToPlane(Curve curve, Plane plane) => throw new NotImplementedException();

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => throw new NotImplementedException();

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => throw new NotImplementedException();

        public static Curve CreateFilletCornersCurve(Curve curve, double radius, double tolerance, double angleTolerance) => throw new NotImplementedException();
    }
}
