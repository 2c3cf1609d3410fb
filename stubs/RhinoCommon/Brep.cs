// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The plain Brep model: each face is a planar polygon, an outer loop (no holes) in
// its own plane, turning counter-clockwise about the face's normal; the edges are the loops'
// segments, one edge for each segment that faces share (the same two end points). On a
// closed Brep (every edge has two faces) the loops are turned so that the normals point out. All
// the members declared here work; BrepEdge, a Curve, has the working members of the curve model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class Brep : GeometryBase
    {
        private readonly List<BrepFace> faces;
        private List<BrepEdge> edges;

        // Faces left with fewer than three vertices once cleaned are dropped.
        private Brep(IEnumerable<BrepFace> faces)
        {
            this.faces = faces.Where(face => face.Loop.Count >= 3).ToList();
            JoinEdges();
        }

        public BrepFaceList Faces => new BrepFaceList(faces);

        public BrepEdgeList Edges => new BrepEdgeList(edges);

        public bool IsSolid => faces.Count > 0 && edges.All(edge => edge.FaceIndices.Count == 2);

        public Brep DuplicateBrep() => new Brep(faces.Select(face => new BrepFace(face.Loop, face.XDirection)));

        public override GeometryBase Duplicate() => DuplicateBrep();

        public override bool Transform(Transform xform)
        {
            foreach (var face in faces) face.Transform(xform);
            JoinEdges();
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(faces.SelectMany(face => face.Loop));

        public override BoundingBox GetBoundingBox(Transform xform) =>
            new BoundingBox(faces.SelectMany(face => face.Loop).Select(xform.TransformPoint));

        public double GetArea() => faces.Sum(face => AreaMassProperties.AreaVector(face.Loop).Length);

        // Each face is cut along the splitters (projected into its plane) wherever they run across
        // it, and every piece, cut or not, becomes a single-face Brep. Empty when nothing is cut.
        public Brep[] Split(IEnumerable<Curve> splitters, double intersectionTolerance)
        {
            var pieces = new List<Brep>();
            bool cut = false;
            foreach (var face in faces)
            {
                var plane = face.Frame;
                var parts = new List<List<Point3d>> { face.Loop.Select(point => Flat(plane, point)).ToList() };
                foreach (var splitter in splitters)
                {
                    var path = splitter.Vertices.Select(point => Flat(plane, point)).ToList();
                    parts = parts.SelectMany(part => Cut(part, path, intersectionTolerance)).ToList();
                }
                if (parts.Count == 1)
                {
                    pieces.Add(new Brep(new[] { new BrepFace(face.Loop, face.XDirection) }));
                    continue;
                }
                cut = true;
                foreach (var part in parts)
                    pieces.Add(new Brep(new[] { new BrepFace(part.Select(point => plane.PointAt(point.X, point.Y)), face.XDirection) }));
            }
            return cut ? pieces.Where(piece => piece.faces.Count > 0).ToArray() : new Brep[0];
        }

        // One single-face Brep for each closed planar curve (loops are not nested as holes); null
        // when there is none.
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var breps = inputLoops
                .Where(curve => curve != null && curve.IsClosed && AreaMassProperties.IsPlanar(curve.Vertices, tolerance))
                .Select(curve => new Brep(new[] { new BrepFace(curve.Vertices, Vector3d.Zero) }))
                .Where(brep => brep.faces.Count > 0).ToArray();
            return breps.Length > 0 ? breps : null;
        }

        // The box's six faces; null when it has no volume. Corner c is at X.T1 when bit 1 of c is
        // set, else X.T0; bit 2 picks Y's end, bit 4 Z's.
        public static Brep CreateFromBox(Box box)
        {
            if (!box.IsValid || box.X.Length * box.Y.Length * box.Z.Length <= 0) return null;
            var corners = Enumerable.Range(0, 8).Select(c => box.BasePlane.PointAt(
                (c & 1) == 0 ? box.X.T0 : box.X.T1, (c & 2) == 0 ? box.Y.T0 : box.Y.T1, (c & 4) == 0 ? box.Z.T0 : box.Z.T1)).ToArray();
            int[][] loops = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            return new Brep(loops.Select(loop => new BrepFace(loop.Select(c => corners[c]), Vector3d.Zero)));
        }

        // One planar face for each mesh face, through its corners in order; null for a mesh with
        // no face that has an area.
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
        {
            var faces = new List<BrepFace>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                var face = mesh.Faces[i];
                var corners = (face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C })
                    .Select(mesh.Vertices.Point3dAt).ToList();
                faces.Add(new BrepFace(corners, Vector3d.Zero));
            }
            var brep = new Brep(faces);
            return brep.faces.Count > 0 ? brep : null;
        }

        // One edge for each loop segment; a segment that an earlier face's loop has too joins that
        // edge. A closed Brep whose loops enclose a negative volume has them all turned.
        private void JoinEdges()
        {
            edges = new List<BrepEdge>();
            var byEnds = new Dictionary<(Point3d, Point3d), BrepEdge>();
            for (int f = 0; f < faces.Count; f++)
            {
                var loop = faces[f].Loop;
                for (int i = 0; i < loop.Count; i++)
                {
                    Point3d a = loop[i], b = loop[(i + 1) % loop.Count];
                    if (byEnds.TryGetValue((b, a), out var shared) || byEnds.TryGetValue((a, b), out shared))
                    {
                        shared.FaceIndices.Add(f);
                        continue;
                    }
                    var edge = new BrepEdge(new[] { a, b }, f);
                    edges.Add(edge);
                    byEnds[(a, b)] = edge;
                }
            }
            if (!IsSolid) return;
            var origin = faces[0].Loop[0];
            double volume = 0;
            foreach (var loop in faces.Select(face => face.Loop))
                for (int i = 1; i + 1 < loop.Count; i++)
                    volume += (loop[0] - origin) * Vector3d.CrossProduct(loop[i] - origin, loop[i + 1] - origin);
            if (volume >= 0) return;
            foreach (var face in faces) face.Loop.Reverse();
            JoinEdges();
        }

        // The point in the plane's coordinates, dropped onto the plane (Z = 0).
        private static Point3d Flat(Plane plane, Point3d point)
        {
            plane.ClosestParameter(point, out double x, out double y);
            return new Point3d(x, y, 0);
        }

        // Cuts the polygon (flat, counter-clockwise) along the first stretch of the path that runs
        // inside it from one crossing of its boundary to the next, then cuts both pieces again,
        // until no such stretch is left. A crossing is kept as its place along the path (segment
        // index + fraction) and along the boundary (edge index + fraction).
        private static IEnumerable<List<Point3d>> Cut(List<Point3d> polygon, List<Point3d> path, double tolerance)
        {
            int n = polygon.Count;
            var crossings = new List<(double Along, double Boundary, Point3d Point)>();
            for (int j = 0; j + 1 < path.Count; j++)
                for (int i = 0; i < n; i++)
                    if (Crossing(path[j], path[j + 1], polygon[i], polygon[(i + 1) % n], tolerance, out double s, out double t))
                        crossings.Add((j + s, (i + t) % n, path[j] + (path[j + 1] - path[j]) * s));
            crossings.Sort((a, b) => a.Along.CompareTo(b.Along));
            for (int k = 0; k + 1 < crossings.Count; k++)
            {
                var (start, end) = (crossings[k], crossings[k + 1]);
                if (start.Point.DistanceTo(end.Point) <= tolerance) continue;
                var chord = new List<Point3d> { start.Point };
                for (int j = (int)Math.Floor(start.Along) + 1; j < end.Along; j++) chord.Add(path[j]);
                chord.Add(end.Point);
                var boundary = new PolylineCurve(polygon.Append(polygon[0]));
                if (boundary.Contains((chord[0] + chord[1]) / 2, Plane.WorldXY, tolerance) != PointContainment.Inside) continue;
                var first = chord.Concat(Walk(polygon, end.Boundary, start.Boundary)).ToList();
                var second = Enumerable.Reverse(chord).Concat(Walk(polygon, start.Boundary, end.Boundary)).ToList();
                return Cut(first, path, tolerance).Concat(Cut(second, path, tolerance));
            }
            return new[] { polygon };
        }

        // The vertices met walking the boundary forward from one place on it to another.
        private static IEnumerable<Point3d> Walk(List<Point3d> polygon, double from, double to)
        {
            if (to <= from) to += polygon.Count;
            for (int i = (int)Math.Floor(from) + 1; i < to; i++) yield return polygon[i % polygon.Count];
        }

        // Where segment p-q meets segment a-b in the XY plane, as fractions s along p-q and t along
        // a-b (clamped to the segments); ends within tolerance count. Parallel segments never meet.
        private static bool Crossing(Point3d p, Point3d q, Point3d a, Point3d b, double tolerance, out double s, out double t)
        {
            Vector3d r = q - p, e = b - a, w = a - p;
            double denominator = r.X * e.Y - r.Y * e.X;
            s = t = 0;
            if (Math.Abs(denominator) <= RhinoMath.SqrtEpsilon * r.Length * e.Length) return false;
            s = (w.X * e.Y - w.Y * e.X) / denominator;
            t = (w.X * r.Y - w.Y * r.X) / denominator;
            double sMargin = tolerance / r.Length, tMargin = tolerance / e.Length;
            if (s < -sMargin || s > 1 + sMargin || t < -tMargin || t > 1 + tMargin) return false;
            s = Math.Max(0, Math.Min(1, s));
            t = Math.Max(0, Math.Min(1, t));
            return true;
        }
    }

    // A face is a planar surface: its plane's X axis follows XDirection (by default the loop's first
    // segment), its Z axis is the loop's normal, and its domain is the loop's extent in the plane's
    // coordinates.
    public class BrepFace : Surface
    {
        internal BrepFace(IEnumerable<Point3d> loop, Vector3d xDirection)
        {
            Loop = Clean(loop);
            XDirection = xDirection.IsTiny() && Loop.Count > 1 ? Loop[1] - Loop[0] : xDirection;
        }

        // Open: the first vertex is not repeated at the end.
        internal List<Point3d> Loop { get; }
        internal Vector3d XDirection { get; private set; }

        internal Plane Frame
        {
            get
            {
                var normal = AreaMassProperties.AreaVector(Loop);
                normal.Unitize();
                var x = XDirection + normal * -(XDirection * normal);
                return new Plane(Loop[0], x, Vector3d.CrossProduct(normal, x));
            }
        }

        internal override IEnumerable<IList<Point3d>> Polygons() => new[] { Loop };

        public override Interval Domain(int direction)
        {
            var plane = Frame;
            var box = new BoundingBox(Loop.Select(point => { plane.RemapToPlaneSpace(point, out Point3d local); return local; }));
            return direction == 0 ? new Interval(box.Min.X, box.Max.X) : new Interval(box.Min.Y, box.Max.Y);
        }

        public override Point3d PointAt(double u, double v) => Frame.PointAt(u, v);

        public override Vector3d NormalAt(double u, double v) => Frame.ZAxis;

        // The closest point of the face's plane, clamped to the domain.
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Frame.ClosestParameter(testPoint, out u, out v);
            Interval uDomain = Domain(0), vDomain = Domain(1);
            u = Math.Max(uDomain.T0, Math.Min(uDomain.T1, u));
            v = Math.Max(vDomain.T0, Math.Min(vDomain.T1, v));
            return true;
        }

        // The line across the whole domain.
        public override Curve IsoCurve(int direction, double constantParameter)
        {
            Interval u = Domain(0), v = Domain(1);
            return direction == 0
                ? new LineCurve(PointAt(u.T0, constantParameter), PointAt(u.T1, constantParameter))
                : new LineCurve(PointAt(constantParameter, v.T0), PointAt(constantParameter, v.T1));
        }

        public override bool Transform(Transform xform)
        {
            var origin = Loop[0];
            XDirection = xform.TransformPoint(origin + XDirection) - xform.TransformPoint(origin);
            for (int i = 0; i < Loop.Count; i++) Loop[i] = xform.TransformPoint(Loop[i]);
            return true;
        }

        // Drops each vertex within Rhino's SqrtEpsilon of the line through its neighbours, from the
        // last back, until none is left to drop: repeats, a closing repeat of the first vertex, and
        // vertices in line with their neighbours.
        private static List<Point3d> Clean(IEnumerable<Point3d> loop)
        {
            var points = loop.ToList();
            for (bool dropped = true; dropped;)
            {
                dropped = false;
                for (int i = points.Count - 1; i >= 0; i--)
                {
                    Point3d previous = points[(i + points.Count - 1) % points.Count], next = points[(i + 1) % points.Count];
                    var along = next - previous;
                    if (Vector3d.CrossProduct(points[i] - previous, along).Length > RhinoMath.SqrtEpsilon * along.Length) continue;
                    points.RemoveAt(i);
                    dropped = true;
                }
            }
            return points;
        }
    }

    // An edge is a curve in the plain curve model (see Curve.cs): a segment of the faces' loops.
    public class BrepEdge : Curve
    {
        internal BrepEdge(IEnumerable<Point3d> vertices, int faceIndex) : base(vertices)
        {
            FaceIndices = new List<int> { faceIndex };
        }

        internal List<int> FaceIndices { get; }

        public int[] AdjacentFaces() => FaceIndices.ToArray();
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly List<BrepFace> faces;

        internal BrepFaceList(List<BrepFace> faces)
        {
            this.faces = faces;
        }

        public int Count => faces.Count;

        public BrepFace this[int index] => faces[index];

        public IEnumerator<BrepFace> GetEnumerator() => faces.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        private readonly List<BrepEdge> edges;

        internal BrepEdgeList(List<BrepEdge> edges)
        {
            this.edges = edges;
        }

        public IEnumerator<BrepEdge> GetEnumerator() => edges.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
