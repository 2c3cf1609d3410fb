/*
 * Tests a shield-tunnel ring built in two stages. First BasicData, SegmentsData, JointData,
 * HolesData and PartsData are each solved alone. The first item of each one's output 0 then
 * becomes the matching input of ShieldSegments. The ring's outputs are read back: segment Breps
 * grouped by branch, and per-hole corner points, vectors, curves and Breps. Positions are checked
 * in the ring's local frame through Plane.RemapToPlaneSpace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrireMex.Tests.DataComponents;
using BrireMex.Tunnel_Shield;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

public class ShieldSegmentsTests
{
    /// <summary>
    /// R holds 11 offsets between the 12 levels that C and A describe; level i adds R[i - 1]. The
    /// offsets sum to 400. Tests that use JointData's defaults compare against these arrays, so the
    /// arrays must match those defaults.
    /// </summary>
    static readonly double[] R = { 5.0, 20, 5.0, 243.4, 4.6, 22.3, 3.1, 38, 3.6, 50.0, 5.0 };
    static readonly double[] C = { 10, 5.0, 6.5, 0.5, 0.5, 3.5, 4, 14, 14, 2, 3, 8 };
    static readonly double[] A = { 10, 5.0, 7.0, 0.0, 0.0, 4, 4, 14, 14, 2, 3, 8 };
    /// <summary>
    /// The X axis is world Z and the Y axis is world X, so the normal is Z × X = world +Y. The
    /// ring's axis therefore runs along +Y from (100, 200, 300).
    /// </summary>
    static readonly Plane Tilted = new Plane(new Point3d(100, 200, 300), new Vector3d(0, 0, 1), new Vector3d(1, 0, 0));

    // Input i takes inputs[i] (a list or array gives several items; null keeps the default), then solves.
    static GH_Component Solve(GH_Component comp, params object[] inputs)
    {
        for (int i = 0; i < inputs.Length; i++)
        {
            if (inputs[i] == null) continue;
            // Arrays count as IList and are spread out, so R goes in as 11 items. A Plane or
            // number is not an IList and goes in as one item.
            var items = inputs[i] is IList list ? list.Cast<object>().ToList() : new List<object> { inputs[i] };
            // Every item lands on path {0}. A null input is skipped, so that input keeps its
            // default.
            for (int k = 0; k < items.Count; k++) comp.Params.Input[i].AddVolatileData(new GH_Path(0), k, items[k]);
        }
        comp.ComputeData();
        return comp;
    }

    /// <summary>
    /// First throws if output 0 is empty, so a data component that failed stops the chain here.
    /// </summary>
    static object Data(GH_Component comp) => comp.Params.Output[0].VolatileData.AllData(true).First();

    static GH_Component Ring(object[] basic = null, object[] segments = null, object[] joint = null, object[] holes = null)
    {
        var data = new GH_Component[] { new BasicData(), new SegmentsData(), new JointData(), new HolesData(), new PartsData() };
        var inputs = new[] { basic, segments, joint, holes, null };
        // Each array is spread over its component's inputs in order. So basic: { null, null, 450 }
        // sets only input 2, and an absent array leaves every input at its default. PartsData
        // always runs on defaults. The five packed results feed ShieldSegments' inputs 0 to 4 in
        // this order.
        return Solve(new ShieldSegments(), data.Select((c, i) => Data(Solve(c, inputs[i] ?? new object[0]))).ToArray());
    }

    static List<T> Out<T>(GH_Component comp, int output, GH_Path path = null) where T : IGH_Goo
    {
        var tree = comp.Params.Output[output].VolatileData;
        // Unlike Host.All, this keeps the goo wrappers, so T is a goo type such as GH_Brep.
        return (path == null ? tree.AllData(true) : tree.get_Branch(path).Cast<IGH_Goo>()).Cast<T>().ToList();
    }

    // The Brep's vertices in the ring's own coordinates (x, y in the ring plane, z along the axis).
    static List<Point3d> Local(GH_Brep brep, Plane plane) => brep.Value.Edges
        .SelectMany(e => new[] { e.PointAtStart, e.PointAtEnd })
        .Select(p => { plane.RemapToPlaneSpace(p, out Point3d local); return local; }).ToList();

    /// <summary>
    /// Distance from the local z axis, which is the ring's axis.
    /// </summary>
    static double Radius(Point3d p) => Math.Sqrt(p.X * p.X + p.Y * p.Y);

    // The first and last angle of the points, counter-clockwise from +Y.
    static (double Start, double End) Span(IEnumerable<Point3d> points)
    {
        // Math.Atan2(-x, y) is 0 at +Y and grows counter-clockwise; for example, (-1, 0) gives
        // π/2.
        var angles = points.Select(p => Math.Atan2(-p.X, p.Y)).ToList();
        // IEEERemainder brings each difference from the first angle into [-π, π], so a set of
        // points crossing the ±π seam still gives one unbroken span.
        var relative = angles.Select(a => Math.IEEERemainder(a - angles[0], 2 * Math.PI)).ToList();
        return (angles[0] + relative.Min(), angles[0] + relative.Max());
    }

    [Fact]
    public void DefaultDataGiveSevenSolidSegmentsAndTwentyHoles()
    {
        var ring = Ring();
        Assert.Empty(Host.Errors(ring));
        // Branches {0}, {1} and {2} hold 1, 2 and 4 segments, seven in all. Eighty points are four
        // hand-hole corners for each of the 20 holes.
        Assert.Equal(new[] { 1, 2, 4 }, new[] { 0, 1, 2 }.Select(g => Out<GH_Brep>(ring, 0, new GH_Path(g)).Count));
        Assert.All(Out<GH_Brep>(ring, 0), b => Assert.True(b.Value.IsSolid));
        Assert.Equal(20, Out<GH_Curve>(ring, 4).Count(c => c.Value.IsClosed));
        Assert.Equal(20, Out<GH_Vector>(ring, 3).Count);
        Assert.Equal(80, Out<GH_Point>(ring, 2).Count);
        Assert.Equal(20, Out<GH_Brep>(ring, 5).Count(b => b.Value.IsSolid));
    }

    [Fact]
    public void BasicDataPacksItsInputsAndRejectsANonPositiveSize()
    {
        // Inputs in order are plane, inner radius, thickness and width.
        var comp = Solve(new BasicData(), Tilted, 3000, 350, 1200);
        var basic = (Basic)((IGH_Goo)Data(comp)).ScriptVariable();
        Assert.Equal((Tilted.Origin, 3000, 350, 1200), (basic.BasePlane.Origin, basic.InnerRadius, basic.Thickness, basic.Width));
        Assert.Contains("Thickness: 350", Out<GH_String>(comp, 1)[0].Value);
        // Input 0 is null and keeps its default plane; an inner radius of 0 gives an error.
        Assert.NotEmpty(Host.Errors(Solve(new BasicData(), null, 0)));
    }

    [Fact]
    public void HolesDataPacksItsInputsAndRejectsANonPositiveSize()
    {
        // Only the first two inputs are set; the other three values come out as the defaults 300,
        // 150 and 150.
        var comp = Solve(new HolesData(), 30.0, 100.0);
        var holes = (Holes)((IGH_Goo)Data(comp)).ScriptVariable();
        Assert.Equal(new[] { 30.0, 100, 300, 150, 150 }, new[] { holes.BoltDiameter, holes.BoltDistance, holes.HandholeLength, holes.HandholeWidth, holes.HandholeDepth });
        Assert.Contains("HandholeDepth: 150", Out<GH_String>(comp, 1)[0].Value);
        Assert.NotEmpty(Host.Errors(Solve(new HolesData(), null, null, null, -1.0)));
    }

    // With no circumferential offsets the segments meet joint to joint, at the front face (where
    // K's joints are turned) as at the back face: their spans cover 360° with no overlap.
    [Fact]
    public void SegmentsCloseTheRingAtFrontAndBackFaces()
    {
        // An all-zero C removes the circumferential offsets.
        var ring = Ring(joint: new object[] { R, new double[12], A });
        Assert.Empty(Host.Errors(ring));
        foreach (bool front in new[] { true, false })
        {
            var spans = Out<GH_Brep>(ring, 0).Select(b =>
            {
                // Vertices within 1e-6 of radius 2750 lie on the inner face. The lowest z among
                // them marks the front face, the highest the back.
                var inner = Local(b, Plane.WorldXY).Where(p => Math.Abs(Radius(p) - 2750) < 1e-6).ToList();
                double z = front ? inner.Min(p => p.Z) : inner.Max(p => p.Z);
                return Span(inner.Where(p => Math.Abs(p.Z - z) < 1e-6));
            }).ToList();
            Assert.Equal(2 * Math.PI, spans.Sum(s => s.End - s.Start), 9);
            // Every end meets some start modulo 2π. With the spans summing to 2π, that means there
            // is no gap and no overlap.
            Assert.All(spans, s => Assert.Contains(spans, t => Math.Abs(Math.IEEERemainder(s.End - t.Start, 2 * Math.PI)) < 1e-9));
            // The key segment spans π/5 at the back. At the front it is narrower by 2·(100 −
            // 10)·tan(12°)/2750 ≈ 0.0139 rad.
            double key = Math.PI / 5 - (front ? 2 * (100 - A[0]) * Math.Tan(Math.PI / 15) / 2750 : 0);
            Assert.Equal(key, spans[0].End - spans[0].Start, 9);
        }
    }

    // Level i of a B segment lies at the inner radius plus the radial offsets up to i, its ring
    // faces set back by A[i] and its back-face span by C[i] of arc at each end.
    [Fact]
    public void JointLevelsFollowTheOffsetsOnTheBasePlane()
    {
        var ring = Ring(basic: new object[] { Tilted });
        // Rounding radii to 6 decimals merges the repeated edge endpoints into one group per
        // level.
        var levels = Local(Out<GH_Brep>(ring, 0, new GH_Path(2))[0], Tilted).GroupBy(p => Math.Round(Radius(p), 6)).OrderBy(g => g.Key).ToList();
        Assert.Equal(12, levels.Count);
        double radius = 2750;
        for (int i = 0; i < 12; i++)
        {
            // Level 1 is at 2755, level 2 at 2775, level 3 at 2780.
            radius += i == 0 ? 0 : R[i - 1];
            Assert.Equal(radius, levels[i].Key, 6);
            Assert.Equal((A[i], 1500 - A[i]), (Math.Round(levels[i].Min(p => p.Z), 9), Math.Round(levels[i].Max(p => p.Z), 9)));
            var (start, end) = Span(levels[i].Where(p => Math.Abs(p.Z - 1500 + A[i]) < 1e-6));
            // For level 0 this is 0.3π − 20/2750 ≈ 0.9352 rad.
            Assert.Equal(0.3 * Math.PI - 2 * C[i] / radius, end - start, 9);
        }
    }

    // Hole i sits at the crown turned by Parts' 9° + 18°·(i − 1), carried onto the base plane;
    // its hand hole opens on the inner face and its pocket is a box HandholeDepth deep.
    [Fact]
    public void HolesSitAtTheBoltAnglesOnTheBasePlane()
    {
        var ring = Ring(basic: new object[] { Tilted });
        for (int i = 0; i < 20; i++)
        {
            // Counted from 0, hole 0 is at 9° and hole 19 at 351°.
            double angle = Math.PI / 20 + i * Math.PI / 10;
            var path = new GH_Path(i);
            // The centre is on the front face (local z 0) at radius 2870, in Span's angle
            // convention.
            Point3d centre = Tilted.PointAt(-2870 * Math.Sin(angle), 2870 * Math.Cos(angle), 0);
            Assert.All(Out<GH_Curve>(ring, 4, path)[0].Value.ToNurbsCurve().Points, p => Assert.Equal(18, p.Location.DistanceTo(centre), 9));
            // The vector must equal the unit radial direction at that angle, carried onto Tilted's
            // axes.
            Assert.Equal(0, Tilted.Origin.DistanceTo(Tilted.PointAt(-Math.Sin(angle), Math.Cos(angle), 0) - Out<GH_Vector>(ring, 3, path)[0].Value), 9);
            var corners = Out<GH_Point>(ring, 2, path).Select(p => { Tilted.RemapToPlaneSpace(p.Value, out Point3d l); return l; }).ToList();
            Assert.Equal(new[] { 0.0, 0, 300, 300 }, corners.Select(p => Math.Round(p.Z, 9)));
            Assert.All(corners, p => Assert.Equal(2750, Radius(p), 9));
            Assert.Equal(0, Math.IEEERemainder((Span(corners).Start + Span(corners).End) / 2 - angle, 2 * Math.PI), 9);
            // This is the chord of an arc of length 150 at radius 2750, about 149.98. The pocket's
            // expected area is that of a box w × 300 × 150.
            double w = 2 * 2750 * Math.Sin(75.0 / 2750);
            Assert.Equal(2 * (w * 300 + w * 150 + 300 * 150), Out<GH_Brep>(ring, 5, path)[0].Value.GetArea(), 6);
        }
    }

    [Fact]
    public void ThicknessKeyJointAndSegmentCountChecksGiveErrors()
    {
        // Each check looks only for a fragment of its message.
        Assert.Contains(Host.Errors(Ring(segments: new object[] { new[] { "18", "18", "18" } })), e => e.Contains("＜20"));
        // R's offsets sum to 400; a thickness of 450 draws this error.
        Assert.Contains(Host.Errors(Ring(basic: new object[] { null, null, 450 })), e => e.Contains("径向偏移值之和"));
        // Input 2 of SegmentsData at 60 gives an error, while 45 gives none.
        Assert.Contains(Host.Errors(Solve(new SegmentsData(), null, null, 60.0)), e => e.Contains("50°"));
        Assert.Empty(Host.Errors(Solve(new SegmentsData(), null, null, 45.0)));
    }
}
