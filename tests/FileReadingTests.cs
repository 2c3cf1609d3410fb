// The file readers TracklayingData and ExcelToAxis on tests/data: tracklaying.xlsx (sheets "slabs",
// "noZSTA", "axis"), blank_rows.xlsx (one slab, then two blank rows), axis.csv and no_z.csv.
using System;
using System.Collections.Generic;
using System.Linq;
using BrireMex.Data;
using BrireMex.Topo;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace BrireMex.Tests.DataComponents
{
    /// <summary>Runs a class's tests by method name. ExcelDataReader needs the code-page encodings,
    /// which TracklayingData registers for the whole process, so ExcelToAxis must read its .xlsx
    /// before any TracklayingData test runs to show whether it can read one on its own.</summary>
    public class ByMethodName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }

    [TestCaseOrderer("BrireMex.Tests.DataComponents.ByMethodName", "BrireMex.Tests")]
    public class FileReadingTests
    {
        // Sheet "slabs": three slabs along +X, left corners at y = 1.275 and right at -1.275 (2.55 wide):
        // 0-4.95, 5.03-10.63 (0.08 gap), then 30-36 after a 19.37 break. Header "zsta " is normalized.
        [Fact]
        public void TracklayingData_ReadsSlabsAndOneCurvePerRailBlock()
        {
            var c = new TracklayingData();
            Host.Set(c, 0, Host.Data("tracklaying.xlsx"));
            Host.Set(c, 2, 4.95, 5.6);
            Host.Set(c, 3, Curve.CreateInterpolatedCurve(new[] { new Point3d(0, 0, 0), new Point3d(0.1, 0, 0) }, 1));
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            Assert.Equal(new[] { "{0;0}", "{0;1}", "{0;2}" }, Host.Paths(c, 0));
            Assert.Equal(new[] { 5.03, 10.63 }, Host.Branch<double>(c, 1, 0, 1));
            Assert.Equal(new[] { "4.95", "5.6", "type not found! (6)" }, Host.All<string>(c, 3));
            var corners = Host.Branch<Point3d>(c, 0, 0, 2);
            Assert.Equal(4, corners.Count);
            Host.Near(new Point3d(30, 1.275, 0), corners[0]);
            Host.Near(new Point3d(36, -1.275, 0), corners[3]);
            var plane = Host.Branch<Plane>(c, 2, 0, 2).Single();   // at the slab's start, along +X
            Host.Near(new Point3d(30, 0, 0), plane.Origin);
            Host.Near(new Point3d(1, 0, 0), Point3d.Origin + plane.XAxis);

            // Rails sit 1.435 apart, moved in by (2.55 - 1.435) / 2 = 0.5575. The 0.08 gap joins the
            // first two slabs in one curve, the 19.37 break starts a second one.
            Assert.Equal(new[] { "{0;0}", "{0;1}" }, Host.Paths(c, 4));
            var left = Host.Branch<Curve>(c, 4, 0, 0);
            Assert.Equal(2, left.Count);
            Assert.Equal(2, Host.Branch<Curve>(c, 4, 0, 1).Count);
            Host.Near(new Point3d(0, 0.7175, 0), left[0].PointAtStart);
            Host.Near(new Point3d(10.63, 0.7175, 0), left[0].PointAtEnd);
            Host.Near(new Point3d(30, 0.7175, 0), left[1].PointAtStart);
            Host.Near(new Point3d(36, 0.7175, 0), left[1].PointAtEnd);
            Host.Near(new Point3d(0, -0.7175, 0), Host.Branch<Curve>(c, 4, 0, 1)[0].PointAtStart);

            // One slab followed by two blank rows reads as that one slab.
            c.Params.Input[0].AddVolatileData(new GH_Path(0), 0, Host.Data("blank_rows.xlsx"));
            c.ComputeData();
            Assert.Empty(Host.Errors(c));
            Assert.Equal(4, Host.Branch<Point3d>(c, 0, 0, 0).Count);
            Assert.Equal(new[] { 0, 5.6 }, Host.All<double>(c, 1));
            Assert.Single(Host.All<Plane>(c, 2));
            Assert.Equal(new[] { "5.6" }, Host.All<string>(c, 3));
        }

        [Fact]
        public void TracklayingData_ReportsMissingColumnSheetAndFile()
        {
            var c = new TracklayingData();
            Host.Set(c, 0, Host.Data("tracklaying.xlsx"));
            Host.Set(c, 1, 1, 7);   // sheet 1 has no ZSTA column, sheet 7 does not exist
            Host.Set(c, 2, 4.95);
            Host.Set(c, 3, Curve.CreateInterpolatedCurve(new[] { new Point3d(0, 0, 0), new Point3d(0.1, 0, 0) }, 1));
            c.ComputeData();

            Assert.Equal(new[] { "工作表 'noZSTA' 中缺少必需的列" }, Host.Errors(c));
            var warnings = c.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
            Assert.Contains("缺少的列: ZSTA", warnings);
            Assert.Contains("工作表索引 7 超出范围，有效范围: 0-2", warnings);
            Assert.Empty(Host.All<Point3d>(c, 0));

            c.Params.Input[0].AddVolatileData(new GH_Path(0), 0, Host.Data("missing.xlsx"));
            c.ComputeData();
            Assert.StartsWith("Solution exception:文件未找到", Host.Errors(c).Single());
        }

        static readonly Point3d[] AxisPoints = { new Point3d(1250, 2000, 500), new Point3d(2500, 2000, 750), new Point3d(3750, 2500, 1000) };

        // The header is found below a title line; a column before X whose name holds a letter inside
        // a word (Index, type) is not taken as an axis; metres become millimetres; rows that are
        // short, blank or not numeric are skipped.
        [Theory]
        [InlineData("tracklaying.xlsx  ", 2, null)]   // sheet "axis"; stray spaces in the path are trimmed
        [InlineData("axis.csv", 1, "Worksheet index ignored for CSV files.")]
        public void ExcelToAxis_ReadsPointsAndAxis(string file, int sheet, string remark)
        {
            var c = new ExcelToAxis();
            Host.Set(c, 0, Host.Data(file));
            Host.Set(c, 1, sheet);
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            Assert.Equal(remark == null ? new string[0] : new[] { remark }, c.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
            var points = Host.All<Point3d>(c, 0);
            Assert.Equal(3, points.Count);
            for (int i = 0; i < 3; i++) Host.Near(AxisPoints[i], points[i]);
            var axis = Host.All<Curve>(c, 1).Single();
            Host.Near(AxisPoints[0], axis.PointAtStart);
            Host.Near(AxisPoints[2], axis.PointAtEnd);
        }

        [Theory]
        [InlineData("missing.csv", 0, "File does not exist.")]
        [InlineData("tracklaying.xlsx", 9, "Processing error: Invalid workbook index. Valid range: 0-2")]
        [InlineData("no_z.csv", 0, "Processing error: No valid header row containing X/Y/Z columns found.")]
        [InlineData("../BrireMex.dll", 0, "Unsupported file format.")]
        public void ExcelToAxis_ReportsBadInput(string file, int sheet, string error)
        {
            var c = new ExcelToAxis();
            Host.Set(c, 0, Host.Data(file));
            Host.Set(c, 1, sheet);
            c.ComputeData();

            Assert.Equal(new[] { error }, Host.Errors(c));
            Assert.Empty(Host.All<Point3d>(c, 0));
        }
    }
}
