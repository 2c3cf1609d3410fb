/*
 * Builds a triangle mesh over the region enclosed by a closed curve, using a point cloud as
 * vertices. SolveInstance splits the points into boundary nodes (within tolerance of the curve,
 * ordered along it and made counterclockwise in the plane) and interior nodes (inside the curve).
 * GenerateAFTMesh turns the boundary into a front of directed edges. It then repeatedly takes the
 * first edge, picks the best-scoring third node that passes every geometric and topological check,
 * adds that face, and updates the front. It stops when the front is empty or every remaining edge
 * has failed in a row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace BrireMex.Topo
{
    public class AFTMeshGenerator : GH_Component
    {
        public AFTMeshGenerator(): base("AFT Constrained Mesher", "AFTMesh", 
            "Generate a constrained mesh using the Advancing Front Method. \n基于闭合边界曲线和点云，自动分离边界点并生成带拓扑约束的网格。", 
            "BrireMex", "Topo") { }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary Curve", "C", 
                "A closed curve defining the mesh boundary. \n定义网格边界的闭合曲线。", 
                GH_ParamAccess.item);
            pManager.AddPointParameter("Point Cloud", "Pts", 
                "Cloud of points including both boundary and internal points. \n包含边界点和内部点的混合点云。",
                GH_ParamAccess.list);
            // Containment, orientation and every 2D test use this plane; nodes are compared by
            // their X and Y in plane space, so the cloud is in effect meshed as its projection
            // onto the plane.
            pManager.AddPlaneParameter("Plane", "Pl", "Reference projection plane for meshing logic.",
                GH_ParamAccess.item, Plane.WorldXY);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", 
                "Generated constrained mesh. \n生成的约束拓扑网格。", 
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve boundaryCurve = null;
            List<Point3d> pts = new List<Point3d>();
            Plane plane = Plane.WorldXY;

            if (!DA.GetData(0, ref boundaryCurve)) return;
            if (!DA.GetDataList(1, pts)) return;
            DA.GetData(2, ref plane);

            if (boundaryCurve == null || !boundaryCurve.IsClosed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "边界曲线必须是闭合的。");
                return;
            }

            // 1. 识别并分离边界点与内部点
            double tol = 1e-4;
            // Points within tol of each other are merged first, so each location yields a single
            // node.
            var cleanPts = Point3d.CullDuplicates(pts, tol).ToList();
            List<Point3d> internalPts = new List<Point3d>();
            List<Tuple<double, Point3d>> curveProjections = new List<Tuple<double, Point3d>>();

            // 筛选出在曲线上的点 (边界点)
            foreach (var pt in cleanPts)
            {
                // Each point is classified by its distance to its closest curve point. Within tol,
                // it becomes a boundary node keyed by the curve parameter t. Otherwise it is kept
                // only if Contains reports it strictly inside. Points outside, points reported as
                // coincident, and points whose closest-point search fails are all dropped.
                if (boundaryCurve.ClosestPoint(pt, out double t))
                {
                    Point3d onCurvePt = boundaryCurve.PointAt(t);
                    if (pt.DistanceTo(onCurvePt) <= tol)
                    {
                        // The input point itself is stored, not its projection onto the curve, so
                        // boundary vertices keep their given positions.
                        curveProjections.Add(new Tuple<double, Point3d>(t, pt));
                    }
                    else
                    {
                        // 如果点不在曲线上，判断是否在曲线内部，不在内部的点直接忽略
                        if (boundaryCurve.Contains(pt, plane, tol) == PointContainment.Inside)
                        {
                            internalPts.Add(pt);
                        }
                    }
                }
            }

            // At least three boundary nodes are needed to enclose any area for the initial front.
            if (curveProjections.Count < 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "曲线上的边界点少于3个。");
                return;
            }

            // 按曲线参数排序，确保边界节点的顺序是物理连续的
            curveProjections.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            // Sorting by t orders the nodes along the curve's own direction, starting from its
            // seam.
            List<Point3d> sortedBoundaryPts = curveProjections.Select(x => x.Item2).ToList();

            // 自动确保有序边界列表为逆时针 (CCW)，作为AFT基准多边形
            if (boundaryCurve.ClosedCurveOrientation(plane) == CurveOrientation.Clockwise)
            {
                // After this, the interior lies to the left of every directed boundary edge i→i+1,
                // which is the side IsOnLeft accepts. Without the reversal, a clockwise curve
                // would only accept triangles outside the region.
                sortedBoundaryPts.Reverse();
            }

            // 2. 执行核心AFT拓扑映射与约束生成
            Mesh resultMesh = GenerateAFTMesh(sortedBoundaryPts, internalPts, plane);

            // GenerateAFTMesh returns its mesh even if some fronts were never closed, so a partly
            // filled region is still output when the mesh is valid.
            if (resultMesh != null && resultMesh.IsValid)
            {
                DA.SetData(0, resultMesh);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "网格生成失败，请检查点云是否覆盖面域或拓扑冲突。");
            }
        }

        /// <summary>
        /// Runs the advancing-front loop in plane coordinates. It returns a mesh whose face
        /// vertices index the boundary nodes first, then the interior nodes.
        /// </summary>
        private Mesh GenerateAFTMesh(List<Point3d> boundaryPts, List<Point3d> internalPts, Plane basePlane)
        {
            // 数据初始化与坐标归一化
            int bCount = boundaryPts.Count;
            List<Node> allNodes = new List<Node>();

            for (int i = 0; i < bCount; i++)
            {
                basePlane.RemapToPlaneSpace(boundaryPts[i], out Point3d localPt);
                // Node.Index equals the node's position in allNodes and its vertex index. For
                // boundary nodes, BoundaryIndex is also its position in the ordered boundary.
                allNodes.Add(new Node(i, boundaryPts[i], localPt, true, i));
            }
            for (int i = 0; i < internalPts.Count; i++)
            {
                basePlane.RemapToPlaneSpace(internalPts[i], out Point3d localPt);
                // Interior nodes follow the boundary ones and carry BoundaryIndex -1, which
                // IsValidEdge treats as 'not on the boundary'.
                allNodes.Add(new Node(bCount + i, internalPts[i], localPt, false, -1));
            }

            // 初始化活动波前 (Active Fronts)
            List<Edge> activeFronts = new List<Edge>();
            for (int i = 0; i < bCount; i++)
            {
                // For four boundary nodes the front starts as 0→1, 1→2, 2→3, 3→0; the modulo
                // closes the polygon.
                activeFronts.Add(new Edge(allNodes[i], allNodes[(i + 1) % bCount]));
            }

            // 初始化网格对象
            Mesh mesh = new Mesh();
            // Vertices are added in allNodes order so that AddFace can use Node.Index directly.
            foreach (var n in allNodes) mesh.Vertices.Add(n.Pt);

            // Counts consecutive edges that found no candidate. When it reaches the front size,
            // every front edge has been tried since the last face was added, and the loop ends.
            int stallCount = 0;
            // 当所有活动波前边都无法推进时停止
            while (activeFronts.Count > 0 && stallCount < activeFronts.Count)
            {
                Edge front = activeFronts[0];
                Node n1 = front.Start;
                Node n2 = front.End;

                Node bestNode = null;
                // Degenerate candidates score double.MaxValue, which never beats this start value,
                // so they are never chosen.
                double minQuality = double.MaxValue;

                // 筛选第三顶点 (寻找满足AFT约束的最优C点)
                foreach (var n3 in allNodes)
                {
                    // 排除自身顶点
                    if (n3 == n1 || n3 == n2) continue;

                    // 拓扑校验 1：三角形必须严格位于当前波前边 n1->n2 的左侧（保证逆时针展开，不穿透计算域外）
                    if (!IsOnLeft(n1.LocalPt, n2.LocalPt, n3.LocalPt)) continue;

                    // 拓扑校验 2：边界拓扑约束（禁止三个边界点成三角形、禁止非相邻边界点相连）
                    if (!IsTopologyValid(n1, n2, n3, bCount)) continue;

                    // 拓扑校验 3：空三角形检查（新生成的三角形内部不含任何其它点）
                    if (!IsTriangleEmpty(n1, n2, n3, allNodes)) continue;

                    // 拓扑校验 4：活动波前相交检查（新生成的前沿边不能与其它活动前沿边相交）
                    if (IsIntersectingActiveFronts(n1, n3, activeFronts) || IsIntersectingActiveFronts(n3, n2, activeFronts)) continue;

                    // 质量度量评分
                    double quality = GetAFTQualityScore(n1.LocalPt, n2.LocalPt, n3.LocalPt);
                    // With a strict comparison, a tie keeps the node that appears earlier in
                    // allNodes.
                    if (quality < minQuality)
                    {
                        minQuality = quality;
                        bestNode = n3;
                    }
                }

                if (bestNode != null)
                {
                    // 找到有效点：生成三角形面
                    mesh.Faces.AddFace(n1.Index, n2.Index, bestNode.Index);

                    // 移除已处理的波前并更新活动前沿面
                    activeFronts.RemoveAt(0);
                    // The two new sides become front edges unless their reverse is already on the
                    // front. For example, after 0→1 picks node 5, the front gains 0→5 and 5→1.
                    // When 1→2 later picks 5, the edge 1→5 cancels 5→1 and only 5→2 is added.
                    UpdateFronts(activeFronts, n1, bestNode);
                    UpdateFronts(activeFronts, bestNode, n2);

                    stallCount = 0; // 找到有效点，重置停滞计数器
                }
                else
                {
                    // 当前波前边找不到有效自由点：将其延后处理，让其它区域先生长
                    activeFronts.RemoveAt(0);
                    // Moving the edge to the back gives other edges a chance to grow first; a face
                    // added elsewhere may later make a candidate available here.
                    activeFronts.Add(front);
                    stallCount++;
                }
            }

            mesh.Normals.ComputeNormals();
            // Compact removes vertices that no face uses, such as interior points never reached,
            // and renumbers the rest.
            mesh.Compact();
            return mesh;
        }

        #region 极端拓扑约束检查与计算辅助方法

        /// <summary>
        /// 计算网格生长质量度量评分。
        /// 值越小质量越好。
        /// </summary>
        private double GetAFTQualityScore(Point3d a, Point3d b, Point3d c)
        {
            // d1, d2 and d3 are the squared lengths of ab, bc and ca in the plane's XY.
            double d1 = (b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y);
            double d2 = (c.X - b.X) * (c.X - b.X) + (c.Y - b.Y) * (c.Y - b.Y);
            double d3 = (a.X - c.X) * (a.X - c.X) + (a.Y - c.Y) * (a.Y - c.Y);

            double cross = CrossProduct(a, b, c);
            // cross is twice the signed area; collinear or clockwise triangles get the worst
            // score.
            if (cross < 1e-7) return double.MaxValue; // 退化几何：禁止在同一直线上生成三角形

            // For a=(0,0), b=(1,0), c=(0.5,0.866): every d is 1 and cross² is 0.75, so rho is
            // about 1.33. geomSum, the two new sides, is 2, giving a score of about 2.67. With
            // c=(0,1) the score is 2×3=6, so near-equilateral triangles with short new sides win.
            double rho = (d1 * d2 * d3) / (cross * cross);
            double geomSum = d2 + d3;

            return rho * geomSum;
        }

        /// <summary>
        /// 验证三角形边连接拓扑：禁止边界点与边界点产生非相邻连接（防止连线穿越边界）。
        /// </summary>
        private bool IsTopologyValid(Node n1, Node n2, Node n3, int bCount)
        {
            // 三个顶点都是边界点时禁止生成
            if (n1.IsBoundary && n2.IsBoundary && n3.IsBoundary) return false;

            // 检查边 n1-n3
            if (!IsValidEdge(n1, n3, bCount)) return false;
            // 检查边 n3-n2
            if (!IsValidEdge(n3, n2, bCount)) return false;

            return true;
        }

        private bool IsValidEdge(Node n1, Node n2, int bCount)
        {
            if (n1.IsBoundary && n2.IsBoundary)
            {
                // 如果两端都在边界上，则必须是原始曲线上相邻的两个采样点
                int diff = Math.Abs(n1.BoundaryIndex - n2.BoundaryIndex);
                // The bCount-1 case is the wrap-around pair. With bCount=6, nodes 0 and 5 are
                // adjacent, but 0 and 2 are not.
                if (diff == 1 || diff == bCount - 1) return true;
                return false;
            }
            return true; // 包含内部点的边总是合法的
        }

        /// <summary>
        /// 空三角形检查：先用包围盒（Bounding Box）快速筛选，再做精确校验。
        /// </summary>
        private bool IsTriangleEmpty(Node n1, Node n2, Node n3, List<Node> allNodes)
        {
            // The axis-aligned box of the triangle lets most nodes be rejected with four
            // comparisons.
            double minX = Math.Min(n1.LocalPt.X, Math.Min(n2.LocalPt.X, n3.LocalPt.X));
            double maxX = Math.Max(n1.LocalPt.X, Math.Max(n2.LocalPt.X, n3.LocalPt.X));
            double minY = Math.Min(n1.LocalPt.Y, Math.Min(n2.LocalPt.Y, n3.LocalPt.Y));
            double maxY = Math.Max(n1.LocalPt.Y, Math.Max(n2.LocalPt.Y, n3.LocalPt.Y));

            foreach (var node in allNodes)
            {
                // 排除三角形的三个构成顶点本身
                if (node == n1 || node == n2 || node == n3) continue;

                // 【包围盒极速剔除】：如果该节点不在三角形的包围盒内，直接跳过叉积检查
                if (node.LocalPt.X < minX || node.LocalPt.X > maxX ||
                    node.LocalPt.Y < minY || node.LocalPt.Y > maxY)
                {
                    continue;
                }

                // 精确校验：该点如果位于三角形内部，则构成冲突，该三角形非空
                if (CrossProduct(n1.LocalPt, n2.LocalPt, node.LocalPt) >= -1e-6 &&
                    CrossProduct(n2.LocalPt, n3.LocalPt, node.LocalPt) >= -1e-6 &&
                    CrossProduct(n3.LocalPt, n1.LocalPt, node.LocalPt) >= -1e-6)
                {
                    // The three tests assume n1, n2, n3 are counterclockwise, which IsOnLeft
                    // already ensured. With the -1e-6 slack, a node lying on an edge of the
                    // triangle also counts as inside and blocks it.
                    return false;
                }
            }
            return true;
        }

        private bool IsOnLeft(Point3d a, Point3d b, Point3d c)
        {
            // The threshold is strict, so a node collinear with the front edge is never a
            // candidate.
            return CrossProduct(a, b, c) > 1e-6;
        }

        private double CrossProduct(Point3d a, Point3d b, Point3d c)
        {
            // This is the Z of (b−a)×(c−a), ignoring Z coordinates. It is positive when c is left
            // of a→b and equals twice the triangle's signed area.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>
        /// 验证新生成的边是否与当前已注册在案（活动中）的波前边线相交。
        /// 允许在具有共享端点的位置挨着，但禁止任何穿插与截断。
        /// </summary>
        private bool IsIntersectingActiveFronts(Node a, Node b, List<Edge> fronts)
        {
            foreach (var f in fronts)
            {
                // 跳过拥有共同端点的前沿线（这是相邻边的常规情况）
                if (f.Start == a || f.Start == b || f.End == a || f.End == b) continue;

                // The edge at index 0 that is being advanced is still in the list, but it shares
                // n1 or n2 and is skipped above.
                if (SegmentsIntersectStrict(a.LocalPt, b.LocalPt, f.Start.LocalPt, f.End.LocalPt))
                    return true;
            }
            return false;
        }

        private bool SegmentsIntersectStrict(Point3d p1, Point3d p2, Point3d p3, Point3d p4)
        {
            double d1 = CrossProduct(p3, p4, p1);
            double d2 = CrossProduct(p3, p4, p2);
            double d3 = CrossProduct(p1, p2, p3);
            double d4 = CrossProduct(p1, p2, p4);

            // A crossing is reported only when each segment's ends lie strictly on opposite sides
            // of the other's line. Touching at a point and collinear overlap both pass as
            // non-crossing.
            if (d1 * d2 < -1e-7 && d3 * d4 < -1e-7)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 更新活动波前(Active Fronts)集合。
        /// 如果新产生的边与已有的反向边匹配，则代表该处已接合封闭，移除该波前边。
        /// </summary>
        private void UpdateFronts(List<Edge> fronts, Node n1, Node n2)
        {
            // A front edge running the opposite way means the area on its other side is already
            // meshed. The two cancel, and neither stays on the front.
            int existingIndex = fronts.FindIndex(e => e.Start == n2 && e.End == n1);
            if (existingIndex >= 0)
            {
                fronts.RemoveAt(existingIndex);
            }
            else
            {
                fronts.Add(new Edge(n1, n2));
            }
        }

        #endregion

        /// <summary>
        /// One mesh vertex, with its world position Pt, its plane-space position LocalPt, and its
        /// place in the boundary ordering.
        /// </summary>
        private class Node
        {
            public int Index { get; set; }
            public Point3d Pt { get; set; }
            public Point3d LocalPt { get; set; }
            public bool IsBoundary { get; set; }
            public int BoundaryIndex { get; set; }

            public Node(int index, Point3d pt, Point3d localPt, bool isBoundary, int bIndex)
            {
                Index = index;
                Pt = pt;
                LocalPt = localPt;
                IsBoundary = isBoundary;
                BoundaryIndex = bIndex;
            }
        }

        /// <summary>
        /// Directed front edge; the unmeshed area lies to its left.
        /// </summary>
        private class Edge
        {
            public Node Start { get; set; }
            public Node End { get; set; }
            public Edge(Node start, Node end)
            {
                Start = start;
                End = end;
            }
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.AFTMeshGenerator;
        /// <summary>
        /// Grasshopper matches saved definitions to the component by this id, so it has to stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("C98056C2-0B01-4AF6-AB06-43945DCBDFAB"); } }
    }
}
