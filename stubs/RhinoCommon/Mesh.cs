// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Mesh and its lists: every member declared here works; the GeometryBase members
// Mesh does not override (Transform, Duplicate, GetBoundingBox(Transform)) throw
// NotImplementedException. A mesh is its vertex points and faces of three or four vertex indices;
// topology vertices group coincident vertices, and the topology is rebuilt on first use after a
// change. MeshFace and IndexPair are plain data.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class Mesh : GeometryBase
    {
        private MeshTopologyVertexList topologyVertices;
        private MeshTopologyEdgeList topologyEdges;

        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList(this);
            Normals = new MeshVertexNormalList(this);
            FaceNormals = new MeshFaceNormalList(this);
        }

        public MeshVertexList Vertices { get; }

        public MeshFaceList Faces { get; }

        public MeshVertexNormalList Normals { get; }

        public MeshFaceNormalList FaceNormals { get; }

        public MeshTopologyVertexList TopologyVertices => topologyVertices ??= new MeshTopologyVertexList(Vertices.Points);

        public MeshTopologyEdgeList TopologyEdges => topologyEdges ??= new MeshTopologyEdgeList(this);

        internal void ClearTopology()
        {
            topologyVertices = null;
            topologyEdges = null;
        }

        // Valid with at least one face, every vertex set, and every face on distinct vertices in range.
        public override bool IsValid =>
            Faces.Count > 0 && Vertices.Points.All(point => point.IsValid) && Faces.Items.All(IsProper);

        private bool IsProper(MeshFace face)
        {
            var corners = face.Corners;
            return corners.All(i => i >= 0 && i < Vertices.Count) && corners.Distinct().Count() == corners.Length;
        }

        // Each face's vertex indices as triangles (a quad as A B C and A C D), with the face index.
        internal IEnumerable<(int Face, int A, int B, int C)> Triangles()
        {
            for (int i = 0; i < Faces.Count; i++)
            {
                var face = Faces[i];
                yield return (i, face.A, face.B, face.C);
                if (face.IsQuad) yield return (i, face.A, face.C, face.D);
            }
        }

        public Mesh DuplicateMesh()
        {
            var copy = new Mesh();
            copy.Vertices.Points.AddRange(Vertices.Points);
            copy.Faces.Items.AddRange(Faces.Items);
            copy.Normals.Items.AddRange(Normals.Items);
            copy.FaceNormals.Items.AddRange(FaceNormals.Items);
            return copy;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Points);

        public override BoundingBox GetBoundingBox(Plane plane)
        {
            return new BoundingBox(Vertices.Points.Select(vertex =>
            {
                plane.RemapToPlaneSpace(vertex, out Point3d local);
                return local;
            }));
        }

        // Merges every group of coincident vertices into one. The angle is not modelled: this is
        // the weld at pi, the one the callers use, where creases are merged too.
        public void Weld(double angleToleranceRadians)
        {
            var topology = TopologyVertices;
            var first = new Dictionary<int, int>();
            for (int i = 0; i < Vertices.Count; i++) first.TryAdd(topology.TopologyVertexIndex(i), i);
            int Merged(int i) => first[topology.TopologyVertexIndex(i)];
            for (int i = 0; i < Faces.Count; i++)
            {
                var face = Faces[i];
                Faces.Items[i] = new MeshFace(Merged(face.A), Merged(face.B), Merged(face.C), Merged(face.D));
            }
            Compact();
        }

        // Removes faces with repeated or out-of-range vertices, then the vertices no face uses;
        // normals that were computed are computed again for what is left.
        public bool Compact()
        {
            Faces.Items.RemoveAll(face => !IsProper(face));
            var newIndex = Enumerable.Repeat(-1, Vertices.Count).ToArray();
            foreach (var face in Faces.Items)
                foreach (int i in face.Corners) newIndex[i] = 0;
            var kept = new List<Point3d>();
            for (int i = 0; i < newIndex.Length; i++)
            {
                if (newIndex[i] < 0) continue;
                newIndex[i] = kept.Count;
                kept.Add(Vertices.Points[i]);
            }
            Vertices.Points.Clear();
            Vertices.Points.AddRange(kept);
            for (int i = 0; i < Faces.Count; i++)
            {
                var face = Faces[i];
                Faces.Items[i] = new MeshFace(newIndex[face.A], newIndex[face.B], newIndex[face.C], newIndex[face.D]);
            }
            ClearTopology();
            if (FaceNormals.Items.Count > 0) FaceNormals.ComputeFaceNormals();
            if (Normals.Items.Count > 0) Normals.ComputeNormals();
            return true;
        }

        // Returns the index of the face holding the closest point, or -1 when none is within
        // maximumDistance; the normal is that face's unit normal.
        public int ClosestPoint(Point3d testPoint, out Point3d pointOnMesh, out Vector3d normalAtPoint, double maximumDistance)
        {
            int best = -1;
            double bestDistance = maximumDistance;
            pointOnMesh = Point3d.Unset;
            normalAtPoint = Vector3d.Zero;
            foreach (var (face, ia, ib, ic) in Triangles())
            {
                Point3d a = Vertices.Points[ia], b = Vertices.Points[ib], c = Vertices.Points[ic];
                var point = ClosestOnTriangle(testPoint, a, b, c);
                double distance = point.DistanceTo(testPoint);
                if (distance > bestDistance) continue;
                best = face;
                bestDistance = distance;
                pointOnMesh = point;
                normalAtPoint = Vector3d.CrossProduct(b - a, c - a);
                normalAtPoint.Unitize();
            }
            return best;
        }

        // Inside the triangle the point's projection on its plane, else the nearest point of a side.
        private static Point3d ClosestOnTriangle(Point3d point, Point3d a, Point3d b, Point3d c)
        {
            var normal = Vector3d.CrossProduct(b - a, c - a);
            if (normal.SquareLength > 0)
            {
                var projected = point - normal * ((point - a) * normal / normal.SquareLength);
                bool Left(Point3d from, Point3d to) => Vector3d.CrossProduct(to - from, projected - from) * normal >= 0;
                if (Left(a, b) && Left(b, c) && Left(c, a)) return projected;
            }
            return new[] { (From: a, To: b), (From: b, To: c), (From: c, To: a) }
                .Select(side => side.From + (side.To - side.From) * Curve.SegmentFraction(point, side.From, side.To))
                .OrderBy(candidate => candidate.DistanceToSquared(point)).First();
        }

        // The Delaunay triangulation (Bowyer-Watson) of the points as seen in the plane, each
        // triangle counter-clockwise there; points that coincide in the plane are kept once and
        // flat triangles dropped. Constraint edges and new vertices are not modelled (the callers
        // pass null and false). The enclosing triangle is finite, so along a hull of nearly collinear
        // points (a thin strip) slivers may be missed. Null when fewer than three points span an area.
        public static Mesh CreateFromTessellation(IEnumerable<Point3d> points, IEnumerable<IEnumerable<Point3d>> edges, Plane plane, bool allowNewVertices)
        {
            var mesh = new Mesh();
            var local = new List<Point3d>();
            var seen = new HashSet<(double, double)>();
            foreach (var point in points)
            {
                plane.RemapToPlaneSpace(point, out Point3d remapped);
                if (!seen.Add((remapped.X, remapped.Y))) continue;
                mesh.Vertices.Add(point);
                local.Add(new Point3d(remapped.X, remapped.Y, 0));
            }
            int count = local.Count;
            if (count < 3) return null;
            // Centred on their box for precision, inside a far larger triangle whose corners go at the end.
            var box = new BoundingBox(local);
            local = local.Select(point => Point3d.Origin + (point - box.Center)).ToList();
            double size = box.Diagonal.Length * 1000;
            local.AddRange(new[] { new Point3d(-size, -size, 0), new Point3d(size, -size, 0), new Point3d(0, size, 0) });

            var triangles = new List<Circumscribed> { new Circumscribed(count, count + 1, count + 2, local) };
            for (int i = 0; i < count; i++)
            {
                var bad = triangles.Where(triangle => triangle.Encloses(local[i])).ToList();
                var sides = new HashSet<(int, int)>(bad.SelectMany(triangle => triangle.Sides));
                triangles.RemoveAll(triangle => triangle.Encloses(local[i]));
                foreach (var (from, to) in sides)
                {
                    if (!sides.Contains((to, from))) triangles.Add(new Circumscribed(from, to, i, local));
                }
            }
            double flat = 1e-12 * box.Diagonal.SquareLength;
            foreach (var triangle in triangles)
            {
                int a = triangle.Sides[0].Item1, b = triangle.Sides[1].Item1, c = triangle.Sides[2].Item1;
                if (Math.Max(a, Math.Max(b, c)) >= count) continue;
                if (Vector3d.CrossProduct(local[b] - local[a], local[c] - local[a]).Z > flat) mesh.Faces.AddFace(a, b, c);
            }
            return mesh.Faces.Count > 0 ? mesh : null;
        }

        // A triangle of the tessellation with its circumcircle.
        private sealed class Circumscribed
        {
            private readonly Point3d center;
            private readonly double radiusSquared;

            internal Circumscribed(int a, int b, int c, List<Point3d> points)
            {
                Sides = new[] { (a, b), (b, c), (c, a) };
                Point3d pa = points[a], pb = points[b], pc = points[c];
                double bx = pb.X - pa.X, by = pb.Y - pa.Y, cx = pc.X - pa.X, cy = pc.Y - pa.Y;
                double d = 2 * (bx * cy - by * cx);
                double b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
                double ux = (cy * b2 - by * c2) / d, uy = (bx * c2 - cx * b2) / d;
                center = new Point3d(pa.X + ux, pa.Y + uy, 0);
                radiusSquared = ux * ux + uy * uy;
            }

            internal (int, int)[] Sides { get; }

            // Strictly inside, so points on the circle (a grid's four corners) do not count.
            internal bool Encloses(Point3d point) => point.DistanceToSquared(center) < radiusSquared * (1 - 1e-12);
        }
    }

    // A face's vertex indices; a triangle repeats C as D.
    public struct MeshFace
    {
        internal MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public int A { get; }
        public int B { get; }
        public int C { get; }
        public int D { get; }

        public bool IsQuad => C != D;

        internal int[] Corners => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
    }

    public struct IndexPair
    {
        internal IndexPair(int i, int j)
        {
            I = i;
            J = j;
        }

        public int I { get; }
        public int J { get; }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList
    {
        private readonly Mesh mesh;

        internal MeshVertexList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        internal List<Point3d> Points { get; } = new List<Point3d>();

        public int Count => Points.Count;

        // Returns the new vertex's index.
        public int Add(Point3d vertex)
        {
            Points.Add(vertex);
            mesh.ClearTopology();
            return Points.Count - 1;
        }

        public Point3d Point3dAt(int index) => Points[index];
    }

    public class MeshFaceList
    {
        private readonly Mesh mesh;

        internal MeshFaceList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        internal List<MeshFace> Items { get; } = new List<MeshFace>();

        public int Count => Items.Count;

        public MeshFace this[int index] => Items[index];

        // Each returns the new face's index.
        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(vertex1, vertex2, vertex3, vertex3);

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            Items.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            mesh.ClearTopology();
            return Items.Count - 1;
        }
    }

    // Each vertex's normal: the unit sum of the normals of the faces around it.
    public class MeshVertexNormalList
    {
        private readonly Mesh mesh;

        internal MeshVertexNormalList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        internal List<Vector3f> Items { get; } = new List<Vector3f>();

        public bool ComputeNormals()
        {
            var sums = new Vector3d[mesh.Vertices.Count];
            mesh.FaceNormals.ComputeFaceNormals();
            for (int i = 0; i < mesh.Faces.Count; i++)
                foreach (int corner in mesh.Faces[i].Corners) sums[corner] += new Vector3d(mesh.FaceNormals[i]);
            Items.Clear();
            foreach (var sum in sums)
            {
                var normal = sum;
                normal.Unitize();
                Items.Add(new Vector3f((float)normal.X, (float)normal.Y, (float)normal.Z));
            }
            return true;
        }
    }

    // Each face's unit normal, by the right hand around A B C (a quad's across its diagonals).
    public class MeshFaceNormalList
    {
        private readonly Mesh mesh;

        internal MeshFaceNormalList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        internal List<Vector3f> Items { get; } = new List<Vector3f>();

        public Vector3f this[int index] => Items[index];

        public bool ComputeFaceNormals()
        {
            Items.Clear();
            foreach (var face in mesh.Faces.Items)
            {
                Point3d a = mesh.Vertices.Points[face.A], b = mesh.Vertices.Points[face.B];
                Point3d c = mesh.Vertices.Points[face.C], d = mesh.Vertices.Points[face.D];
                var normal = Vector3d.CrossProduct(c - a, face.IsQuad ? d - b : c - b);
                normal.Unitize();
                Items.Add(new Vector3f((float)normal.X, (float)normal.Y, (float)normal.Z));
            }
            return true;
        }
    }

    public class MeshTopologyVertexList
    {
        private readonly int[] topologyIndex;

        internal MeshTopologyVertexList(List<Point3d> points)
        {
            var byLocation = new Dictionary<Point3d, int>();
            topologyIndex = points.Select(point => byLocation.TryGetValue(point, out int index) ? index : byLocation[point] = byLocation.Count).ToArray();
        }

        // The topology vertex that the mesh vertex belongs to (coincident vertices share one).
        public int TopologyVertexIndex(int vertexIndex) => topologyIndex[vertexIndex];
    }

    // The edges between topology vertices, in the order the faces first reach them.
    public class MeshTopologyEdgeList
    {
        private readonly List<IndexPair> ends = new List<IndexPair>();
        private readonly List<List<int>> faces = new List<List<int>>();

        internal MeshTopologyEdgeList(Mesh mesh)
        {
            var index = new Dictionary<(int, int), int>();
            for (int f = 0; f < mesh.Faces.Count; f++)
            {
                var corners = mesh.Faces[f].Corners.Select(mesh.TopologyVertices.TopologyVertexIndex).ToArray();
                for (int k = 0; k < corners.Length; k++)
                {
                    int i = Math.Min(corners[k], corners[(k + 1) % corners.Length]);
                    int j = Math.Max(corners[k], corners[(k + 1) % corners.Length]);
                    if (!index.TryGetValue((i, j), out int edge))
                    {
                        edge = index[(i, j)] = ends.Count;
                        ends.Add(new IndexPair(i, j));
                        faces.Add(new List<int>());
                    }
                    faces[edge].Add(f);
                }
            }
        }

        public int Count => ends.Count;

        public int[] GetConnectedFaces(int topologyEdgeIndex) => faces[topologyEdgeIndex].ToArray();

        public IndexPair GetTopologyVertices(int topologyEdgeIndex) => ends[topologyEdgeIndex];
    }
}
