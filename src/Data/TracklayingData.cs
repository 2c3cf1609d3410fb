/*
 * Reads a workbook of track slab corner coordinates with ExcelDataReader and turns it into
 * Grasshopper trees of corner points, stations, slab planes, type labels and rail axis curves.
 * SolveInstance opens the file once and checks each requested worksheet with HasRequiredColumns.
 * It maps the header names with GetColumnIndices, then reads the data rows two at a time as a
 * slab's start and end, parsing each row with ExtractRowData. ProcessTrackSlab fills the output
 * trees for one slab under path {input position, slab number} and also collects inset rail points
 * into a shared axis point tree, with one branch per side. GenerateAxisCurves joins those points
 * into curves only after every sheet has been read, so it must run last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System.Data;
using Rhino.Geometry;
using ExcelDataReader;
using System.Text.RegularExpressions;
using System.Globalization;
using Grasshopper.Kernel.Data;

namespace BrireMex.Data
{
	/// <summary>
	/// Infrastructure Tracklaying data component using ExcelDataReader
	/// 使用ExcelDataReader的基础设施铺板数据组件
	/// </summary>
	public class TracklayingData : GH_Component
	{
		/// <summary>
		/// Initializes a new instance of the TracklayingData class.
		/// 初始化TracklayingData类的新实例
		/// </summary>
		public TracklayingData()
		  : base("TracklayingData", "TD",
				"Transform excel of tracklaying into the corresponding vectors！\n将落板表中的数据转化为一系列矢量数据。",
				"BrireMex", "Data")
		{
		}

		/// <summary>
		/// Registers all the input parameters for this component.
		/// 注册此组件的所有输入参数
		/// </summary>
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddTextParameter("FilePath", "F", "Excel file path.\n文件路径。", GH_ParamAccess.item);
			// If nothing is connected, the default 0 makes the component read the first worksheet.
			pManager.AddIntegerParameter("Worksheet", "W", "Worksheet index (default:0).\n工作簿序号，默认0。", GH_ParamAccess.list, 0);
			pManager.AddNumberParameter("Types", "T", "Types(length) of trackslabs.unit:m.\n轨道板类型（长度）。单位：米。", GH_ParamAccess.list);
			pManager.AddCurveParameter("Profile", "P", "Profile of rail.\n钢轨剖面。", GH_ParamAccess.item);
		}

		/// <summary>
		/// Registers all the output parameters for this component.
		/// 注册此组件的所有输出参数
		/// </summary>
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddPointParameter("Points", "P", "Top corner points of trackslabs.\n轨道板顶面角点。", GH_ParamAccess.tree);
			pManager.AddNumberParameter("STA", "S", "STAs of trackslabs.\n轨道板起始里程。", GH_ParamAccess.tree);
			pManager.AddPlaneParameter("Planes", "P", "Planes of trackslabs.\n轨道板所在平面。", GH_ParamAccess.tree);
			pManager.AddTextParameter("Types", "T", "Types of trackslabs.\n轨道板类型。", GH_ParamAccess.tree);
			// Filled from the axis tree, so each branch is {input position, side}, and a branch
			// can hold several curves when the track has gaps.
			pManager.AddCurveParameter("Curves", "C", "Track Bottom Axis.\n轨底轴线。", GH_ParamAccess.tree);
		}

		/// <summary>
		/// This is the method that actually does the work.
		/// 这是实际执行工作的方法
		/// </summary>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// 声明输入变量
			var filePath = string.Empty;
			List<int> sheetInxs = new List<int>();
			List<double> inputTypes = new List<double>();
			Curve profile = null;

			// 从输入参数中获取数据
			if (!DA.GetData(0, ref filePath)) return;
			if (!DA.GetDataList(1, sheetInxs)) return;
			if (!DA.GetDataList(2, inputTypes)) return;
			if (!DA.GetData(3, ref profile)) return;

			// 检查文件是否存在
			if (!File.Exists(filePath))
			{
				// A missing file ends the solve with an exception instead of a runtime message.
				throw new FileNotFoundException($"文件未找到: {filePath}");
			}

			// 创建输出数据树结构实例
			var cornersTree = new DataTree<Point3d>();
			var staTree = new DataTree<double>();
			var planesTree = new DataTree<Plane>();
			var typesTree = new DataTree<string>();
			var axisPtsTree = new DataTree<Point3d>();
			var axisTree = new DataTree<Curve>();

			// 读取Excel文件
			try
			{
				// ExcelDataReader needs the code-page encodings registered before it can decode
				// older binary workbooks.
				System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

				using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
				{
					using (var reader = ExcelReaderFactory.CreateReader(stream))
					{
						// With UseHeaderRow, the first sheet row becomes the column names, so row
						// 0 of the table is already the first data row.
						var result = reader.AsDataSet(new ExcelDataSetConfiguration()
						{
							ConfigureDataTable = _ => new ExcelDataTableConfiguration()
							{
								UseHeaderRow = true
							}
						});

						var worksheets = result.Tables.Cast<DataTable>().ToList();

						// 循环所有指定工作簿
						for (int i = 0; i < sheetInxs.Count; i++)
						{
							// The output paths use the loop position i, not sheetInx. Listing the
							// same sheet twice therefore gives two separate branch groups.
							int sheetInx = sheetInxs[i];

							// 检查工作簿索引是否有效
							if (sheetInx < 0 || sheetInx >= worksheets.Count)
							{
								AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
									$"工作表索引 {sheetInx} 超出范围，有效范围: 0-{worksheets.Count - 1}");
								continue;
							}

							var worksheet = worksheets[sheetInx];

							// 检查工作表是否包含所需的列
							if (!HasRequiredColumns(worksheet))
							{
								AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
									$"工作表 '{worksheet.TableName}' 中缺少必需的列");
								continue;
							}

							// 获取列索引
							var columnIndices = GetColumnIndices(worksheet);
							// The loop stops at rowCount - 1, so an odd trailing row is ignored.
							// For example, 7 rows give the pairs (0,1), (2,3) and (4,5), and row 6
							// is dropped.
							int rowCount = worksheet.Rows.Count;

							// 解析数据行（每两行一组）
							for (int rowIdx = 0; rowIdx < rowCount - 1; rowIdx += 2)
							{
								var startRow = worksheet.Rows[rowIdx];
								var endRow = worksheet.Rows[rowIdx + 1];

								// 解析每行的数据
								var startData = ExtractRowData(startRow, columnIndices);
								// The slab number passed on is rowIdx / 2, so the pair (4,5)
								// becomes slab 2.
								var endData = ExtractRowData(endRow, columnIndices);

								// 处理轨道板数据并添加到输出树中
								ProcessTrackSlab(startData, endData, inputTypes, i,
									rowIdx / 2, ref cornersTree, ref staTree, ref planesTree, ref typesTree, ref axisPtsTree);
							}
						}

						// Runs once, after all slabs are read, over the whole axis point tree;
						// maxDist is 1 unit.
						GenerateAxisCurves(1, ref axisPtsTree, ref axisTree);
					}
				}

				// 设置输出参数
				DA.SetDataTree(0, cornersTree);
				DA.SetDataTree(1, staTree);
				DA.SetDataTree(2, planesTree);
				DA.SetDataTree(3, typesTree);
				// The axis point tree is not an output; only the curves built from it are. No
				// output is set unless the whole read succeeds.
				DA.SetDataTree(4, axisTree);
			}
			catch (IOException ex)
			{
				// throw; rethrows with the original stack trace after logging. IOException covers
				// cases such as the workbook being locked by another program.
				Console.WriteLine($"无法读取文件: {ex.Message}");
				throw;
			}
			catch (Exception ex)
			{
				Console.WriteLine($"读取Excel文件时发生错误: {ex.Message}");
				throw;
			}
		}

		/// <summary>
		/// 检查工作表是否包含必需的列
		/// </summary>
		private bool HasRequiredColumns(DataTable worksheet)
		{
			// Must stay in step with GetColumnIndices, because ExtractRowData looks up every one
			// of these keys. The comparison trims and ignores case, so a header " zsta " counts.
			string[] requiredColumns = { "ZX", "ZY", "ZZ", "YX", "YY", "YZ", "ZSTA" };
			var columnNames = worksheet.Columns.Cast<DataColumn>()
				.Select(col => col.ColumnName.Trim().ToUpperInvariant())
				.ToList();

			var missingColumns = requiredColumns
				.Where(col => !columnNames.Contains(col.Trim().ToUpperInvariant()))
				.ToList();

			if (missingColumns.Any())
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"缺少的列: {string.Join(", ", missingColumns)}");
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"现有列: {string.Join(", ", columnNames)}");
			}

			// 检查是否有任何缺少的列
			return !missingColumns.Any();
		}

		/// <summary>
		/// 获取工作表中各个列的索引位置
		/// </summary>
		private static Dictionary<string, int> GetColumnIndices(DataTable worksheet)
		{
			var columnIndices = new Dictionary<string, int>();
			string[] requiredColumns = { "ZX", "ZY", "ZZ", "YX", "YY", "YZ", "ZSTA" };

			foreach (var requiredCol in requiredColumns)
			{
				var normalizedRequiredCol = requiredCol.Trim().ToUpperInvariant();

				for (int i = 0; i < worksheet.Columns.Count; i++)
				{
					var columnName = worksheet.Columns[i].ColumnName.Trim().ToUpperInvariant();
					if (columnName == normalizedRequiredCol)
					{
						// Keys are the uppercase required names, and only the first matching
						// column is taken when headers repeat.
						columnIndices[requiredCol] = i;
						break; // 找到了就跳出内循环
					}
				}
			}

			return columnIndices;
		}

		/// <summary>
		/// 从行数据中提取需要的值
		/// </summary>
		private (double zx, double zy, double zz, double yx, double yy, double yz, double zsta)
			ExtractRowData(DataRow row, Dictionary<string, int> columnIndices)
		{
			try
			{
				return (
					zx: Convert.ToDouble(row[columnIndices["ZX"]]),
					zy: Convert.ToDouble(row[columnIndices["ZY"]]),
					zz: Convert.ToDouble(row[columnIndices["ZZ"]]),
					yx: Convert.ToDouble(row[columnIndices["YX"]]),
					yy: Convert.ToDouble(row[columnIndices["YY"]]),
					yz: Convert.ToDouble(row[columnIndices["YZ"]]),
					zsta: ExtractNumberFromZSTA(row[columnIndices["ZSTA"]])
				);
			}
			catch (Exception ex)
			{
				throw new Exception($"解析行数据时出错: {ex.Message}");
			}
		}

		private double ExtractNumberFromZSTA(object zstaValue)
		{
			// An empty station cell quietly gives 0 instead of an error.
			if (zstaValue == null || zstaValue == DBNull.Value)
				return 0.0;

			string zstaText = zstaValue.ToString();

			// 使用正则表达式提取数字（支持整数和浮点数）
			var match = Regex.Match(zstaText, @"-?\d+(\.\d+)?");

			// The first signed number in the text wins. For example, "DK105.5" gives 105.5,
			// "-3.25m" gives -3.25, and "K12+345.678" gives 12.
			if (match.Success)
			{
				// 尝试解析提取的数字
				if (double.TryParse(match.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
				{
					return result;
				}
			}

			// 如果直接使用正则表达式没有找到数字，尝试直接解析原始文本
			if (double.TryParse(zstaText, NumberStyles.Any, CultureInfo.InvariantCulture, out double cleanedResult))
			{
				// Reached only when the pattern found nothing parsable, so the whole text is tried
				// as a number.
				return cleanedResult;
			}

			// 如果所有尝试都失败，记录警告并返回0
			AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"无法从ZSTA值 '{zstaText}' 中提取数字，使用默认值0.0");
			return 0.0;
		}

		/// <summary>
		/// 处理轨道板数据并添加到输出树中
		/// </summary>
		private void ProcessTrackSlab(
			(double zx, double zy, double zz, double yx, double yy, double yz, double zsta) startData,
			(double zx, double zy, double zz, double yx, double yy, double yz, double zsta) endData,
			List<double> inputTypes,
			int sheetIndex,
			int slabIndex,
			ref DataTree<Point3d> cornersTree,
			ref DataTree<double> staTree,
			ref DataTree<Plane> planesTree,
			ref DataTree<string> typesTree,
			ref DataTree<Point3d> axisPtsTree)
		{
			// 创建数据树路径
			var path = new GH_Path(sheetIndex, slabIndex);

			// 从起点数据创建点
			var zxPt = new Point3d(startData.zx, startData.zy, startData.zz);
			// The Z-prefixed columns and the Y-prefixed columns give the two corners on each end
			// of the slab. Corners are added in the order start Z, start Y, end Z, end Y.
			var yxPt = new Point3d(startData.yx, startData.yy, startData.yz);

			// 从终点数据创建点
			var zx2Pt = new Point3d(endData.zx, endData.zy, endData.zz);
			var yx2Pt = new Point3d(endData.yx, endData.yy, endData.yz);

			// 将点添加到轨道板点数据树
			cornersTree.Add(zxPt, path);
			cornersTree.Add(yxPt, path);
			cornersTree.Add(zx2Pt, path);
			cornersTree.Add(yx2Pt, path);

			// 添加STA值到STA数据树
			staTree.Add(Math.Round(startData.zsta, 3), path);
			// Stations are rounded to 3 decimals for output only; the type match below uses the
			// unrounded values.
			staTree.Add(Math.Round(endData.zsta, 3), path);

			// 计算平面中心点
			var center = (zxPt + yxPt) / 2.0;
			var center2 = (zx2Pt + yx2Pt) / 2;

			// 计算方向向量
			var vecX = center2 - center;
			vecX.Unitize();

			// This temporary Y points from the start midpoint toward the Y corner. It is not yet
			// perpendicular to vecX.
			var vecYTemp = yxPt - center;
			vecYTemp.Unitize();

			var vecZ = Vector3d.CrossProduct(vecX, vecYTemp);
			vecZ.Unitize();

			// Crossing back gives a Y that is exactly perpendicular to X, so the plane is
			// orthonormal even when the corners are skewed.
			var vecY = Vector3d.CrossProduct(vecZ, vecX);
			vecY.Unitize();

			// 创建平面并添加到平面树
			var plane = new Plane(center, vecX, vecY);
			planesTree.Add(plane, path);

			// 计算轨道板长度并匹配类型
			var slabLength = Math.Abs(endData.zsta - startData.zsta);
			// Slab length is the station difference, not the 3D distance between the corners.
			var typeName = FindClosestType(slabLength, inputTypes);

			// 添加类型到类型数据树
			typesTree.Add(typeName, path);

			// The standard track gauge in metres.
			var gauge = 1.435;
			var startWidth = Math.Round(yxPt.DistanceTo(zxPt), 3);
			var endWidth = Math.Round(yx2Pt.DistanceTo(zx2Pt), 3);
			// The half-excess of width over gauge. For example, a width of 2.500 gives (2.500 -
			// 1.435) / 2 = 0.5325 at each side, leaving the two moved points 1.435 apart.
			var offset1 = (startWidth - gauge) / 2;
			var offset2 = (endWidth - gauge) / 2;

			// Points from the Y corner to the Z corner, so -zxDir moves the Z point inward and
			// +zxDir moves the Y point inward.
			var zxDir = zxPt - yxPt;
			var zx2Dir = zx2Pt - yx2Pt;
			zxDir.Unitize();
			zx2Dir.Unitize();

			var xform = Transform.Translation(-zxDir * offset1);
			// Point3d is a struct, so the copies already stored in cornersTree keep the original
			// corners.
			zxPt.Transform(xform);
			// Branch {sheet, 0} collects Z-side points as start, end, start, end, and so on across
			// slabs. GenerateAxisCurves depends on that pairing.
			axisPtsTree.Add(zxPt, new GH_Path(sheetIndex, 0));

			xform = Transform.Translation(zxDir * offset1);
			yxPt.Transform(xform);
			axisPtsTree.Add(yxPt, new GH_Path(sheetIndex, 1));

			xform = Transform.Translation(-zx2Dir * offset2);
			zx2Pt.Transform(xform);
			axisPtsTree.Add(zx2Pt, new GH_Path(sheetIndex, 0));

			xform = Transform.Translation(zx2Dir * offset2);
			yx2Pt.Transform(xform);
			axisPtsTree.Add(yx2Pt, new GH_Path(sheetIndex, 1));
		}

		/// <summary>
		/// 找到最接近的类型匹配项
		/// </summary>
		private static string FindClosestType(double length, List<double> types)
		{
			if (types == null || !types.Any())
				return "type not found!";

			// OrderBy is stable, so on equal differences the type listed first wins.
			var closestType = types
							.Select(type => new
							{
								Type = type,
								Difference = Math.Abs(length - type)
							})
							.OrderBy(x => x.Difference)
							.First();

			// The tolerance is 0.01. For example, with types [4.856, 5.6], a length of 5.6 gives
			// "5.6", while 5.62 has a gap of 0.02 and gives "type not found! (5.62)".
			return closestType.Difference > 0.01
				? $"type not found! ({FormatNumber(length)})"
				: closestType.Type.ToString();

			// 内部格式化数字方法，保持原始格式
			static string FormatNumber(double number)
			{
				// 如果是整数，返回整数格式
				if (number % 1 == 0)
					return ((int)number).ToString();

				// 否则返回原始格式但保持一致性
				string result = number.ToString(CultureInfo.InvariantCulture);
				// 移除末尾的0，但保留小数点和必要的数字
				if (result.Contains('.'))
				{
					// For example, 12.0 would already have returned "12" above, and "5.50" would
					// trim to "5.5".
					result = result.TrimEnd('0').TrimEnd('.');
				}
				return result;
			}
		}

		/// <summary>
		/// 生成中心线轴线
		/// </summary>
		private static void GenerateAxisCurves(double maxDist, ref DataTree<Point3d> axisPtsTree,
							  ref DataTree<Curve> axisTree)
		{
			// 遍历点树的每个分支
			foreach (var path in axisPtsTree.Paths)
			{
				// 获取该分支下的所有点
				var points = axisPtsTree.Branch(path); // 返回的是 List<Point3d>，无需再Cast
				// A branch needs at least two points to make a curve.
				if (points == null || points.Count < 2)
					continue;

				var pointBlock = new List<Point3d> { points[0] };

				// Odd i is a slab's own end point, so it is always kept with its start.
				for (int i = 1; i < points.Count; i++)
				{
					var lastPoint = pointBlock.Last();
					var currPoint = points[i];
					var dist = lastPoint.DistanceTo(currPoint);

					// The points come in start/end pairs, so only the step from a slab's end to the
					// next slab's start (an even i) is a gap; one larger than maxDist starts a new
					// curve.
					if (i % 2 == 0 && dist > maxDist && pointBlock.Count >= 2)
					{
						// For example, a slab ending at 10.0 and the next one starting 0.6 away
						// stay in one curve, while a 2.5 gap starts a new one.
						axisTree.Add(Curve.CreateInterpolatedCurve(pointBlock, 3, CurveKnotStyle.Uniform), path);
						// 清空当前段
						pointBlock.Clear();
					}
					// 添加当前点
					pointBlock.Add(currPoint);
				}

				// 在循环外处理剩余点并添加到树中
				if (pointBlock.Count >= 2)
				{
					// Points left after the last gap become the final curve of the branch. A block
					// with only one point is dropped.
					axisTree.Add(Curve.CreateInterpolatedCurve(pointBlock, 3, CurveKnotStyle.Uniform), path);
				}
			}
		}

		/// <summary>
		/// Provides an Icon for the component.
		/// 为组件提供图标
		/// </summary>
		protected override System.Drawing.Bitmap Icon
		{
			get => Properties.Resources.tracklayingData;
		}

		/// <summary>
		/// Gets the unique ID for this component.
		/// 获取此组件的唯一ID
		/// </summary>
		public override Guid ComponentGuid
		{
			// Grasshopper identifies the component by this id in saved definitions, so changing it
			// breaks files that already contain the component.
			get { return new Guid("02DA45C0-DB37-458A-88AE-A521822F3FF4"); }
		}
	}
}
