// The mesh jobs solved through ComputeData: AFTMeshGenerator, TerrainGenerator, KdePointExtrapolator
// and MeshExpanderToSubD, then the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using BrireMex.Terrain;
using BrireMex.Tests.DataComponents;
using BrireMex.Topo;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Xunit;

namespace BrireMex.Tests.MeshComponents
{
    public class MeshComponentsTests
    {
        static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

        static object[] Items(IEnumerable<Point3d> points) => points.Cast<object>().ToArray();

        // A 10 x 6 rectangle: eight nodes on its sides, five inside.
        static readonly Point3d[] OnSides = { P(0, 0), P(5, 0), P(10, 0), P(10, 3), P(10, 6), P(5, 6), P(0, 6), P(0, 3) };
        static readonly Point3d[] Inside = { P(3, 2), P(7, 2), P(5, 3, 1), P(3, 4), P(7, 4) };

        static AFTMeshGenerator Aft(Curve boundary, IEnumerable<Point3d> points)
        {
            var c = new AFTMeshGenerator();
            Host.Set(c, 0, boundary);
            Host.Set(c, 1, Items(points));
            c.ComputeData();
            return c;
        }

        // Every face a triangle facing up the world Z, every vertex used, and the plan area covered.
        static void AssertTriangulates(Mesh mesh, int vertices, int faces, double area)
        {
            Assert.True(mesh.IsValid);
            Assert.Equal((vertices, faces), (mesh.Vertices.Count, mesh.Faces.Count));
            double sum = 0;
            var used = new HashSet<int>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                var face = mesh.Faces[i];
                Assert.False(face.IsQuad);
                Point3d a = mesh.Vertices.Point3dAt(face.A), b = mesh.Vertices.Point3dAt(face.B), c = mesh.Vertices.Point3dAt(face.C);
                double z = Vector3d.CrossProduct(b - a, c - a).Z;
                Assert.True(z > 0);
                sum += z / 2;
                used.UnionWith(new[] { face.A, face.B, face.C });
            }
            Assert.Equal(vertices, used.Count);
            Assert.Equal(area, sum, 6);
        }

        [Fact]
        public void AFTMeshGenerator_MeshesTheBoundaryAndInsidePoints()
        {
            var boundary = new PolylineCurve(new[] { P(0, 0), P(10, 0), P(10, 6), P(0, 6), P(0, 0) });
            var c = Aft(boundary, OnSides.Concat(Inside).Concat(new[] { P(7, 4), P(20, 20) }));
            Assert.Empty(Host.Errors(c));
            // The repeated and the outside points are dropped: 8 + 5 nodes, 2 * 5 + 8 - 2 triangles.
            AssertTriangulates(Host.All<Mesh>(c, 0).Single(), 13, 16, 60);
        }

        [Fact]
        public void AFTMeshGenerator_ReversesAClockwiseBoundaryAndRejectsOpenOrSparseOnes()
        {
            // A node 5e-5 off the bottom side is within 1e-4 of the curve: a boundary node.
            var clockwise = new PolylineCurve(new[] { P(0, 0), P(0, 6), P(10, 6), P(10, 0), P(0, 0) });
            var c = Aft(clockwise, OnSides.Concat(Inside).Append(P(2.5, 5e-5)));
            Assert.Empty(Host.Errors(c));
            AssertTriangulates(Host.All<Mesh>(c, 0).Single(), 14, 2 * 5 + 9 - 2, 60 - 5 * 5e-5 / 2);

            var open = Aft(new PolylineCurve(new[] { P(0, 0), P(10, 0), P(10, 6) }), OnSides);
            Assert.Single(Host.Errors(open));
            Assert.Single(Host.Errors(Aft(clockwise, new[] { P(0, 0), P(10, 0), P(5, 3) })));
        }

        // 40 random points and the corners of [x0, x0 + w] x [y0, y0 + h], at heights z.
        static List<Point3d> Scatter(int seed, double x0, double y0, double w, double h, Func<double, double, double> z)
        {
            var random = new Random(seed);
            var points = new List<Point3d> { P(x0, y0), P(x0 + w, y0), P(x0, y0 + h), P(x0 + w, y0 + h) };
            for (int i = 0; i < 40; i++) points.Add(P(x0 + random.NextDouble() * w, y0 + random.NextDouble() * h));
            return points.Select(p => P(p.X, p.Y, z(p.X, p.Y))).ToList();
        }

