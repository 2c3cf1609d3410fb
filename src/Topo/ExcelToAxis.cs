/*
 * Reads point coordinates from an .xls/.xlsx worksheet or a .csv file and outputs them as points,
 * plus a degree-3 interpolated curve through them in file order. SolveInstance picks the reader by
 * file extension. Each reader scans the first 20 rows for one that mentions x, y and z, gets the
 * three column indices from that row, and parses every later row. Each parsed value is multiplied
 * by 1000, so metre values become millimetre coordinates. Exceptions raised in the readers surface
 * as one Error message from the catch in SolveInstance.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExcelDataReader;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper;
using System.Drawing;



namespace BrireMex.Topo
{
    public class ExcelToAxis : GH_Component
    {
        public ExcelToAxis()
          : base("ExcelToAxis", "TAxis",
              "Reads XYZ coordinates from Excel/CSV files and generates points and axis curve." +
              "Unit:metric(mm)." + "\n" +
              "从excel/csv文档中读取点的XYZ坐标，并生成轴线。单位：mm。"
              , "BrireMex", "Topo")
        {
            
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "Path to the Excel/CSV file." + "\n" +"文件路径，包括后缀名。", GH_ParamAccess.item);
            // Optional integer input with a default of 0; only the Excel path checks it against
            // the workbook's sheet count.
            pManager.AddIntegerParameter("WorkSheetIndex", "WS", "The index of the worksheet, starting from 0. Defaults to the first one (0)." + "\n" + "工作簿序号，默认首个（0）。", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Pts", "Generated points." + "\n" + "生成的点。", GH_ParamAccess.list);
            pManager.AddCurveParameter("Axis", "A", "Generated axis/curve." + "\n" + "生成的轴线/曲线。", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = string.Empty;
            int worksheetIndex = 0;

            // The file path is required; without it the solver returns with no outputs set.
            if (!DA.GetData(0, ref filePath)) return;
            DA.GetData(1, ref worksheetIndex);

            // The path is tested as given first and trimmed only on failure, so a name whose
            // surrounding spaces really belong to it still opens. For example, " pts.csv " that
            // does not exist as given is retried as "pts.csv".
            if (!File.Exists(filePath))
            {
                filePath = filePath?.Trim();
                
                if (!File.Exists(filePath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File does not exist.");
                    return;
                }
            }

            var points = new List<Point3d>();
            // Lower-casing lets ".XLSX" and ".Csv" match the cases below; an empty extension falls
            // through to the unsupported-format error.
            string extension = Path.GetExtension(filePath).ToLower();

            try
            {
                switch (extension)
                {
                    case ".xls":
                    case ".xlsx":
                        ReadExcelWithDynamicHeader(filePath, points, worksheetIndex);
                        break;
                    case ".csv":
                        // A CSV file has no sheets, so a non-zero index is reported as a remark
                        // and otherwise has no effect.
                        if (worksheetIndex != 0)
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Worksheet index ignored for CSV files.");
                        ReadCsvWithDynamicHeader(filePath, points);
                        break;
                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unsupported file format.");
                        return;
                }

                // An interpolated curve needs at least two points; with fewer, neither output is
                // set, not even the points already read.
                if (points.Count < 2)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Insufficient valid points to create curve.");
                    return;
                }

                DA.SetDataList(0, points);
                // Degree 3 with uniform knots, so the curve passes through every point in list
                // order; rows are never sorted or de-duplicated.
                DA.SetData(1, Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Uniform));
            }
            catch (Exception ex)
            {
                // Any exception from the readers (bad sheet index, no header row, missing column,
                // unreadable file) ends here as a single Error message, and nothing is output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Processing error: {ex.Message}");
            }
        }

        private void ReadExcelWithDynamicHeader(string path, List<Point3d> points, int worksheetIndex)
        {
            // Registers the code-page encodings ExcelDataReader needs on .NET, as TracklayingData does.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // FileShare.ReadWrite lets the workbook be read while another program has it open for
            // writing.
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                // Header-row use is off so the first row stays in the table as data, which leaves
                // the header search to FindExcelHeaderRow; column types are not inferred, and
                // cells are later read through ToString.
                var config = new ExcelDataSetConfiguration
                {
                    UseColumnDataType = false,
                    ConfigureDataTable = _ => new ExcelDataTableConfiguration
                    {
                        UseHeaderRow = false
                    }
                };

                var dataSet = reader.AsDataSet(config);

                // A workbook with three sheets, for example, accepts 0 to 2, and the message reads
                // "Valid range: 0-2".
                if (worksheetIndex < 0 || worksheetIndex >= dataSet.Tables.Count)
                    throw new Exception($"Invalid workbook index. Valid range: 0-{dataSet.Tables.Count - 1}");

                var table = dataSet.Tables[worksheetIndex];
                int headerRowIndex = FindExcelHeaderRow(table);
                if (headerRowIndex == -1)
                    throw new Exception("No valid header row containing X/Y/Z columns found.");

                FindXYZColumnsFromRow(table.Rows[headerRowIndex],
                    out int xCol, out int yCol, out int zCol);

                // Rows after the header whose three cells do not all parse, such as blank cells or
                // notes, are skipped silently rather than ending the loop.
                for (int i = headerRowIndex + 1; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    if (TryParsePoint(row[xCol].ToString(), row[yCol].ToString(), row[zCol].ToString(), out Point3d pt))
                    {
                        points.Add(pt);
                    }
                }
            }
        }


        /// <summary>
        /// Returns the index of the first of the first 20 rows in which some cell contains "x",
        /// some cell "y" and some cell "z", or -1. A single cell such as "xyz" satisfies all three.
        /// The test is a plain substring match, so words like "index", "type" and "size" also
        /// qualify a row, and FindXYZColumnsFromRow may then still throw for it.
        /// </summary>
        private int FindExcelHeaderRow(DataTable table)
        {
            // 检查前20行
            for (int rowIndex = 0; rowIndex < Math.Min(20, table.Rows.Count); rowIndex++)
            {
                DataRow row = table.Rows[rowIndex];
                bool xFound = false, yFound = false, zFound = false;

                // 检查该行的所有单元格
                foreach (DataColumn col in table.Columns)
                {
                    // An empty cell arrives as DBNull, whose ToString is the empty string, so it
                    // matches nothing.
                    string cellValue = row[col].ToString().ToLower();

                    // 匹配关键词
                    if (!xFound && cellValue.Contains("x")) xFound = true;
                    if (!yFound && cellValue.Contains("y")) yFound = true;
                    if (!zFound && cellValue.Contains("z")) zFound = true;
                }

                if (xFound && yFound && zFound)
                    return rowIndex;
            }
            return -1; // 未找到
        }

        /// <summary>
        /// Same flow as the Excel reader but on raw text lines; every line is split at each comma,
        /// with no handling of quoted fields.
        /// </summary>
        private void ReadCsvWithDynamicHeader(string path, List<Point3d> points)
        {
            string[] lines = File.ReadAllLines(path);
            int headerRowIndex = FindCsvHeaderRow(lines);
            if (headerRowIndex == -1)
                throw new Exception("No valid header row containing X/Y/Z columns found.");

            string[] headers = lines[headerRowIndex].Split(',');
            FindXYZColumnsFromHeaders(headers, out int xCol, out int yCol, out int zCol);

            for (int i = headerRowIndex + 1; i < lines.Length; i++)
            {
                string[] values = lines[i].Split(',');
                // Short lines are skipped; with columns at 0, 1 and 3, a line needs at least four
                // fields.
                if (values.Length < Math.Max(xCol, Math.Max(yCol, zCol)) + 1) continue;

                if (TryParsePoint(values[xCol].Trim(), values[yCol].Trim(), values[zCol].Trim(), out Point3d pt))
                {
                    points.Add(pt);
                }
            }
        }

        /// <summary>
        /// CSV counterpart of FindExcelHeaderRow, with the same 20-line limit and substring rule;
        /// each field is trimmed before testing.
        /// </summary>
        private int FindCsvHeaderRow(string[] lines)
        {
            for (int rowIndex = 0; rowIndex < Math.Min(20, lines.Length); rowIndex++)
            {
                string[] headers = lines[rowIndex].Split(',');
                bool xFound = false, yFound = false, zFound = false;

                foreach (string header in headers)
                {
                    string cleanHeader = header.Trim().ToLower();
                    if (!xFound && cleanHeader.Contains("x")) xFound = true;
                    if (!yFound && cleanHeader.Contains("y")) yFound = true;
                    if (!zFound && cleanHeader.Contains("z")) zFound = true;
                }

                if (xFound && yFound && zFound)
                    return rowIndex;
            }
            return -1;
        }

        /// <summary>
        /// Each cell fills at most one axis, checking X first. A header like "xy" is taken as X,
        /// and Y is then searched for in later columns. A letter counts only where no other letter
        /// stands before it, so "X (m)" or "x坐标" names an axis and "index" or "type" does not.
        /// </summary>
        private void FindXYZColumnsFromRow(DataRow row, out int xCol, out int yCol, out int zCol)
        {
            xCol = yCol = zCol = -1;

            foreach (DataColumn col in row.Table.Columns)
            {
                string header = row[col].ToString().ToLower();
                if (xCol == -1 && Regex.IsMatch(header, "(?<![a-z])x")) xCol = col.Ordinal;
                else if (yCol == -1 && Regex.IsMatch(header, "(?<![a-z])y")) yCol = col.Ordinal;
                else if (zCol == -1 && Regex.IsMatch(header, "(?<![a-z])z")) zCol = col.Ordinal;
            }
            ValidateColumns(xCol, yCol, zCol);
        }

        /// <summary>
        /// Applies the same first-match rule as FindXYZColumnsFromRow to trimmed CSV fields and
        /// returns field positions.
        /// </summary>
        private void FindXYZColumnsFromHeaders(string[] headers, out int xCol, out int yCol, out int zCol)
        {
            xCol = yCol = zCol = -1;

            for (int i = 0; i < headers.Length; i++)
            {
                string header = headers[i].Trim().ToLower();
                if (xCol == -1 && Regex.IsMatch(header, "(?<![a-z])x")) xCol = i;
                else if (yCol == -1 && Regex.IsMatch(header, "(?<![a-z])y")) yCol = i;
                else if (zCol == -1 && Regex.IsMatch(header, "(?<![a-z])z")) zCol = i;
            }
            ValidateColumns(xCol, yCol, zCol);
        }

        /// <summary>
        /// Turns an unresolved column into an exception that SolveInstance reports. It checks X,
        /// then Y, then Z, so only the first missing axis is named.
        /// </summary>
        private void ValidateColumns(int xCol, int yCol, int zCol)
        {
            if (xCol == -1) throw new Exception("X column not found");
            if (yCol == -1) throw new Exception("Y column not found");
            if (zCol == -1) throw new Exception("Z column not found");
        }

        /// <summary>
        /// All three values must parse or the row is rejected. Each is scaled by 1000, so "1.25",
        /// "0", "-0.5" becomes (1250, 0, -500).
        /// </summary>
        private bool TryParsePoint(string xStr, string yStr, string zStr, out Point3d pt)
        {
            pt = Point3d.Unset;
            if (!TryParseDouble(xStr, out double x)) return false;
            if (!TryParseDouble(yStr, out double y)) return false;
            if (!TryParseDouble(zStr, out double z)) return false;

            pt = new Point3d(x * 1000, y * 1000, z * 1000);
            return true;
        }

        private bool TryParseDouble(string input, out double value)
        {
            // Commas become dots before parsing with the invariant culture, so "2,5" reads as 2.5.
            // This matters for Excel cells, whose ToString follows the current culture; CSV fields
            // were already split at commas.
            input = input.Replace(',', '.').Trim();
            return double.TryParse(input, NumberStyles.Float,
                                  CultureInfo.InvariantCulture, out value);
        }
        protected override System.Drawing.Bitmap Icon => BrireMex.Properties.Resources.exceltoaxis;
        public override Guid ComponentGuid
        {
            get { return new Guid("5EDBD58E-23AD-484F-9232-F1DBF4C4F65D"); }
        }
    }
}
