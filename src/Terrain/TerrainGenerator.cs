/*
 * Turns each branch of a point tree into a NURBS surface: the points are tessellated into a mesh
 * in a reference plane, and a rectangular grid is laid over the mesh's box in that plane, inset by
 * a margin. Each grid point is dropped onto the mesh along the plane's Z, and the resulting m×n
 * points become the control points of NurbsSurface.CreateFromPoints. A branch uses the last plane
 * of the plane branch with the same index, or of the last plane branch when there are fewer.
 * Branches with fewer than three points, or whose mesh fails, give no surface; results keep the
 * source branch path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Runtime;

namespace BrireMex.Terrain
{
    public class TerrainGenerator : GH_Component
    {
        public TerrainGenerator()
          : base("Terrain Generator", "TerrainGen", "Generate a terrain surface from an expanded point cloud. \n从补齐后的点云生成最终的地形曲面。", "BrireMex", "Terrain")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Pts", "Expanded point cloud. \n补齐扩充后的点云。", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Plane", "P", "Reference plane for the terrain. \n参考平面，默认xy平面。", GH_ParamAccess.tree, Plane.WorldXY);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "S", "Generated terrain surface. \n生成地形曲面。", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Point> ptsTree;
            if (!DA.GetDataTree(0, out ptsTree)) return;

            GH_Structure<GH_Plane> planeTree;
            if (!DA.GetDataTree(1, out planeTree)) return;

            GH_Structure<GH_Surface> outSurfaces = new GH_Structure<GH_Surface>();

            for (int i = 0; i < ptsTree.PathCount; i++)
            {
                GH_Path path = ptsTree.Paths[i];
                List<GH_Point> branch = ptsTree.Branches[i];

                // --- 1. 确定基准坐标系 ---
                Plane basePlane = Plane.WorldXY; // 默认
                if (planeTree.PathCount > 0)
                {
                    // Example: three point branches and one plane branch all use plane branch 0.
                    int planeIndex = Math.Min(i, planeTree.PathCount - 1);
                    var planeBranch = planeTree.Branches[planeIndex];
                    if (planeBranch.Count > 0)
                    {
                        basePlane = planeBranch[planeBranch.Count - 1].Value; // 取最后一个
                    }
                }

                // --- 2. 获取点云 ---
                List<Point3d> rawPts = new List<Point3d>();
                foreach (var goo in branch) if (goo != null) rawPts.Add(goo.Value);

                // Fewer than three points cannot be tessellated, so the branch is left out of the
                // output.
                if (rawPts.Count < 3) continue;

                // --- 3. 构建网格 ---
                Mesh originalMesh = Mesh.CreateFromTessellation(rawPts, null, basePlane, false);
                if (originalMesh == null || !originalMesh.IsValid) continue;

                // 计算基准平面内的包围盒
                Box nodeBox = new Box(originalMesh.GetBoundingBox(basePlane));
                // The box is measured in basePlane coordinates, so these intervals are plane X and
                // Y values used directly by the rectangle below.
                var xInt = nodeBox.X;
                var yInt = nodeBox.Y;
                // 缩小边界
                double margin = 2;
                // The margin is a fixed 2 model units on each side, not scaled to the data; an X
                // range of 0 to 50 becomes 2 to 48.
                double xMin = xInt.Min + margin;
                double xMax = xInt.Max - margin;
                double yMin = yInt.Min + margin;
                double yMax = yInt.Max - margin;

                // 防止反转保护
                if (xMin >= xMax)
                {
                    // An extent of 4 or less collapses to a 0.002-wide strip at its centre instead
                    // of an inverted interval.
                    double mid = (xInt.Min + xInt.Max) / 2.0;
                    xMin = mid - 0.001; xMax = mid + 0.001;
                }
                if (yMin >= yMax)
                {
                    double mid = (yInt.Min + yInt.Max) / 2.0;
                    yMin = mid - 0.001; yMax = mid + 0.001;
                }
                Rectangle3d rect = new Rectangle3d(basePlane,
                    new Interval(xMin, xMax),
                    new Interval(yMin, yMax)
                );

                // 计算长宽比
                double width = rect.Width;
                double height = rect.Height;
                if (height <= 0) continue; // 防止除以零

                double aspectRatio = width / height;

                // 计算网格精度 (使总点数接近 totalPts)
                // 面积 = width * height
                // 新密度 = n / (width * height)
                // 新间距 = sqrt( (width * height) / n )
                // 网格尺寸 (m, n) = sqrt (aspectRatio * totalPts) 和 sqrt (totalPts / aspectRatio)
                int totalPts = rawPts.Count;

                // Example: 100 points over a 40 by 20 rectangle give ratio 2, n = ceil(sqrt(50)) =
                // 8 and m = ceil(16) = 16, so 128 samples.
                int n = (int)Math.Ceiling(Math.Sqrt(totalPts / aspectRatio));
                n = Math.Max(2, n);
                
                int m = (int)Math.Ceiling(n * aspectRatio);
                m = Math.Max(2, m);
                
                // 生成网格交点
                List<Point3d> divisionPts = new List<Point3d>();

                // 步进采点
                for (int u = 0; u < m; u++)
                {
                    // 计算 u 在参数域 [0, 1] 的位置
                    // 访问矩形 x 区间属性：rect.X.ParameterAt(t)
                    double x = rect.X.ParameterAt((double)u / (m - 1));

                    // Point index is u*n + v, the layout the surface call below reads with m
                    // points in U and n in V.
                    for (int v = 0; v < n; v++)
                    {
                        // 计算 v 在参数域 [0, 1] 的位置
                        double y = rect.Y.ParameterAt((double)v / (n - 1));
                        // Samples lie on the base plane itself, at plane coordinates x and y.
                        Point3d pt = basePlane.PointAt(x, y, 0);
                        divisionPts.Add(pt);
                    }
                }

                Point3d[] projectPts = new Point3d[divisionPts.Count];
                Vector3d zAxis = basePlane.ZAxis;
                // Each iteration writes only its own slot of projectPts and reads the mesh, so the
                // output order stays the grid order.
                Parallel.For(0, divisionPts.Count, idx => {
                    Point3d pt = divisionPts[idx];
                    // The ray starts 100000 units up the plane's Z axis and points back down
                    // through the sample.
                    Ray3d ray = new Ray3d(pt + zAxis * 100000, -zAxis);
                    
                    // 尝试射线投影
                    double t = Rhino.Geometry.Intersect.Intersection.MeshRay(originalMesh, ray);
                    // A negative parameter means the ray missed the mesh.
                    if (t >= 0)
                    {
                        projectPts[idx] = ray.PointAt(t);
                    }
                    else
                    {
                        // 兜底逻辑：最近点投影
                        originalMesh.ClosestPoint(pt, out Point3d closestPt, out var _, double.MaxValue);
                        // On a miss the sample keeps its own plane X and Y and takes only the
                        // height of the nearest mesh point, so the grid stays regular.
                        basePlane.RemapToPlaneSpace(closestPt, out var closestLocal);
                        basePlane.RemapToPlaneSpace(pt, out var sampleLocal);
                        projectPts[idx] = basePlane.PointAt(sampleLocal.X, sampleLocal.Y, closestLocal.Z);
                    }
                });

                // 构建曲面
                // 需要确保输入点是按 U=0...Max, V=0...Max 排列的 (CreateFromPoints 的要求)
                
                int degU = Math.Min(3, m - 1);
                // Degree is capped at 3 and at one less than the point count; a count of 2 gives
                // degree 1.
                int degV = Math.Min(3, n - 1);
                
                // 重新生成 NURBS
                NurbsSurface nurbsS = NurbsSurface.CreateFromPoints(
                    projectPts, m, n, degU, degV
                );

                // A failed surface adds nothing for that path.
                if (nurbsS != null)
                {
                    outSurfaces.Append(new GH_Surface(nurbsS), path);
                }
            }

            DA.SetDataTree(0, outSurfaces);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.TerrainGenerator;
        public override Guid ComponentGuid => new Guid("A5ED9AC5-C2DD-46EB-A5DD-07EDE95DB552");
    }
}