        [Fact]
        public void TerrainGenerator_FitsOneSurfaceInsideEachBranchsCloud()
        {
            Func<double, double, double> first = (x, y) => 0.5 * x + 0.2 * y + 3, second = (x, y) => 40 - 0.3 * x + 0.1 * y;
            var c = new TerrainGenerator();
            Host.SetAt(c, 0, new GH_Path(0), Items(Scatter(1, 0, 0, 24, 14, first)));
            Host.SetAt(c, 0, new GH_Path(1), Items(Scatter(2, 100, 50, 16, 12, second)));
            c.ComputeData();
            Assert.Empty(Host.Errors(c));
            Assert.Equal(new[] { "{0}", "{1}" }, Host.Paths(c, 0));
            // The grid spans the cloud's extent less 2 a side, at the cloud's (planar) heights.
            foreach (var (path, z, x0, y0, x1, y1) in new[] { (0, first, 2.0, 2.0, 22.0, 12.0), (1, second, 102.0, 52.0, 114.0, 60.0) })
            {
                var surface = Host.Branch<Surface>(c, 0, path).Single();
                Interval u = surface.Domain(0), v = surface.Domain(1);
                Host.Near(P(x0, y0, z(x0, y0)), surface.PointAt(u.T0, v.T0));
                Host.Near(P(x1, y1, z(x1, y1)), surface.PointAt(u.T1, v.T1));
                for (double i = u.T0; i <= u.T1; i++)
                    for (double j = v.T0; j <= v.T1; j++)
                    {
                        var point = surface.PointAt(i, j);
                        Assert.Equal(z(point.X, point.Y), point.Z, 9);
                    }
            }
        }

        [Fact]
        public void TerrainGenerator_SizesTheGridByPointCountAndPairsPlanesByBranch()
        {
            // 13 x 8 points on [0, 24] x [0, 14]: 104 points over a 20 x 10 rectangle.
            var grid = Enumerable.Range(0, 13).SelectMany(i => Enumerable.Range(0, 8).Select(j => P(2 * i, 2 * j, i % 3))).ToList();
            var turned = new Plane(Point3d.Origin, Vector3d.YAxis, -Vector3d.XAxis);
            var c = new TerrainGenerator();
            for (int b = 0; b < 3; b++) Host.SetAt(c, 0, new GH_Path(b), Items(grid));
            Host.SetAt(c, 1, new GH_Path(0), Plane.WorldXY);
            Host.SetAt(c, 1, new GH_Path(1), Plane.WorldXY, turned);
            c.ComputeData();
            // World XY: aspect 2, n = ceil(sqrt(104 / 2)) = 8, m = 16. Branch 1 takes its last plane, the
            // turned one (aspect 1/2: n = 15, m = 8); branch 2, with no plane branch, takes the same.
            var sizes = Enumerable.Range(0, 3).Select(b => Host.Branch<Surface>(c, 0, b).Single())
                .Select(s => (s.Domain(0).Length + 1, s.Domain(1).Length + 1)).ToArray();
            Assert.Equal(new[] { (16.0, 8.0), (8.0, 15.0), (8.0, 15.0) }, sizes);
        }

        static KdePointExtrapolator Kde(int count, double factor, params (int Path, object[] Items)[] branches)
        {
            var c = new KdePointExtrapolator();
            foreach (var (path, items) in branches) Host.SetAt(c, 0, new GH_Path(path), items);
            Host.Set(c, 2, count);
            Host.Set(c, 3, factor);
            c.ComputeData();
            return c;
        }

        static Curve Square(double from, double to, double z) =>
            new PolylineCurve(new[] { P(from, from, z), P(to, from, z), P(to, to, z), P(from, to, z), P(from, from, z) });

        [Fact]
        public void KdePointExtrapolator_SpreadsPointsAndContoursOverTheirBox()
        {
            // Branch 0: scattered heights 1 to 4. Branch 1: contours at 2 and 5, divided every 10 units.
            var points = Scatter(3, 0, 0, 40, 30, (x, y) => 1 + 3 * Math.Abs(Math.Sin(x * y)));
            var c = Kde(200, 0.1, (0, Items(points)), (1, new object[] { Square(0, 30, 2), Square(10, 20, 5) }));
            Assert.Empty(Host.Errors(c));
            // The division points: the 4 x 4 grid of tens, its inner four on the inner contour.
            var cut = Enumerable.Range(0, 16).Select(k => (i: k % 4, j: k / 4)).Select(g => P(10 * g.i, 10 * g.j, g.i % 3 > 0 && g.j % 3 > 0 ? 5 : 2)).ToArray();
            foreach (var (path, box, low, high, kept) in new[] { (0, 40.0, 1.0, 4.0, new Point3d[0]), (1, 30.0, 2.0, 5.0, cut) })
            {
                var cloud = Host.Branch<Point3d>(c, 0, path);
                Assert.True(cloud.Count > kept.Length + 20);
                Assert.All(kept, p => Assert.Contains(cloud, q => q.DistanceTo(p) < 1e-9));
                Assert.All(cloud, p => Assert.True(p.X > -1e-9 && p.X < box + 1e-9 && p.Y > -1e-9 && p.Y < 30 + 1e-9 && p.Z > low - 1e-9 && p.Z < high + 1e-9, $"{p}"));
            }
        }

