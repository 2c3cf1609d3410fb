// Curve jobs through ComputeData on the stand-in's polyline curve model: AdjustPoints,
// CurveTrimToLoop and RailProfile, and the rules they rest on.
using System;
using System.Linq;
using BrireMex.Tests.DataComponents;
using BrireMex.Topo;
using BrireMex.Tracklaying;
using Rhino.Geometry;
using Xunit;

namespace BrireMex.Tests.CurveComponents
{
    public class CurveComponentsTests
    {
        static PolylineCurve Polyline(params Point3d[] points) => new PolylineCurve(points);

        static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

        static AdjustPoints Adjust(Curve curve, double gate, int count, params Point3d[] points)
        {
            var c = new AdjustPoints();
            Host.Set(c, 0, curve);
            Host.Set(c, 1, points.Cast<object>().ToArray());
            Host.Set(c, 2, gate);
            Host.Set(c, 3, count);
            c.ComputeData();
            return c;
        }

        static CurveTrimToLoop TrimToLoop(params Curve[] curves)
        {
            var c = new CurveTrimToLoop();
            Host.Set(c, 0, curves);
            c.ComputeData();
            return c;
        }

        static RailProfile Rail(bool meter, double[] heights, double[] inclinations)
        {
            var c = new RailProfile();
            Host.Set(c, 0, meter);
            Host.Set(c, 1, heights.Cast<object>().ToArray());
            Host.Set(c, 2, inclinations.Cast<object>().ToArray());
            c.ComputeData();
            return c;
        }

        static void Near(Point3d expected, Point3d actual, double tolerance = 1e-9) =>
            Assert.True(expected.DistanceTo(actual) <= tolerance, $"expected {expected}, got {actual}");

        [Fact]
        public void AdjustPoints_SnapsColumnsEitherSideOntoOffsetCopiesWithACurveEach()
        {
            // A route along X at Z 5 (projected to XY); a column 2 m to its left, one 2 m to its right.
            var c = Adjust(Polyline(P(0, 0, 5), P(50, 0, 5)), 0.5, 3,
                P(10, 2.1, 0), P(10, 1.9, 1.5), P(10, 2, 3.1), P(30, -2.05, 0), P(30, -1.95, 1.5), P(30, -2, 3));

            Assert.Empty(Host.Errors(c));
            Assert.Equal(new[] { "{0}", "{1}" }, Host.Paths(c, 0));
            var left = Host.Branch<Point3d>(c, 0, 0);
            var right = Host.Branch<Point3d>(c, 0, 1);
            new[] { P(10, 2, 0), P(10, 2, 1.5), P(10, 2, 3.05) }.Zip(left).ToList().ForEach(p => Near(p.First, p.Second));
            new[] { P(30, -2, 0), P(30, -2, 1.5), P(30, -2, 3.05) }.Zip(right).ToList().ForEach(p => Near(p.First, p.Second));
            var curves = Host.All<Curve>(c, 1);
            Assert.Equal(2, curves.Count);
            Near(left[0], curves[0].PointAtStart);
            Near(left[2], curves[0].PointAtEnd);

            // Along a diagonal the column, 1.5 left of it at stations 0.1 apart, takes its middle point's station.
            var d = Adjust(Polyline(P(0, 0, 3), P(30, 30, 3), P(60, 30, 3)), 0.3, 3,
                P(8.868629, 10.989949), P(8.939340, 11.060660), P(9.010051, 11.131371));
            Assert.All(Host.Branch<Point3d>(d, 0, 0), p => Near(P(8.93934, 11.06066), p, 1e-5));
        }

        [Fact]
        public void AdjustPoints_ClustersZFromTheLowestAndGroupsBySideAndChainedNormalPlanes()
        {
            // A: Z 0, 0.4, 0.8 cluster as {0, 0.4} -> 0.2 and {0.8}, not chained into one.
            // B: stations 20, 20.4, 20.8 chain into one group though its ends lie 0.8 apart; C at 25
            // is a group of its own; D lies on the other side of the route.
            var c = Adjust(Polyline(P(0, 0), P(50, 0)), 0.5, 3,
                P(10, 2, 0), P(10, 2, 0.4), P(10, 2, 0.8), P(20, 2, 10), P(20.4, 2, 10), P(20.8, 2, 10), P(25, 2, 10), P(10, -2, 10));

            Assert.Equal(new[] { "{0}", "{1}", "{2}", "{3}" }, Host.Paths(c, 0));
            Assert.Equal(new[] { 0.2, 0.2, 0.8 }, Host.Branch<Point3d>(c, 0, 0).Select(p => Math.Round(p.Z, 9)));
            // B is pulled onto the cross section of its middle point.
            Assert.All(Host.Branch<Point3d>(c, 0, 1), p => Near(P(20.4, 2, 10), p));
            Near(P(25, 2, 10), Host.Branch<Point3d>(c, 0, 2).Single());
            Near(P(10, -2, 10), Host.Branch<Point3d>(c, 0, 3).Single());
            // Only A and B hold Count points; B's points coincide, so it gets no curve.
            Assert.Equal(new[] { "{0}", "{1}" }, Host.Paths(c, 1));
            Assert.Single(Host.All<Curve>(c, 1));
        }

