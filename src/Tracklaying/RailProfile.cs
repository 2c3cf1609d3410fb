/*
 * Generates closed rail cross-section curves. A fixed outline of corner points with per-corner
 * fillet radii is rounded into one curve, scaled to the chosen unit, tilted by the inclination and
 * lifted to the given height. Height and inclination trees are matched over the union of their
 * paths, and within a path by index, with the shorter branch repeating its last value. One curve
 * is emitted per index, built fresh each time because the transforms modify it in place.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BrireMex.Tracklaying
{
    /// <summary>
    /// 钢轨剖面轮廓数据处理组件，继承自Grasshopper组件基类
    /// </summary>
    public class RailProfile : GH_Component
    {
        // 60kg/m钢轨剖面控制点（单位：mm）
        private static readonly List<Point3d> _basePoints = new List<Point3d>
        {
            new Point3d(75.0, 0.0, 0.0),
            new Point3d(75.0, 12.0, 0.0),
            new Point3d(45.75, 15.25, 0.0),
            new Point3d(8.25, 27.75, 0.0),
            new Point3d(8.25, 130.25, 0.0),
            new Point3d(36.5, 139.666667, 0.0),
            new Point3d(34.683333, 176.0, 0.0),
            new Point3d(-34.683333, 176.0, 0.0),
            new Point3d(-36.5, 139.666667, 0.0),
            new Point3d(-8.25, 130.25, 0.0),
            new Point3d(-8.25, 27.75, 0.0),
            new Point3d(-45.75, 15.25, 0.0),
            new Point3d(-75.0, 12.0, 0.0),
            new Point3d(-75.0, 0.0, 0.0)
        };

        // 各控制点处的圆角半径（单位：mm）
        private static readonly double[] _filletRadii =
        {
            2.0, 2.0, 40.0, 20.0, 25.0, 2.0, 13.0, 13.0, 2.0, 25.0, 20.0, 40.0, 2.0, 2.0
        };

        public RailProfile()
            : base("RailProfile", "RP",
                  "Generate profile of rail(60kg/m) and other data.\n 生成60kg/m标准轨剖面轮廓线及相关数据。",
                  "BrireMex", "Tracklaying")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("UnitIsMeter",
                "U",
                "True for Meter (scale 1), False for Millimeter (scale 1000).\ntrue代表单位为m，false代表单位为mm。",
                GH_ParamAccess.item,
                true);

            pManager.AddNumberParameter("Height",
                "H",
                "Height from rail-bottom to trackslab.\n轨道板至轨底高度。",
                GH_ParamAccess.tree,
                0.18);

            pManager.AddNumberParameter("Inclination",
                "I",
                "Rail Inclination(default:1/40).\n钢轨内倾角斜率，默认1/40。",
                GH_ParamAccess.tree,
                0.025);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve",
                "C",
                "Rail profile.\n 钢轨剖面轮廓线.",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 获取输入参数
            bool isUnitMeter = false;
            if (!DA.GetData(0, ref isUnitMeter)) return;

            if (!DA.GetDataTree(1, out GH_Structure<GH_Number> heightTree)) return;
            if (!DA.GetDataTree(2, out GH_Structure<GH_Number> inclinationTree)) return;

            // The outline is in millimetres, so metre mode shrinks it by 0.001. The height input
            // is read in metres, so millimetre mode multiplies it by 1000, turning 0.18 into 180.
            double scale = isUnitMeter ? 0.001 : 1.0;
            double heightScale = isUnitMeter ? 1.0 : 1000.0;

            // 取路径较多的输入的路径集合
            HashSet<GH_Path> mergedPaths = (heightTree.Paths.Count <= inclinationTree.Paths.Count)
                ? new HashSet<GH_Path>(inclinationTree.Paths)
                : new HashSet<GH_Path>(heightTree.Paths);
            // Paths that only the other input has follow them.
            mergedPaths.UnionWith(heightTree.Paths.Concat(inclinationTree.Paths));

            var outputTree = new GH_Structure<GH_Curve>();

            // 主处理逻辑
            foreach (GH_Path path in mergedPaths)
            {
                // 获取分支并处理空数据
                var heightBranch = heightTree.get_Branch(path) as IList<GH_Number>;
                var inclineBranch = inclinationTree.get_Branch(path) as IList<GH_Number>;

                // Example: heights [0.2, 0.3] with inclinations [0.025] give two curves, built
                // from (0.2, 0.025) and (0.3, 0.025).
                int maxIndex = Math.Max(heightBranch?.Count ?? 0, inclineBranch?.Count ?? 0);

                for (int index = 0; index < maxIndex; index++)
                {
                    // 获取当前索引的参数值
                    double heightValue = (heightBranch?.Count > 0)
                        ? heightBranch[Math.Min(index, heightBranch.Count - 1)].Value
                        : 0.18;

                    // A null or empty branch falls back to the registered defaults, 0.18 and
                    // 0.025.
                    double inclinationValue = (inclineBranch?.Count > 0)
                        ? inclineBranch[Math.Min(index, inclineBranch.Count - 1)].Value
                        : 0.025;

                    // 生成基础轨道剖面
                    Curve profile = CreateBaseRail(_basePoints, _filletRadii);
                    // A new outline is built on each pass because Transform changes the curve
                    // itself; reusing one curve would stack the scale, rotation and offset of
                    // earlier items.
                    if (profile == null) continue;

                    // 应用几何变换
                    profile.Transform(Transform.Scale(Point3d.Origin, scale));

                    // 计算倾斜角度
                    double theta = Math.Atan(inclinationValue);
                    // Rotation comes after scaling and before the offset, so the outline pivots
                    // about the origin at the centre of the rail foot. A slope of 0.025 becomes
                    // atan(0.025), about 0.025 rad, counter-clockwise about Z.
                    profile.Transform(Transform.Rotation(theta, Vector3d.ZAxis, Point3d.Origin));

                    // 计算垂直偏移
                    Point3d targetPoint = new Point3d(0, heightValue * heightScale, 0);
                    Point3d basePoint = Plane.WorldXY.Origin;
                    // The offset runs along Y, the rail's height in the XY plane the profile lies in.
                    Vector3d heightOffset = targetPoint - basePoint;
                    Transform translation = Transform.Translation(heightOffset);
                    profile.Transform(translation);

                    // 输出结果
                    outputTree.Append(new GH_Curve(profile), path);
                }
            }
            DA.SetDataTree(0, outputTree);
        }

        /// <summary>
        /// Each corner is filleted using its neighbours, wrapping around so the last point links to
        /// the first. Each corner adds two entries to endPts: the arc's start on the side of the
        /// previous point and its end on the side of the next point, or the corner point twice when
        /// its radius is not above 1e-06.
        /// </summary>
        private static Curve CreateBaseRail(List<Point3d> pts, double[] radii)
        {
            // 工具方法：生成圆角轨道线
            List<Curve> filletCurves = new List<Curve>();
            List<Point3d> endPts = new List<Point3d>();
            int n = pts.Count;

            for (int i = 0; i < n; i++)
            {
                Point3d A = pts[(i - 1 + n) % n];
                Point3d B = pts[i];
                Point3d C = pts[(i + 1) % n];
                double r = radii[i];

                if (r > 1e-06)
                {
                    Polyline poly = new Polyline(new[] { A, B, C });
                    var fillet = Curve.CreateFilletCornersCurve(
                        new PolylineCurve(poly), r, 0.01, 0.01);
                    if (fillet != null)
                    {
                        foreach (var seg in fillet.DuplicateSegments())
                        {
                            // Only curved segments are kept. The trimmed straight legs of the
                            // filleted polyline are dropped and rebuilt later between neighbouring
                            // arcs.
                            if (!seg.IsLinear(1e-06))
                            {
                                filletCurves.Add(seg);
                                endPts.Add(seg.PointAtStart);
                                endPts.Add(seg.PointAtEnd);
                            }
                        }
                    }
                }
                else
                {
                    endPts.Add(B);
                    endPts.Add(B);
                }
            }

            List<Curve> curves = new List<Curve>(filletCurves);
            for (int i = 0; i < n; i++)
            {
                // Links the end of corner i's arc (entry 2i+1) to the start of corner i+1's arc
                // (entry 2i+2), and the modulo wraps the last corner back to entry 0. This pairing
                // relies on each corner adding exactly two entries.
                Point3d p1 = endPts[(i * 2 + 1) % endPts.Count];
                Point3d p2 = endPts[(i * 2 + 2) % endPts.Count];
                // Zero-length gaps are skipped, as when two adjacent arcs already meet.
                if (p1.DistanceTo(p2) > 1e-06)
                    curves.Add(new LineCurve(p1, p2));
            }

            // Joining uses a 0.01 tolerance in millimetres, since no scaling has been applied yet.
            // An empty result returns null, and SolveInstance skips that item.
            Curve[] joined = Curve.JoinCurves(curves, 0.01);
            if (joined == null || joined.Length == 0) return null;

            // Only the first joined piece is kept, and it is closed within 0.01.
            Curve result = joined[0];
            result.MakeClosed(0.01);
            return result;
        }

        protected override Bitmap Icon => Properties.Resources.railProfile;

        public override Guid ComponentGuid => new Guid("195300B8-82D7-47CB-8F5F-2A0A42E270B6");
    }
}