        [Fact]
        public void KdePointExtrapolator_FallsBackToDefaultsForACountOrFactorOfZeroOrLess()
        {
            // A contour (so the points are kept as they are), a 6 x 5 cluster and a far point.
            var items = Enumerable.Range(0, 6).SelectMany(i => Enumerable.Range(0, 5).Select(j => (object)P(i, j, i + j)))
                .Append(P(100, 100, 10)).Append(new LineCurve(P(0, 1, 1), P(0, 2, 2))).ToArray();
            // The edge point at (0, 5) is sampled on every run: its height shows the kernel used.
            double EdgeHeight(KdePointExtrapolator c) => Host.All<Point3d>(c, 0).Single(p => p.X == 0 && Math.Abs(p.Y - 5) < 1e-9).Z;
            double kernel = EdgeHeight(Kde(1, 0.1, (0, items)));
            Assert.Equal(kernel, EdgeHeight(Kde(1, 0, (0, items))), 12);
            Assert.Equal(kernel, EdgeHeight(Kde(1, -1, (0, items))), 12);
            Assert.NotEqual(kernel, EdgeHeight(Kde(1, 1e-9, (0, items))), 6);
            // A count of 0 samples 10000 candidates; the far empty corner accepts at least 1 in 20.
            Assert.True(Host.All<Point3d>(Kde(0, 0.1, (0, items)), 0).Count > Host.All<Point3d>(Kde(1, 0.1, (0, items)), 0).Count + 100);
        }

        // n x n unit quads, counter-clockwise from above.
        static Mesh Grid(int n)
        {
            var mesh = new Mesh();
            for (int i = 0; i <= n; i++)
                for (int j = 0; j <= n; j++) mesh.Vertices.Add(P(i, j));
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++) mesh.Faces.AddFace(i * (n + 1) + j, (i + 1) * (n + 1) + j, (i + 1) * (n + 1) + j + 1, i * (n + 1) + j + 1);
            return mesh;
        }

        static MeshExpanderToSubD Expand(Mesh mesh, double width)
        {
            var c = new MeshExpanderToSubD();
            Host.Set(c, 0, mesh);
            Host.Set(c, 1, width);
            c.ComputeData();
            return c;
        }

        [Fact]
        public void MeshExpanderToSubD_GrowsABandAlongTheNakedEdges()
        {
            var c = Expand(Grid(2), 1.5);
            Assert.Empty(Host.Errors(c));
            var expanded = Host.All<Mesh>(c, 1).Single();
            // The 8 naked edges of the 2 x 2 grid each get a quad; the 4 inner edges get none.
            Assert.Equal(4 + 8, expanded.Faces.Count);
            Assert.Equal(9 + 8, expanded.Vertices.Count);
            var outer = Enumerable.Range(9, 8).Select(expanded.Vertices.Point3dAt).ToList();
            // Sides move out by the width, corners by the width along both sides.
            foreach (var p in new[] { P(1, -1.5), P(3.5, 1), P(1, 3.5), P(-1.5, 1), P(-1.5, -1.5), P(3.5, 3.5) })
                Assert.Contains(outer, q => q.DistanceTo(p) < 1e-9);
            Host.Near(P(-1.5, -1.5), Host.All<SubD>(c, 0).Single().GetBoundingBox(true).Min);
        }

        [Fact]
        public void MeshExpanderToSubD_LeavesAClosedMeshWithoutABandAndRejectsAnInvalidOne()
        {
            // A unit cube whose six faces have their own corners (corner k at bits x, y, z): welding closes it.
            var cube = new Mesh();
            foreach (var side in new[] { "0231", "4576", "0154", "2673", "0462", "1375" })
            {
                foreach (int k in side.Select(d => d - '0')) cube.Vertices.Add(P(k & 1, (k >> 1) & 1, (k >> 2) & 1));
                cube.Faces.AddFace(cube.Vertices.Count - 4, cube.Vertices.Count - 3, cube.Vertices.Count - 2, cube.Vertices.Count - 1);
            }
            var c = Expand(cube, 1);
            Assert.Empty(Host.Errors(c));
            var closed = Host.All<Mesh>(c, 1).Single();
            Assert.Equal((8, 6), (closed.Vertices.Count, closed.Faces.Count));
            Assert.Single(Host.All<SubD>(c, 0));

            var bare = new Mesh();
            bare.Vertices.Add(P(0, 0));
            Assert.Single(Host.Errors(Expand(bare, 1)));
        }
    }
}