        [Fact]
        public void CurveTrimToLoop_TrimsFourOvershootingLinesToOneClosedLoop()
        {
            var c = TrimToLoop(Polyline(P(-1, 0), P(11, 0)), Polyline(P(10, -1), P(10, 11)),
                Polyline(P(11, 10), P(-1, 10)), Polyline(P(0, 11), P(0, -1)));

            Assert.Empty(Host.Errors(c));
            var loop = Host.All<Curve>(c, 0).Single();
            Assert.True(loop.IsClosed);
            Assert.Equal(40, loop.GetLength(), 9);
            var segments = Host.All<Curve>(c, 1);
            Assert.Equal(4, segments.Count);
            Assert.All(segments, s => Assert.Equal(10, s.GetLength(), 9));
        }

        [Fact]
        public void CurveTrimToLoop_PrunesDanglingPiecesAndKeepsLoops()
        {
            // A spur crossing a closed square: both spur pieces dangle and go, the square stays,
            // cut in two where the spur crossed it.
            var c = TrimToLoop(Polyline(P(0, 0), P(10, 0), P(10, 10), P(0, 10), P(0, 0)), Polyline(P(5, 1), P(5, -5)));
            Assert.Equal(40, Host.All<Curve>(c, 0).Single().GetLength(), 9);
            Assert.Equal(new[] { 5.0, 35 }, Host.All<Curve>(c, 1).Select(s => Math.Round(s.GetLength(), 9)).OrderBy(x => x));

            // A curve crossing itself: its loop stays (one piece starting and ending at the crossing),
            // the tails before and after the crossing go.
            c = TrimToLoop(Polyline(P(0, 0), P(10, 0), P(10, 10), P(5, 10), P(5, -5)));
            var loop = Host.All<Curve>(c, 0).Single();
            Assert.True(loop.IsClosed);
            Near(P(5, 0), loop.PointAtStart);
            Assert.Equal(30, loop.GetLength(), 9);
            Assert.Single(Host.All<Curve>(c, 1));
        }

        [Fact]
        public void RailProfile_RaisesAndTiltsOneClosedProfilePerValue()
        {
            var c = Rail(true, new[] { 0.18, 0.3 }, new[] { 0.025 });

            Assert.Empty(Host.Errors(c));
            var profiles = Host.All<Curve>(c, 0);
            Assert.Equal(2, profiles.Count);
            Assert.All(profiles, p => Assert.True(p.IsClosed));
            var boxes = profiles.Select(p => p.GetBoundingBox(true)).ToList();
            // Raised along Y in the profile's own XY plane.
            Assert.All(boxes, b => { Assert.Equal(0, b.Min.Z, 9); Assert.Equal(0, b.Max.Z, 9); });
            Assert.Equal(0.12, boxes[1].Min.Y - boxes[0].Min.Y, 9);
            // Turned by atan(1/40): the left foot, 75 mm out, drops below the rail bottom.
            Assert.True(boxes[0].Min.Y < 0.18 - 0.0015);
        }

        [Fact]
        public void RailProfile_ScalesTheProfileAndHeightByUnit()
        {
            var mm = Rail(false, new[] { 0.18 }, new[] { 0.0 });
            var m = Rail(true, new[] { 0.18 }, new[] { 0.0 });

            // 150 mm wide and 176 mm high, raised 180 mm; in metres the profile shrinks and the height stays.
            var box = Host.All<Curve>(mm, 0).Single().GetBoundingBox(true);
            Near(P(-75, 180), box.Min, 1e-6);
            Near(P(75, 356), box.Max, 1e-6);
            box = Host.All<Curve>(m, 0).Single().GetBoundingBox(true);
            Near(P(-0.075, 0.18), box.Min, 1e-9);
            Near(P(0.075, 0.356), box.Max, 1e-9);

            // The corners are filleted: at the foot's corner (75, 0) the vertices run round a 2 mm arc.
            var corner = Host.All<Curve>(mm, 0).Single().ToNurbsCurve().Points.Select(p => p.Location)
                .Where(p => p.DistanceTo(P(75, 180)) < 2.5).ToList();
            Assert.True(corner.Count > 3);
            Assert.All(corner, p => Assert.Equal(2, p.DistanceTo(P(73, 182)), 6));
        }
    }
}
