// Tracklaying data jobs: TypeData, AvoidanceData, BrokenChainage and TrackslabLaying, wired to each
// other as on the canvas, and the DictionaryPrinter helper.
using System.Collections.Generic;
using System.Linq;
using BrireMex.Tracklaying;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace BrireMex.Tests.DataComponents
{
    public class TracklayingTests
    {
        static List<Dictionary<string, object>> Dicts(GH_Component c, int output = 0) => Host.All<Dictionary<string, object>>(c, output);

        static TypeData Types(string[] codes, double[] lengths, Interval[] ranges)
        {
            var c = new TypeData();
            Host.Set(c, 0, codes);
            Host.Set(c, 1, lengths.Cast<object>().ToArray());
            Host.Set(c, 2, ranges.Cast<object>().ToArray());
            c.ComputeData();
            return c;
        }

        [Fact]
        public void TypeData_AppliesEachCodesLengthAndGapRules()
        {
            var range = new Interval(0.05, 0.12);
            // Six codes, four lengths and ranges: the last two fall back to 0 and [0,0].
            var c = Types(new[] { "00", "01", "02", "03", "10", "1x" }, new[] { 10.0, 5, 5, 17 }, new[] { range, range, range, range });

            Assert.Empty(Host.Errors(c));
            var d = Dicts(c);
            Assert.Equal(new[] { "现浇段", "结构变形缝", "人防门", "联络通道", "过轨管线", "未知" }, d.Select(x => (string)x["TypeName"]));
            Assert.Equal(new[] { false, false, false, false, true, true }, d.Select(x => (bool)x["CanCross"]));
            Assert.Equal(new[] { 10.0, 0, 0, 17, 0, 0 }, d.Select(x => (double)x["Length"]));
            Assert.Equal(new[] { "0,0", "0.05,0.12", "0.05,0.12", "0.05,0.12", "0,0", "0,0" }, d.Select(x => x["RangeOfGap"].ToString()));
            Assert.Equal("{TypeCode: 00, CanCross: False, TypeName: 现浇段, Length: 10, RangeOfGap: 0,0}", Host.All<string>(c, 1)[0]);
        }

        [Fact]
        public void DictionaryPrinter_PrintsPairsOrNull()
        {
            Assert.Equal("Null Dictionary", TypeData.DictionaryPrinter.Print(null));
            Assert.Equal("{a: 1.5, b: True}", TypeData.DictionaryPrinter.Print(new Dictionary<string, object> { ["a"] = 1.5, ["b"] = true }));
        }

        [Fact]
        public void AvoidanceData_MarksStationsFromWiredTypeData()
        {
            var types = Types(new[] { "00", "01" }, new[] { 20.0, 0 }, new[] { new Interval(0, 0), new Interval(0.05, 0.12) });
            var c = new AvoidanceData();
            Host.Set(c, 0, 100.0, 60.0, 70.0);   // the third station has no type data: no output
            Host.Set(c, 1, "00", "01", "02");
            Host.Wire(types, 0, c, 2);
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            var d = Dicts(c);
            Assert.Equal(new[] { "里程90.000至里程110.000为：现浇段", "里程60.000处为：结构变形缝" }, d.Select(x => (string)x["Mark"]));
            Assert.Equal(new[] { 100.0, 60.0 }, d.Select(x => (double)x["STA"]));
            Assert.Equal("0.05,0.12", d[1]["RangeOfGap"].ToString());
            Assert.DoesNotContain("STA", Dicts(types)[0].Keys);   // the wired dictionaries are copied
            Assert.Equal(2, Host.All<string>(c, 1).Count);
        }

        [Fact]
        public void BrokenChainage_SignsTheBreakAndDefaultsNewToOld()
        {
            var c = new BrokenChainage();
            Host.Set(c, 0, 1000.0, 2000.0, 3000.0);
            Host.Set(c, 1, 1005.0, 1999.5);
            c.ComputeData();

            var d = Dicts(c);
            Assert.Equal(new[] { 5.0, -0.5, 0.0 }, d.Select(x => (double)x["BrokenChainage"]));
            Assert.Equal(new[] { "长链5.0000, 里程1000=里程1005", "短链0.5000, 里程2000=里程1999.5", "短链0.0000, 里程3000=里程3000" },
                d.Select(x => (string)x["Mark"]));
        }

        static TrackslabLaying Lay(Interval stas, double gap, GH_Component avoid = null, GH_Component broken = null)
        {
            var c = new TrackslabLaying();
            Host.Set(c, 0, stas);
            Host.Set(c, 1, gap);
            Host.Set(c, 2, 4.95, 5.6);
            if (avoid != null) Host.Wire(avoid, 0, c, 3);
            if (broken != null) Host.Wire(broken, 0, c, 4);
            c.ComputeData();
            Assert.Empty(Host.Errors(c));
            return c;
        }

        static void Slab(Dictionary<string, object> d, int index, double start, double end, double front, double back, double length)
        {
            Assert.Equal(index, d["Index"]);
            Assert.Equal(new object[] { start, end, front, back, length }, new[] { d["StartSTA"], d["EndSTA"], d["FrontGap"], d["BackGap"], d["Length"] });
        }

        // 20.03 takes four 4.95 slabs with 0.05 gaps (20.00) plus three 0.01 widenings spread over the
        // interior gaps; the ends keep half a gap.
        [Fact]
        public void TrackslabLaying_FillsIntervalAndSpreadsAdjustment()
        {
            var c = Lay(new Interval(0, 20.03), 0.05);

            var d = Dicts(c);
            Assert.Equal(4, d.Count);
            Slab(d[0], 1, 0.025, 4.975, 0.025, 0.06, 4.95);
            Slab(d[1], 2, 5.035, 9.985, 0.06, 0.06, 4.95);
            Slab(d[3], 4, 15.055, 20.005, 0.06, 0.025, 4.95);
            Assert.Equal(new[] { "区间[0.0000 - 20.0300] | 板缝极值:[0.0600, 0.0600] | 调缝:3次 | 4.95m:4块" }, Host.All<string>(c, 1));
            var table = Host.All<string>(c, 2);
            Assert.Equal("Index,StartSTAofSlab,EndSTAofSlab,FrontGap,BackGap,LengthOfSlab,Mark", table[0]);
            Assert.Equal("1,0.0250,4.9750,0.0250,0.0600,4.9500,", table[1]);
            Assert.Equal(5, table.Count);
            // A count of ten keeps its entry in the summary; only zero counts are left out.
            Assert.EndsWith("调缝:0次 | 4.95m:10块", Host.All<string>(Lay(new Interval(0, 50), 0.05), 1)[0]);
        }

        // A structural joint (01) at STA 10 allows gaps of 0.05-0.06 on either side; a crossing
        // pipeline (10) at 12 only marks; a cast-in-place section (00) covers 20.02-25.02.
        [Fact]
        public void TrackslabLaying_SplitsAtAvoidancesWithinGapLimits()
        {
            var types = Types(new[] { "01", "10", "00" }, new[] { 0.0, 0, 5 },
                new[] { new Interval(0.05, 0.06), new Interval(0, 0), new Interval(0, 0) });
            var avoid = new AvoidanceData();
            Host.Set(avoid, 0, 10.0, 12.0, 22.52);
            Host.Set(avoid, 1, "01", "10", "00");
            Host.Wire(types, 0, avoid, 2);
            avoid.ComputeData();

            var c = Lay(new Interval(0, 30.05), 0.08, avoid);

            // [0,10]: two slabs would need an interior gap of 0.04 < 0.05, so it stays empty.
            // [10,20.02]: the design gap is cut to the joint's 0.06 and fits exactly.
            // [20.02,25.02] is the cast-in-place section; [25.02,30.05] takes one slab at gap 0.08.
            var d = Dicts(c);
            Assert.Equal(3, d.Count);
            Slab(d[0], 1, 10.03, 14.98, 0.03, 0.06, 4.95);
            Slab(d[1], 2, 15.04, 19.99, 0.06, 5.07, 4.95);
            Slab(d[2], 3, 25.06, 30.01, 5.07, 0.04, 4.95);
            Assert.Equal("里程12.000处为：过轨管线", d[0]["Mark"]);
            // The section's start lies in slab 2's back gap and its end in slab 3's front gap.
            Assert.Equal("里程20.020至里程25.020为：现浇段", d[1]["Mark"]);
            Assert.Equal("里程20.020至里程25.020为：现浇段", d[2]["Mark"]);
            Assert.Equal(new[]
            {
                "区间[10.0000 - 20.0200] | 板缝极值:[0.0600, 0.0600] | 调缝:0次 | 4.95m:2块",
                "区间[25.0200 - 30.0500] | 板缝极值:[0.0800, 0.0800] | 调缝:0次 | 4.95m:1块",
            }, Host.All<string>(c, 1));
        }

        // A long chain of 0.2 at STA 7 adds 0.2 of track: the slab over it ends 0.2 short in stationing.
        [Fact]
        public void TrackslabLaying_ShortensSlabOverBrokenChainage()
        {
            var broken = new BrokenChainage();
            Host.Set(broken, 0, 7.0);
            Host.Set(broken, 1, 7.2);
            broken.ComputeData();

            var c = Lay(new Interval(0, 19.83), 0.05, broken: broken);

            var d = Dicts(c);
            Assert.Equal(4, d.Count);
            Slab(d[1], 2, 5.035, 9.785, 0.06, 0.06, 4.95);
            Slab(d[3], 4, 14.855, 19.805, 0.06, 0.025, 4.95);
            Assert.Equal("长链0.2000, 里程7=里程7.2", d[1]["Mark"]);
            Assert.EndsWith("4.95m:4块 | 包含断链:1处", Host.All<string>(c, 1).Single());
        }
    }
}
