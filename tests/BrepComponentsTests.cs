// Brep, text and document jobs solved through ComputeData: autoLayout, SplitSrf and
// AdjustPointsElevation (Host, the test host, is in DataComponentsTests.cs).
using System;
using System.Globalization;
using System.Linq;
using BrireMex.Layout;
using BrireMex.Terrain;
using BrireMex.Tests.DataComponents;
using BrireMex.Topo;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace BrireMex.Tests.BrepComponents
{
    public class BrepComponentsTests
    {
        /// <summary>
        /// Axis-aligned box brep from its two opposite corners, (x, y, z) and (x + dx, y + dy, z +
        /// dz).
        /// </summary>
        private static Brep Box(double x, double y, double z, double dx, double dy, double dz) =>
            Brep.CreateFromBox(new Box(Plane.WorldXY, new[] { new Point3d(x, y, z), new Point3d(x + dx, y + dy, z + dz) }));

        /// <summary>
        /// Planar brep of the rectangle at Z 0, built at tolerance 0.001; only the first brep made
        /// is used.
        /// </summary>
        private static Brep Rectangle(double x0, double y0, double x1, double y1) =>
            Brep.CreatePlanarBreps(new[] { Polygon(new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0)) }, 0.001)[0];

        /// <summary>
        /// Closes the outline by repeating the first corner, so four corners give a five-point
        /// polyline.
        /// </summary>
        private static Curve Polygon(params Point3d[] corners) => new PolylineCurve(corners.Append(corners[0]));

        /// <summary>
        /// Text lying flat at (x, y, 0), its plane's normal along world Z.
        /// </summary>
        private static TextEntity Text(string value, double x, double y) =>
            new TextEntity { PlainText = value, Plane = new Plane(new Point3d(x, y, 0), Vector3d.ZAxis) };

        /// <summary>
        /// Only X and Y of the box corners are compared, so the Z of a piece does not affect the
        /// check.
        /// </summary>
        private static void NearBox(BoundingBox box, double x0, double y0, double x1, double y1)
        {
            Host.Near(new Point3d(x0, y0, 0), new Point3d(box.Min.X, box.Min.Y, 0));
            Host.Near(new Point3d(x1, y1, 0), new Point3d(box.Max.X, box.Max.Y, 0));
        }

        /// <summary>
        /// Input 2 is set only for a non-null label, so null leaves it at the component's default;
        /// input 1 is never set here.
        /// </summary>
        private static autoLayout Layout(object label, params Brep[] breps)
        {
            var c = new autoLayout();
            Host.Set(c, 0, breps);
            if (label != null) Host.Set(c, 2, label);
            c.ComputeData();
            return c;
        }

        [Fact]
        public void AutoLayout_LaysBrepsOnAGridWithLabelsUnderThem()
        {
            var c = Layout("Part-07", Box(5, 5, 5, 1, 1, 1), Box(-3, 2, 0, 2, 1, 1));
            Assert.Empty(Host.Errors(c));
            var breps = Host.All<Brep>(c, 0);
            var texts = Host.All<TextEntity>(c, 1);
            Assert.Equal(new[] { "Part-1", "Part-2" }, texts.Select(t => t.PlainText));
            // Each box keeps its 6 faces, and the areas 6 (1 x 1 x 1) and 10 (2 x (2 + 2 + 1) for
            // 2 x 1 x 1) show that the breps are moved but not scaled.
            Assert.Equal(new[] { 6, 6 }, breps.Select(b => b.Faces.Count));
            Assert.Equal(new[] { 6.0, 10.0 }, breps.Select(b => b.GetArea()));
            // The largest extent is 2: cells 6 apart, text 0.2 high, 0.04 under the brep's middle.
            Host.Near(Point3d.Origin, breps[0].GetBoundingBox(true).Min);
            Host.Near(new Point3d(6, 0, 0), breps[1].GetBoundingBox(true).Min);
            Assert.Equal(0.2, texts[0].TextHeight, 9);
            // The second box is 2 wide in X, so its label is expected centred under it at (6 + 1,
            // -0.04).
            Host.Near(new Point3d(6 + breps[1].GetBoundingBox(true).Diagonal.X / 2, -0.04, 0), texts[1].Plane.Origin);
        }

        [Fact]
        public void AutoLayout_WrapsRowsAfterCeilSqrtOfOneAndAHalfCount()
        {
            // 4 breps: ceil(sqrt(6)) = 3 columns, so the fourth starts the second row.
            var c = Layout(null, Box(0, 0, 0, 1, 1, 1), Box(0, 0, 0, 1, 1, 1), Box(0, 0, 0, 1, 1, 1), Box(0, 0, 0, 1, 1, 1));
            var mins = Host.All<Brep>(c, 0).Select(b => b.GetBoundingBox(true).Min).ToList();
            // With a largest extent of 1 the cells are 3 apart: the third brep sits at X 6 and the
            // fourth wraps to the next row at Y 3.
            Host.Near(new Point3d(6, 0, 0), mins[2]);
            Host.Near(new Point3d(0, 3, 0), mins[3]);
        }

        /// <summary>
        /// A label with no trailing digits, such as "Seg", gets the number appended; with no label
        /// the texts are expected to read Part_1, Part_2.
        /// </summary>
        [Theory]
        [InlineData("Seg", "Seg1", "Seg2")]
        [InlineData(null, "Part_1", "Part_2")]
        public void AutoLayout_ReplacesTrailingDigitsOrAppendsTheNumber(string label, string first, string second)
        {
            var c = Layout(label, Box(0, 0, 0, 1, 1, 1), Box(0, 0, 0, 1, 1, 1));
            Assert.Equal(new[] { first, second }, Host.All<TextEntity>(c, 1).Select(t => t.PlainText));
        }

        [Fact]
        public void AutoLayout_AddsItsOneToOneStyleOnceAndReusesIt()
        {
            // Two runs on the shared active document with boxes of different size: both texts
            // point at the same style, which keeps scale 1 and text height 0.5 whatever the box
            // size.
            var first = Host.All<TextEntity>(Layout("A", Box(0, 0, 0, 1, 1, 1)), 1)[0];
            var second = Host.All<TextEntity>(Layout("A", Box(0, 0, 0, 5, 1, 1)), 1)[0];
            var style = RhinoDoc.ActiveDoc.DimStyles.FindName("STAP_1To1");
            Assert.Equal(style.Id, first.DimensionStyleId);
            Assert.Equal(style.Id, second.DimensionStyleId);
            Assert.Equal(1.0, style.DimensionScale);
            Assert.Equal(0.5, style.TextHeight, 9);
        }

        [Fact]
        public void SplitSrf_SplitsAtCurveCrossingsAndShrinksEachPiece()
        {
            var c = new SplitSrf();
            Host.Set(c, 0, Rectangle(0, 0, 10, 5));
            // A vertical cut at X 4 and a horizontal one at Y 2, both overshooting the 10 x 5
            // rectangle, give four pieces.
            Host.Set(c, 1, new PolylineCurve(new[] { new Point3d(4, -1, 0), new Point3d(4, 6, 0) }), new PolylineCurve(new[] { new Point3d(-1, 2, 0), new Point3d(11, 2, 0) }));
            Host.Set(c, 2, 0.5);
            c.ComputeData();
            Assert.Empty(Host.Errors(c));
            // Min.X is rounded to 6 places so pieces sharing a left edge tie despite rounding
            // noise and are ordered by Min.Y.
            var boxes = Host.All<Surface>(c, 0).Select(s => s.GetBoundingBox(true)).OrderBy(b => Math.Round(b.Min.X, 6)).ThenBy(b => b.Min.Y).ToList();
            Assert.Equal(4, boxes.Count);
            // The piece [0, 4] x [0, 2] inset by 0.5 on every side becomes [0.5, 3.5] x [0.5,
            // 1.5].
            NearBox(boxes[0], 0.5, 0.5, 3.5, 1.5);
            NearBox(boxes[1], 0.5, 2.5, 3.5, 4.5);
            NearBox(boxes[2], 4.5, 0.5, 9.5, 1.5);
            NearBox(boxes[3], 4.5, 2.5, 9.5, 4.5);
        }

        [Fact]
        public void SplitSrf_PointsSplitTheBrepOfTheirBranchAndABrepWithNoBranchStaysWhole()
        {
            var c = new SplitSrf();
            Host.Set(c, 0, Rectangle(0, 0, 10, 5), Rectangle(20, 0, 24, 2));
            // A point above the face and its near twin (within 10 x the tolerance) give one split.
            Host.Set(c, 1, new Point3d(4, 2, 7), new Point3d(4, 2.005, 0));
            Host.Set(c, 2, 0.25);
            c.ComputeData();
            // One output branch per input brep, {0} and {1}, though the points only split the
            // first.
            Assert.Equal(new[] { "{0}", "{1}" }, Host.Paths(c, 0));
            Assert.Equal(4, Host.Branch<Surface>(c, 0, 0).Count);
            // The second rectangle [20, 24] x [0, 2], not split, is still inset by 0.25.
            NearBox(Host.Branch<Surface>(c, 0, 1).Single().GetBoundingBox(true), 20.25, 0.25, 23.75, 1.75);
        }

        [Fact]
        public void AdjustPointsElevation_TakesTheZOfTheNearestNumericText()
        {
            var doc = RhinoDoc.ActiveDoc;
            var block = doc.InstanceDefinitions[doc.InstanceDefinitions.Add("mark", "", new Point3d(1, 1, 0), new GeometryBase[] { new Point(new Point3d(2, 1, 0)) })];
            // A block nested in a block: the inner definition's point moves by both transforms.
            var inner = doc.InstanceDefinitions[doc.InstanceDefinitions.Add("inner", "", Point3d.Origin, new GeometryBase[] { new Point(new Point3d(1, 1, 0)) })];
            var outer = doc.InstanceDefinitions[doc.InstanceDefinitions.Add("outer", "", Point3d.Origin,
                new GeometryBase[] { new InstanceReferenceGeometry(inner.Id, Transform.Translation(new Vector3d(10, 0, 0))) })];
            var c = new AdjustPointsElevation();
            Host.Set(c, 0,
                new Point3d(1, 1, 50),
                Polygon(new Point3d(98, 0, 0), new Point3d(102, 0, 0), new Point3d(102, 2, 0), new Point3d(98, 2, 0)),
                new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 2, 0) }),
                Box(96, -2, 0, 2, 2, 2),
                Hatch.Create(Polygon(new Point3d(0, 4, 0), new Point3d(2, 4, 0), new Point3d(2, 6, 0)), 0, 0, 1, 0.001)[0],
                new InstanceReferenceGeometry(block.Id, Transform.Translation(new Vector3d(90, 0, 0))),
                new InstanceReferenceGeometry(outer.Id, Transform.Translation(new Vector3d(0, 5, 0))));
            // "abc" sits exactly on the first point but is not a number, so the text "10" at the
            // origin is expected to be used instead.
            Host.Set(c, 1, Text("10", 0, 0), Text("abc", 1, 1), Text("20.5", 100, 0), Text("7", 11, 7));
            // Labels keep their decimal point on a machine whose locale writes a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The culture is restored in finally, so a throw in ComputeData cannot leave later
            // tests running under de-DE.
            try { c.ComputeData(); } finally { CultureInfo.CurrentCulture = culture; }
            Assert.Empty(Host.Errors(c));
            var points = Host.Branch<Point3d>(c, 0, 0);
            Assert.Equal(7, points.Count);
            Host.Near(new Point3d(1, 1, 10), points[0]);
            // Each expected XY is the centre of the object's bounding box, e.g. the 98 to 102 by 0
            // to 2 outline gives (100, 1), nearest to the text "20.5" at (100, 0).
            Host.Near(new Point3d(100, 1, 20.5), points[1]);
            Host.Near(new Point3d(2, 1, 10), points[2]);
            Host.Near(new Point3d(97, -1, 20.5), points[3]);
            Host.Near(new Point3d(1, 5, 10), points[4]);
            // The block's point (2, 1) is taken relative to the base point (1, 1), giving (1, 0),
            // then moved by 90 in X to (91, 0).
            Host.Near(new Point3d(91, 0, 20.5), points[5]);
            // The inner point (1, 1) moves by 10 in X in the outer definition and 5 in Y in the
            // instance, giving (11, 6), 1 from the text "7".
            Host.Near(new Point3d(11, 6, 7), points[6]);
        }

        [Fact]
        public void AdjustPointsElevation_DropsDuplicatesWithinABranchOnly()
        {
            var c = new AdjustPointsElevation();
            Host.SetAt(c, 0, new GH_Path(0), new Point3d(1, 1, 0), new Point3d(1, 1, 9), new Point3d(1.0005, 1, 0), new Point3d(1.01, 1, 0));
            Host.SetAt(c, 0, new GH_Path(1), new Point3d(1, 1, 0));
            Host.Set(c, 1, Text("7", 0, 0));
            c.ComputeData();
            // The first three points lie within 0.0005 of each other in XY and collapse to one
            // despite the 9 in Z; (1.01, 1) stays, leaving 2.
            Assert.Equal(2, Host.Branch<Point3d>(c, 0, 0).Count);
            // The same point in branch {1} is kept, so duplicates are culled per branch, and it
            // takes Z 7.
            Host.Near(new Point3d(1, 1, 7), Host.Branch<Point3d>(c, 0, 1).Single());
        }

        [Fact]
        public void AdjustPointsElevation_WarnsWithoutNumericText()
        {
            var c = new AdjustPointsElevation();
            Host.Set(c, 0, new Point3d(1, 1, 0));
            Host.Set(c, 1, Text("12 m", 0, 0));
            c.ComputeData();
            Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            // "12 m" is not read as a number, so the only text fails: one warning and no output
            // branch at all.
            Assert.Empty(c.Params.Output[0].VolatileData.Paths);
        }
    }
}
