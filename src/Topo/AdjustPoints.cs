/*
 * Snaps scattered points onto copies of a sample curve and fits curves through them, one branch
 * per group of points. SolveInstance first merges near-equal Z values, flattens the curve onto
 * world XY, and buckets points by their signed horizontal distance from it. Each bucket is split
 * into runs along the curve, and every point in a run is moved onto the curve offset by the
 * bucket's median distance, keeping its Z. Each run becomes one numbered branch of points, and it
 * gets a degree-3 curve when it has enough points. The helpers all use closest-point parameters on
 * the flattened curve.
 */
using BrireMex.Properties;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BrireMex.Topo
{
    public class AdjustPoints : GH_Component
    {
        public AdjustPoints()
            : base("AdjustPoints", "AdjPts",
                "Adjust points based on Z-clustering, curve projection, and normal alignment.\n根据 Z 值聚类、曲线投影和法向对齐调整点。",
                "BrireMex", "Topo")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Sample curve.\n样本曲线。", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "P", "Input points.\n输入点。", GH_ParamAccess.list);
            pManager.AddNumberParameter("Gate", "G", "Threshold for grouping.\n分组阈值", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Count", "N", "Max points per group to generate curve.\n每组生成曲线的最大点数", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Adjusted Points", "Pts", "Adjusted points.\n调整后的点。", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Curves", "Crvs", "Generated curves.\n生成的曲线。", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;
            List<Point3d> points = new List<Point3d>();
            double gate = 0.0;
            int count = 0;

            if (!DA.GetData(0, ref curve)) return;
            if (!DA.GetDataList(1, points)) return;
            if (!DA.GetData(2, ref gate)) return;
            if (!DA.GetData(3, ref count)) return;

            var pointsTree = new DataTree<Point3d>();
            var curvesTree = new DataTree<Curve>();

            // Step 1: Z 值调整
            List<Point3d> adjusted = AdjustZValues(points, gate);

            // Step 2: 投影曲线到 XY 平面
            Curve curveXY = Curve.ProjectToPlane(curve, Plane.WorldXY);
            // When projection fails, the method returns before either output is set.
            if (curveXY == null) return;

            // Step 3: 轴向分组
            List<List<Point3d>> axialGroups = GroupByAxial(adjusted, curveXY, gate);

            // A single counter is shared by all buckets, so branches are numbered {0}, {1}, …
            // across the whole solution. Curve branches use the same numbers but skip runs that
            // are too small.
            int pathIndex = 0;
            foreach (var group in axialGroups)
            {
                // Step 4: 曲线偏移
                double median = GetMedian(group.Select(p => GetSignedDistance(p, curveXY)).ToList());
                Curve offsetCurve = curveXY;

                // Distances within 1e-4 of zero keep the flattened curve itself. A failed or empty
                // Offset result also falls back to it.
                if (Math.Abs(median) > 1e-4)
                {
                    var offsetCurves = curveXY.Offset(Plane.WorldXY, median, 0.001, CurveOffsetCornerStyle.Round);
                    if (offsetCurves != null && offsetCurves.Length > 0)
                        offsetCurve = offsetCurves[0];
                }

                // Step 5: 法向对齐分组
                var normalGroups = GroupByNormalPlane(group, curveXY, gate);

                foreach (var normalGroup in normalGroups)
                {
                    GH_Path path = new GH_Path(pathIndex);

                    // 平面调整点
                    Point3d centerPt = GetMedianDistancePoint(normalGroup, curveXY);
                    // The plane is normal to the curve's tangent at the run's centre point. Every
                    // point in the run is first pressed onto this plane, which lines the run up
                    // across the curve.
                    curveXY.ClosestPoint(centerPt, out double t);
                    Plane alignPlane = new Plane(curveXY.PointAt(t), curveXY.TangentAt(t));

                    var newPoints = new List<Point3d>();
                    foreach (var pt in normalGroup)
                    {
                        Point3d ptOnPlane = alignPlane.ClosestPoint(pt);
                        // The point is then pulled onto the offset curve, and only its X and Y are
                        // kept. Z comes from the Z-clustering step.
                        offsetCurve.ClosestPoint(ptOnPlane, out double tt);
                        Point3d correctedPt = offsetCurve.PointAt(tt);

                        newPoints.Add(new Point3d(correctedPt.X, correctedPt.Y, pt.Z));
                    }

                    // 最终按投影距离排序
                    newPoints = newPoints
                        .OrderBy(p =>
                        {
                            curveXY.ClosestPoint(new Point3d(p.X, p.Y, 0), out double tt);
                            Point3d projPt = new Point3d(p.X, p.Y, 0);
                            return projPt.DistanceTo(curveXY.PointAt(tt));
                        })
                        .ToList();

                    pointsTree.AddRange(newPoints, path);

                    // Step 6: 构造曲线
                    if (newPoints.Count >= count && newPoints.Count >= 2)
                    {
                        Curve resultCurve = Curve.CreateInterpolatedCurve(newPoints, 3);
                        curvesTree.Add(resultCurve, path);
                    }

                    pathIndex++;
                }
            }

            DA.SetDataTree(0, pointsTree);
            DA.SetDataTree(1, curvesTree);
        }

        /// <summary>
        /// Merges Z values into clusters while keeping input order. Indices are kept through the
        /// sort so each result lands back in its original slot. For example, with gate 0.1 and Z
        /// values 0, 0.05, 0.1 and 0.15, the first three average to 0.05 and 0.15 stays alone.
        /// </summary>
        private List<Point3d> AdjustZValues(List<Point3d> pts, double gate)
        {
            var sorted = pts
                .Select((p, i) => new { Point = p, Idx = i })
                .OrderBy(x => x.Point.Z)
                .ToList();

            Point3d[] result = new Point3d[pts.Count];
            int start = 0;

            while (start < sorted.Count)
            {
                int end = start;
                var cluster = new List<int>();

                // Each cluster is measured from its first (lowest) Z, not from its nearest
                // neighbour. Its total Z span is therefore at most the gate.
                while (end < sorted.Count && Math.Abs(sorted[end].Point.Z - sorted[start].Point.Z) <= gate)
                {
                    cluster.Add(end);
                    end++;
                }

                double avgZ = cluster.Average(k => sorted[k].Point.Z);
                foreach (int i in cluster)
                {
                    var pt = sorted[i].Point;
                    result[sorted[i].Idx] = new Point3d(pt.X, pt.Y, avgZ);
                }

                start = end;
            }

            return result.ToList();
        }

        /// <summary>
        /// Buckets points by signed distance divided by gate, rounded with Math.Round's default
        /// banker's rounding. For example, with gate 0.5, distances 0.9 and 1.2 give 1.8 and 2.4,
        /// which both round to 2 and share a bucket.
        /// </summary>
        private List<List<Point3d>> GroupByAxial(List<Point3d> pts, Curve c, double gate)
        {
            var groups = pts
                .GroupBy(p => Math.Round(GetSignedDistance(p, c) / gate))
                .Select(g => g.ToList())
                .ToList();

            return groups;
        }

        /// <summary>
        /// Orders points by their parameter on the curve and cuts the sequence wherever a point
        /// lies more than gate along the tangent from the previous point.
        /// </summary>
        private List<List<Point3d>> GroupByNormalPlane(List<Point3d> group, Curve c, double gate)
        {
            var sorted = group.OrderBy(p =>
            {
                c.ClosestPoint(p, out double t);
                return t;
            }).ToList();

            var planeGroups = new List<List<Point3d>>();
            if (sorted.Count == 0) return planeGroups;

            var current = new List<Point3d> { sorted[0] };

            for (int i = 1; i < sorted.Count; i++)
            {
                // The plane is rebuilt at each previous point, so a run is a chain. It can stretch
                // much longer than the gate as long as each step stays within it.
                c.ClosestPoint(sorted[i - 1], out double t);
                Plane plane = new Plane(c.PointAt(t), c.TangentAt(t));

                if (Math.Abs(plane.DistanceTo(sorted[i])) <= gate)
                    current.Add(sorted[i]);
                else
                {
                    planeGroups.Add(new List<Point3d>(current));
                    current = new List<Point3d> { sorted[i] };
                }
            }

            planeGroups.Add(current);
            return planeGroups;
        }

        private Point3d GetMedianDistancePoint(List<Point3d> nGroup, Curve c)
        {
            var ordered = nGroup.OrderBy(p =>
            {
                c.ClosestPoint(p, out double t);
                return t;
            }).ToList();

            // Uses the upper middle point along the curve; the group is never empty because
            // every group starts with one point.
            return ordered[ordered.Count / 2];
        }

        /// <summary>
        /// Returns horizontal distance to the curve, positive on the side where tangent × Z points.
        /// For example, with a tangent along +X, that vector is −Y. A point at (0, −2, 5) beside
        /// the origin then gives +2.
        /// </summary>
        private double GetSignedDistance(Point3d p, Curve c)
        {
            c.ClosestPoint(new Point3d(p.X, p.Y, 0), out double t);
            Vector3d tangent = c.TangentAt(t);
            Vector3d toZ = Vector3d.CrossProduct(tangent, Vector3d.ZAxis);

            Point3d projPoint = new Point3d(p.X, p.Y, 0);
            Vector3d v = projPoint - c.PointAt(t);
            return (v * toZ > 0) ? v.Length : -v.Length;
        }

        /// <summary>
        /// An empty list gives 0. For an even count this returns the upper of the two middle
        /// values, for example 3 from {1, 2, 3, 4}.
        /// </summary>
        private double GetMedian(List<double> list)
        {
            if (list.Count == 0) return 0;
            var sorted = list.OrderBy(x => x).ToList();
            return sorted[sorted.Count / 2];
        }

        protected override Bitmap Icon => Resources.adjustpoints;
        public override Guid ComponentGuid => new Guid("A4B4DFE7-9C82-4601-A039-4B6B920A8642");
    }
}
