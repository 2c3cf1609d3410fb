// Shield-tunnel data jobs: JointData, PartsData, SegmentsData, and the public helpers PrintAll,
// JointData.ListToString and SegmentsData.ParseAngle.
using System;
using System.Collections.Generic;
using System.Linq;
using BrireMex.Tunnel_Shield;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace BrireMex.Tests.DataComponents
{
    public class TunnelDataTests
    {
        /// <summary>
        /// Converts degrees with RhinoMath so the expected angles are built the same way as the
        /// radian values the components report.
        /// </summary>
        static double Rad(double degrees) => RhinoMath.ToRadians(degrees);

        /// <summary>
        /// Compares element by element within 1e-9, because degree sums turned into radians rarely
        /// match exactly; the arrays must still be the same length.
        /// </summary>
        static void Close(IEnumerable<double> expected, IEnumerable<double> actual) =>
            Assert.Equal(expected.ToArray(), actual.ToArray(), (a, b) => Math.Abs(a - b) < 1e-9);

        [Fact]
        public void JointData_DefaultsGetLeadingRadialZero()
        {
            var c = new JointData();
            // With no inputs set, the component runs on its defaults and yields exactly one Joint.
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            var joint = Host.All<Joint>(c, 0).Single();
            // Twelve radial values whose first entry is 0, the same count as the circumferential
            // list checked next.
            Assert.Equal(new[] { 0, 5.0, 20, 5, 243.4, 4.6, 22.3, 3.1, 38, 3.6, 50, 5 }, joint.RadialOffset);
            Assert.Equal(12, joint.CircOffset.Count);
            Assert.Equal(10.0, joint.AxialOffset[0]);
            // Line endings are normalised so the expected text holds whether the output uses
            // "\r\n" or "\n".
            Assert.StartsWith("RadialOffset: [\n  => 0\n  => 5\n", Host.All<string>(c, 1).Single().Replace("\r\n", "\n"));
        }

        [Fact]
        public void JointData_RejectsMismatchedCounts()
        {
            var c = new JointData();
            Host.Set(c, 0, 1.0, 2.0);   // 2 + leading zero = 3
            Host.Set(c, 1, 1.0, 2.0, 3.0);
            Host.Set(c, 2, 1.0, 2.0);
            c.ComputeData();

            // The message reports each count, with the radial count given as the entered count
            // plus one. After the error, output 0 stays empty.
            Assert.Equal("Solution exception:三组数据数量必须一致（径向: 2 + 1 = 环向: 3 = 轴向: 2）", Host.Errors(c).Single());
            Assert.Empty(Host.All<object>(c, 0));
        }

        [Fact]
        public void JointData_ListToString_JoinsOrGivesEmpty()
        {
            // Null and an empty array both give an empty string rather than throwing.
            Assert.Equal("", JointData.ListToString(null));
            Assert.Equal("", JointData.ListToString(new double[0]));
            // Values are joined with ", " and printed without trailing zeros.
            Assert.Equal("1, 2.5", JointData.ListToString(new[] { 1, 2.5 }));
        }

        [Fact]
        public void PartsData_DefaultsPlaceBoltHolesHalfAPitchIn()
        {
            var c = new PartsData();
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            var parts = Host.All<Parts>(c, 0).Single();
            Assert.Equal(new object[] { 20, 9.0, 23.0, 50.0, 9.0, 5.0 },
                new object[] { parts.Count, parts.StartDegree, parts.InnerRadiusOfGasket, parts.OutterRadiusOfGasket, parts.ThicknessOfGasket, parts.FilletOfGasket });
            // Index 0 is the identity; the holes sit at 9°, 27°, ... 351°.
            Assert.Equal(21, parts.BoltHoleDegrees.Count);
            // Index 0 leaves the point unchanged. Hole i ≥ 1 sits at 9 + (i−1)·18 degrees, since
            // 20 holes give an 18° pitch: index 2 gives 27 and index 20 gives 9 + 19·18 = 351.
            foreach (var (index, degrees) in new[] { (0, 0.0), (2, 27.0), (20, 351.0) })
            {
                var p = new Point3d(1, 0, 0);
                p.Transform(parts.BoltHoleDegrees[index]);
                // Rotating the unit X point must land it on (cos, sin, 0), so each transform is a
                // rotation in the XY plane.
                Host.Near(new Point3d(Math.Cos(Rad(degrees)), Math.Sin(Rad(degrees)), 0), p);
            }
            Assert.Contains("StartDegree: 9", Host.All<string>(c, 1).Single());
        }

        [Theory]
        [InlineData(2, 23, 9, "栓孔数量应≥3且≤40！")]
        [InlineData(20, 0, 9, "半径应大于0！")]
        [InlineData(20, 23, 1, "厚度应＞1且≤20！")]
        public void PartsData_RejectsOutOfRange(int count, double innerRadius, double thickness, string error)
        {
            var c = new PartsData();
            Host.Set(c, 0, count);
            // Only one value per row breaks a rule. Outer radius 50 and the other defaults stay
            // valid, so exactly one error is expected.
            Host.Set(c, 1, new Interval(innerRadius, 50));
            Host.Set(c, 2, thickness);
            c.ComputeData();

            Assert.Equal(new[] { "Solution exception:" + error }, Host.Errors(c));
        }

        // Default {36, 54}: K = 36, then B = 54, four standard 54 blocks and B again.
        [Fact]
        public void SegmentsData_DefaultsExpandToRingWithSplitRadians()
        {
            var c = new SegmentsData();
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            var seg = Host.All<Segment>(c, 0).Single();
            // 36 + 6·54 = 360, so the ring closes.
            Assert.Equal(new[] { 36.0, 54, 54, 54, 54, 54, 54 }, seg.Degrees);
            Assert.Equal(new[] { "K", "L1", "B1", "B2", "B3", "B4", "L2" }, seg.Names);
            // IDs groups segment indices by kind: K at 0, the two L blocks at 1 and 6, and the B
            // blocks at 2 to 5.
            Assert.Equal(new[] { new[] { 0 }, new[] { 1, 6 }, new[] { 2, 3, 4, 5 } }, seg.IDs.Select(ids => ids.ToArray()));
            // Cumulative end angles less half of K.
            Close(new[] { Rad(18) }, seg.SplitRadians[0]);
            // Cumulative ends minus 18: L1 ends at 90 and gives 72; L2 ends at 360 and gives 342.
            Close(new[] { Rad(72), Rad(342) }, seg.SplitRadians[1]);
            // The B blocks end at 144, 198, 252 and 306, which less 18 gives 126 to 288.
            Close(new[] { 126.0, 180, 234, 288 }.Select(Rad), seg.SplitRadians[2]);
            // Each B block is rotated by a further 54°, its own width, starting from 0.
            Close(new[] { 0.0, 54, 108, 162 }.Select(Rad), seg.BRotationRadians);
            Assert.Equal(100, seg.Width);
            // Checks the default key joint angle of 12° to 12 decimal places.
            Assert.Equal(Rad(12), seg.KeyJointRadians, 12);
        }

        [Theory]
        [InlineData("15|37.5|45", "15,37.5,45,45,45,45,45,45,37.5", "K,L1,B1,B2,B3,B4,B5,B6,L2")]   // 45 tried second as the standard block
        [InlineData("120|120|120", "120,120,120", "K,L1,L2")]                                      // all equal; no B blocks
        [InlineData("54|54|36|54|54|54|54", "54,54,36,54,54,54,54", "B4,L2,K,L1,B1,B2,B3")]        // a full ring; names wrap around K
        public void SegmentsData_BuildsRingAndNamesFromK(string input, string degrees, string names)
        {
            var c = new SegmentsData();
            // The pipe-separated row becomes the component's list of angle strings.
            Host.Set(c, 0, input.Split('|'));
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            var seg = Host.All<Segment>(c, 0).Single();
            Assert.Equal(degrees.Split(',').Select(double.Parse), seg.Degrees);
            Assert.Equal(names.Split(','), seg.Names);
        }

        [Theory]
        [InlineData("30|54", 100, 12, "The sum of the angle values should be equal to 360°")]
        [InlineData("20|40|35", 100, 12, "无法通过试算校核匹配到标准块与邻接块。")]
        [InlineData("36|54", -501, 12, "Key joint width should ≤500mm!")]
        [InlineData("36|54", 100, 60, "Key joint degree should ≤50°")]
        public void SegmentsData_RejectsBadRingOrKeyJoint(string input, int width, double keyDegrees, string error)
        {
            var c = new SegmentsData();
            Host.Set(c, 0, input.Split('|'));
            Host.Set(c, 1, width);
            Host.Set(c, 2, keyDegrees);
            c.ComputeData();

            // StartsWith is used because the message may carry text after the listed part. Each
            // row trips only its own check.
            Assert.StartsWith("Solution exception:" + error, Host.Errors(c).Single());
            Assert.Empty(Host.All<object>(c, 0));
        }

        [Theory]
        [InlineData("12.5", 12.5)]
        [InlineData("58°22′7.2″", 58 + 22 / 60.0 + 7.2 / 3600)]
        [InlineData(" 30°15'36\" ", 30.26)]
        [InlineData("45°", 45)]
        [InlineData("  ", 0)]
        public void SegmentsData_ParseAngle_ReadsNumbersAndDms(string input, double expected)
        {
            // Checked to 9 decimals. For example, 30°15'36" = 30 + 15/60 + 36/3600 = 30.26. A
            // blank string reads as 0.
            Assert.Equal(expected, SegmentsData.ParseAngle(input), 9);
        }

        /// <summary>
        /// Sample covers the property kinds the printer handles: text, int, nested lists including
        /// an empty one, null, a struct with its own ToString, and a getter that throws.
        /// </summary>
        class Sample
        {
            public string Name => "ring";
            public int N => 3;
            public List<List<int>> Nested => new List<List<int>> { new List<int> { 1 }, new List<int>() };
            public object Missing => null;
            public Interval Span => new Interval(1, 2);
            public int Broken => throw new InvalidOperationException("boom");
        }

        [Fact]
        public void PrintAll_PrintProperties_NestsCollectionsAndSurvivesThrowingGetter()
        {
            string text = new PrintAll().PrintProperties(new Sample()).Replace("\r\n", "\n");
            // Only the text up to the first '(' is compared, since the failure note that follows
            // carries exception text. The throwing property's name is never printed.
            Assert.Equal("Name: ring\nN: 3\nNested: [\n  => [\n    => 1\n  ]\n  => [\n  空集合 ]\n]\nMissing: null\nSpan: 1,2\n无法读取 (", text.Substring(0, text.IndexOf('(') + 1));
            Assert.DoesNotContain("Broken", text);
        }

        [Fact]
        public void PrintAll_PrintDictionaries_NumbersEntriesAndFormatsValues()
        {
            var print = new PrintAll();
            Assert.Equal("无字典数据可打印", print.PrintDictionaries(null));
            // Strings are quoted, doubles are rounded to two places (12.3456 gives 12.35), ints
            // print as they are and bools get the unsupported marker. The null entry still gets a
            // numbered header followed by [null].
            var dicts = new List<Dictionary<string, object>> { new Dictionary<string, object> { ["s"] = "x", ["d"] = 12.3456, ["i"] = 3, ["b"] = true }, null };
            Assert.Equal("=== 布板数据 1 ===\n  s: \"x\"\n  d: 12.35\n  i: 3\n  b: [不支持的数据类型]\n\n=== 布板数据 2 ===\n  [null]\n",
                print.PrintDictionaries(dicts).Replace("\r\n", "\n"));
        }

        [Fact]
        public void PrintAll_ConvertToCsv_UnitesHeadersAndBlanksMissing()
        {
            var print = new PrintAll();
            // An empty list gives an empty string, not a header line.
            Assert.Equal("", print.ConvertToCsv(new List<Dictionary<string, object>>()));
            var dicts = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { ["a"] = 1, ["b"] = 2 }, null, new Dictionary<string, object> { ["b"] = 3, ["c"] = null },
            };
            // Headers are the union of keys in first-seen order (a, b, c). The null dictionary
            // adds no row. Missing keys and null values are left blank, so the third dictionary
            // gives ",3,".
            Assert.Equal("a,b,c\n1,2,\n,3,", print.ConvertToCsv(dicts).Replace("\r\n", "\n"));
        }
    }
}
