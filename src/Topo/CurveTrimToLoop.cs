/*
 * Cuts a set of curves wherever they meet and keeps only the pieces that form closed loops. Each
 * curve collects cut points from self-intersections, crossings and overlaps with later curves. It
 * is then split at the sorted, merged cut parameters, with piece ends moved onto shared target
 * points. Piece endpoints are merged into graph nodes, and pieces with a free end are removed
 * repeatedly until none remain. The survivors are joined into the first output and listed raw in
 * the second.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace BrireMex.Topo
{
    public class CurveTrimToLoop : GH_Component
    {
        public CurveTrimToLoop() : base("Curve Trim to Loop", "TrimLoop", 
            "Trim overhanging parts of intersecting or closely passing curves, outputting the remaining closed loop. \n将一组输入的曲线相交出头的部分剪掉，留下的部分组成一条封闭的曲线。", 
            "BrireMex", "Topo") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", 
                "Input curves to intersect and form a loop. \n输入的曲线组。", 
                GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", 
                "Tolerance for intersection and closest point averaging. \n容差，用于相交和未相交但足够接近时的合并计算。", 
                GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Closed Curves", "C", 
                "Resulting closed curves. \n生成的封闭曲线。", 
                GH_ParamAccess.list);
            pManager.AddCurveParameter("Valid Segments", "S", 
                "Intermediate valid segments (for debugging). \n中间过程保留的有效线段(供调试)。", 
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var crvs = new List<Curve>();
            double tol = 0.01;
            if (!DA.GetDataList(0, crvs)) return;
            if (!DA.GetData(1, ref tol)) return;

            // 过滤无效曲线
            crvs = crvs.Where(c => c != null && c.IsValid).ToList();
            // With no valid curve, no outputs are set.
            if (crvs.Count == 0) return;

            var cutPoints = new List<List<CutPoint>>();
            for (int i = 0; i < crvs.Count; i++)
            {
                cutPoints.Add(new List<CutPoint>());
            }

            // 1. 收集所有相交点(包含自身相交及相互相交)
            for (int i = 0; i < crvs.Count; i++)
            {
                // 曲线自身相交检测
                var selfEvents = Intersection.CurveSelf(crvs[i], tol);
                if (selfEvents != null)
                {
                    foreach (var ev in selfEvents)
                    {
                        if (ev.IsPoint)
                        {
                            // A self-crossing cuts the curve at both of its parameters, and both
                            // pieces end at the same point.
                            cutPoints[i].Add(new CutPoint(ev.ParameterA, ev.PointA));
                            cutPoints[i].Add(new CutPoint(ev.ParameterB, ev.PointA));
                        }
                    }
                }

                for (int j = i + 1; j < crvs.Count; j++)
                {
                    // 曲线间相交检测
                    var events = Intersection.CurveCurve(crvs[i], crvs[j], tol, tol);
                    if (events != null)
                    {
                        foreach (var ev in events)
                        {
                            if (ev.IsPoint)
                            {
                                // Both curves are snapped to the midpoint of their two
                                // intersection points, so the pieces from each end at one shared
                                // location.
                                var midPt = (ev.PointA + ev.PointB) / 2.0;
                                cutPoints[i].Add(new CutPoint(ev.ParameterA, midPt));
                                cutPoints[j].Add(new CutPoint(ev.ParameterB, midPt));
                            }
                            else if (ev.IsOverlap)
                            {
                                // An overlap cuts each curve at both ends of its overlapping
                                // range, so the shared stretch becomes its own segment on each
                                // curve; each pair of matching ends (OverlapB.T0 lies across from
                                // OverlapA.T0) is snapped to its midpoint, as a crossing is.
                                var start = (crvs[i].PointAt(ev.OverlapA.T0) + crvs[j].PointAt(ev.OverlapB.T0)) / 2.0;
                                var end = (crvs[i].PointAt(ev.OverlapA.T1) + crvs[j].PointAt(ev.OverlapB.T1)) / 2.0;
                                cutPoints[i].Add(new CutPoint(ev.OverlapA.T0, start));
                                cutPoints[i].Add(new CutPoint(ev.OverlapA.T1, end));
                                cutPoints[j].Add(new CutPoint(ev.OverlapB.T0, start));
                                cutPoints[j].Add(new CutPoint(ev.OverlapB.T1, end));
                            }
                        }
                    }
                }
            }

            // 2. 根据切割点分割曲线并保留有效部分
            var segments = new List<Curve>();
            for (int i = 0; i < crvs.Count; i++)
            {
                var c = crvs[i];
                var pts = cutPoints[i];

                // 按切割参数排序
                pts.Sort((a, b) => a.T.CompareTo(b.T));

                // 聚合过于靠近的切割点
                var filtered = new List<CutPoint>();
                foreach (var pt in pts)
                {
                    if (filtered.Count == 0)
                    {
                        filtered.Add(pt);
                    }
                    else
                    {
                        // CutPoint is a class, so changing lastPt.Target updates the entry already
                        // stored in filtered.
                        var lastPt = filtered.Last();
                        // Cuts closer than 1e-5 in parameter are merged pairwise, not by a true
                        // mean. Targets 0, 0 and 3 on one axis give (0+0)/2=0, then (0+3)/2=1.5.
                        if (Math.Abs(pt.T - lastPt.T) < 1e-5) // 参数差非常小
                        {
                            // 如果相邻的切割点距离很近，取两者的平均值
                            lastPt.Target = (lastPt.Target + pt.Target) / 2.0;
                        }
                        else
                        {
                            filtered.Add(pt);
                        }
                    }
                }

                double startT = c.Domain.Min;
                Point3d? startTarget = null;

                // The loop runs one step past the last cut, so the final piece extends to
                // Domain.Max. For cuts at 0.3 and 0.7 on [0,1], the pieces are [0,0.3], [0.3,0.7]
                // and [0.7,1]. The outer ends at Domain.Min and Domain.Max keep their own
                // positions.
                for (int j = 0; j <= filtered.Count; j++)
                {
                    double endT = j < filtered.Count ? filtered[j].T : c.Domain.Max;
                    Point3d? endTarget = j < filtered.Count ? (Point3d?)filtered[j].Target : null;

                    // Pieces shorter than 1e-5 in parameter are dropped, but startT still
                    // advances, so the next piece starts at this cut.
                    if (endT - startT > 1e-5) // 过短的小段被过滤
                    {
                        Curve sub = c.Trim(startT, endT);
                        if (sub != null)
                        {
                            var subNurbs = sub.ToNurbsCurve();
                            if (startTarget.HasValue) subNurbs.SetStartPoint(startTarget.Value);
                            // Moving the piece ends onto the targets makes pieces from different
                            // curves meet exactly, so they map to the same graph node below.
                            if (endTarget.HasValue) subNurbs.SetEndPoint(endTarget.Value);
                            segments.Add(subNurbs);
                        }
                    }

                    startT = endT;
                    startTarget = endTarget;
                }
            }

            // 3. 构建无向图，并修剪分支，只保留环
            var uniquePoints = new List<Point3d>();
            var startNodes = new List<int>();
            var endNodes = new List<int>();

            foreach (var seg in segments)
            {
                // Nodes merge within a fixed 0.0001, independent of the tolerance input.
                // GetPointId returns the first stored point in range.
                startNodes.Add(GetPointId(seg.PointAtStart, 0.0001, uniquePoints));
                endNodes.Add(GetPointId(seg.PointAtEnd, 0.0001, uniquePoints));
            }

            var adj = new HashSet<int>[uniquePoints.Count];
            for (int i = 0; i < uniquePoints.Count; i++) adj[i] = new HashSet<int>();

            for (int i = 0; i < segments.Count; i++)
            {
                // adj holds segment indices per node. A segment starting and ending at the same
                // node is stored once by the HashSet, giving that node a count of 1, which is why
                // such loops are skipped during pruning.
                adj[startNodes[i]].Add(i);
                adj[endNodes[i]].Add(i);
            }

            // 拓扑剪枝剪去延伸悬挂部分
            var queue = new Queue<int>();
            for (int i = 0; i < uniquePoints.Count; i++)
            {
                // A node touched by only one segment is a dangling end (unless that segment is a
                // loop, skipped below), and pruning starts from these.
                if (adj[i].Count == 1) queue.Enqueue(i);
            }

            var validEdges = new bool[segments.Count];
            for (int i = 0; i < validEdges.Length; i++) validEdges[i] = true;

            // For four lines drawn past each other's corners, each line splits into two overhangs
            // and a middle piece. Each overhang has a free end of degree 1 and is removed. The
            // corners then have degree 2, and the four middle pieces remain as a square. Only
            // chains leading to a free end are removed; a piece linking two loops stays.
            while (queue.Count > 0)
            {
                int u = queue.Dequeue();
                // A node can be queued and then lose its last segment from the other end before it
                // is dequeued.
                if (adj[u].Count == 0) continue;

                // 自身悬挂分支
                int edgeIdx = adj[u].First();
                // A segment starting and ending here is a closed loop, not a dangling branch.
                if (startNodes[edgeIdx] == endNodes[edgeIdx]) continue;
                validEdges[edgeIdx] = false;

                int startNode = startNodes[edgeIdx];
                int endNode = endNodes[edgeIdx];

                adj[startNode].Remove(edgeIdx);
                adj[endNode].Remove(edgeIdx);

                if (adj[startNode].Count == 1) queue.Enqueue(startNode);
                if (adj[endNode].Count == 1) queue.Enqueue(endNode);
            }

            var finalSegs = new List<Curve>();
            for (int i = 0; i < segments.Count; i++)
            {
                if (validEdges[i])
                {
                    finalSegs.Add(segments[i]);
                }
            }

            // The join tolerance is twice the input tolerance, which also covers ends that were
            // snapped but left slightly apart.
            var joined = Curve.JoinCurves(finalSegs, tol * 2.0);
            DA.SetDataList(0, joined);
            DA.SetDataList(1, finalSegs);
        }

        /// <summary>
        /// One place to split a curve: T is its parameter on that curve, and Target is the shared
        /// point the adjoining pieces end at.
        /// </summary>
        private class CutPoint
        {
            public double T { get; set; }
            public Point3d Target { get; set; }
            public CutPoint(double t, Point3d target)
            {
                T = t;
                Target = target;
            }
        }

        /// <summary>
        /// Linear search over the known points, so building the graph costs on the order of
        /// segments × nodes.
        /// </summary>
        private int GetPointId(Point3d pt, double tol, List<Point3d> uniquePoints)
        {
            for (int i = 0; i < uniquePoints.Count; i++)
            {
                if (uniquePoints[i].DistanceTo(pt) <= tol) return i;
            }
            uniquePoints.Add(pt);
            return uniquePoints.Count - 1;
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.CurveTrimToLoop;
        public override Guid ComponentGuid { get { return new Guid("68E68A48-6CAB-4AFA-BE46-9D6A12AB0910"); } }
    }
}
