/*
 * Builds an extended terrain point cloud, branch by branch, from contour curves or scattered spot
 * points, using a Gaussian kernel to estimate heights beyond and between the data. Curves are
 * joined, reshaped through their control points and resampled about every 10 m. A branch holding
 * only points is first expanded by the kernel sampler, then triangulated and sliced into contours,
 * which go through the same curve route. The resampled points, plus kernel-generated points spread
 * over the plane-aligned bounding rectangle, are appended under the branch's own path. Heights are
 * always signed distances along the reference plane's normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace BrireMex.Terrain
{
    public class KdePointExtrapolator : GH_Component
    {
        public KdePointExtrapolator()
            : base("KdePointExtrapolator", "PtsExt",
                "Process curves or points and expand the boundary using KDE. \n处理曲线或点云，并使用 KDE 算法补齐和扩充边界。",
                "BrireMex", "Terrain") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Input Point3d or Curve (Unit in meters). \n输入的点或曲线，单位要求为m。", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Plane", "P", "Reference plane for the terrain. \n参考平面，默认xy平面。", GH_ParamAccess.tree, Plane.WorldXY);
            pManager.AddIntegerParameter("CandidateCount", "C", "Total number of candidate points for sampling (e.g., 10000). \n采样的候选点总数 (例如: 10000)。", GH_ParamAccess.item, 10000);
            pManager.AddNumberParameter("KdeFactor", "F", "KDE kernel function factor (controls distribution smoothness, recommended 0.01~1.0). \nKDE 核函数因子 (建议范围 0.01~1.0)。", GH_ParamAccess.item, 0.1);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Pts", "Expanded point cloud. \nKDE补齐扩充后的点云。", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_GeometricGoo> geoTree;
            if (!DA.GetDataTree(0, out geoTree)) return;
            GH_Structure<GH_Plane> planeTree;
            if (!DA.GetDataTree(1, out planeTree)) return;

            // The return value of GetData is ignored, so a failed read keeps the default. A count
            // below 1, or a factor of zero or less, is also reset to the default without a
            // message.
            int candidateCount = 10000;
            DA.GetData(2, ref candidateCount);
            if (candidateCount < 1) candidateCount = 10000;

            double kdeFactor = 0.1;
            DA.GetData(3, ref kdeFactor);
            if (kdeFactor <= 0) kdeFactor = 0.1;

            GH_Structure<GH_Point> outputTree = new GH_Structure<GH_Point>();

            for (int i = 0; i < geoTree.PathCount; i++)
            {
                GH_Path path = geoTree.Paths[i];
                List<IGH_GeometricGoo> branchGeos = geoTree.Branches[i];

                // 获取对应分支的参考平面（如果不足，使用最后一个分支的最后一个平面）
                Plane referencePlane = Plane.WorldXY;
                // Branches pair with planes by index, and every geometry branch beyond the last
                // plane branch reuses that last one. Within a plane branch only its final plane
                // counts, so three geometry branches with one plane branch all share that plane.
                if (planeTree.PathCount > 0)
                {
                    int planeIdx = Math.Min(i, planeTree.PathCount - 1);
                    var planeBranch = planeTree.Branches[planeIdx];
                    if (planeBranch.Count > 0)
                    {
                        referencePlane = planeBranch[planeBranch.Count - 1].Value;
                    }
                }

                List<Curve> inputCurves = new List<Curve>();
                List<Point3d> inputPoints = new List<Point3d>();

                // Items that cast to neither curve nor point, such as surfaces or meshes, are
                // ignored.
                foreach (var goo in branchGeos)
                {
                    if (goo == null) continue;
                    if (goo.CastTo(out Curve rhCurve))
                        inputCurves.Add(rhCurve);
                    else if (goo.CastTo(out Point3d rhPoint))
                        inputPoints.Add(rhPoint);
                }

                // Only a branch with points and no curves is turned into contours first. A branch
                // mixing both keeps its points as they are and adds them to the curve samples
                // below.
                if (inputCurves.Count == 0 && inputPoints.Count > 0)
                {
                    // This first pass runs the kernel sampler on the raw points to get a denser
                    // cloud to triangulate. The 1 mm cull then merges near-coincident samples
                    // before tessellation.
                    var originalBoundary = FastKdeExtrapolator.GenerateOptimizedOrganicBoundary(inputPoints, referencePlane, candidateCount, kdeFactor);
                    var distinctBoundary = Point3d.CullDuplicates(originalBoundary, 0.001);
                    if (distinctBoundary != null && distinctBoundary.Length >= 3)
                    {
                        originalBoundary = distinctBoundary.ToList();
                    // The lowest and highest points are chosen by Z in the reference plane's
                    // coordinates, not world Z, so a tilted plane is sliced along its own normal.
                    Point3d minPt = originalBoundary[0], maxPt = originalBoundary[0];
                    double minZ = double.MaxValue, maxZ = double.MinValue;
                    foreach (var p in originalBoundary)
                    {
                        referencePlane.RemapToPlaneSpace(p, out Point3d flat);
                        if (flat.Z < minZ) { minZ = flat.Z; minPt = p; }
                        if (flat.Z > maxZ) { maxZ = flat.Z; maxPt = p; }
                    }
                    double height = maxZ - minZ;
                    // There is one slice per whole unit of height, with both ends included. A
                    // range of 4.3 m gives 5 slices and 6 cutting planes about 0.86 m apart, from
                    // the lowest point to the highest.
                    int slices = (int)Math.Ceiling(height);
                    if (slices < 1) slices = 1;

                    // The cloud is triangulated in the reference plane. If this fails, no contours
                    // are made.
                    Mesh tempMesh = Mesh.CreateFromTessellation(originalBoundary, null, referencePlane, false);
                    if (tempMesh != null && tempMesh.IsValid)
                    {
                        // Cut heights step along the straight segment from the lowest to the
                        // highest point. Each cutting plane passes through its step and stays
                        // parallel to the reference plane, so only the step's plane-space height
                        // matters.
                        Line heightLine = new Line(minPt, maxPt);
                        for (int s = 0; s <= slices; s++)
                        {
                            double param = (double)s / slices;
                            Point3d checkPt = heightLine.PointAt(param);

                            Plane cutPlane = new Plane(checkPt, referencePlane.XAxis, referencePlane.YAxis);
                            var polylines = Rhino.Geometry.Intersect.Intersection.MeshPlane(tempMesh, cutPlane);
                            if (polylines != null)
                            {
                                foreach (var poly in polylines)
                                {
                                    if (poly.Count > 1)
                                    {
                                        // A two-point polyline gets a degree-1 curve and longer
                                        // ones get degree 3, keeping the degree below the point
                                        // count.
                                        int degree = Math.Min(3, poly.Count - 1);
                                        Curve crv = Curve.CreateInterpolatedCurve(poly, degree);
                                        if (crv != null) inputCurves.Add(crv);
                                    }
                                }
                            }
                        }
                    }
                    }
                    // The points are cleared even when fewer than three distinct samples or no
                    // valid mesh came out. In that case the branch reaches the later three-point
                    // check empty and is skipped.
                    inputPoints.Clear();
                }

                List<Point3d> allEdgePoints = new List<Point3d>();

                if (inputCurves.Count > 0)
                {
                    // Joining first means an outline split into several curves is rebuilt and
                    // resampled as one curve, not piece by piece.
                    Curve[] joinedCurves = Curve.JoinCurves(inputCurves);  // 先拼接多个独立曲线成连续轮廓
                    foreach (Curve crv in joinedCurves)
                    {
                        // 转为 NurbsCurve
                        NurbsCurve nc = crv.ToNurbsCurve();
                        if (nc == null) continue;
                        // 使用 Control Points 存储轮廓
                        List<Point3d> cvPts = new List<Point3d>();
                        // Consecutive control points closer than 1e-6 are merged, so the
                        // interpolation below is never given coincident neighbours.
                        foreach (var cp in nc.Points)
                        {
                            // 避免重复的控制点
                            if (cvPts.Count == 0 || cvPts.Last().DistanceTo(cp.Location) > 1e-6)
                            {
                                cvPts.Add(cp.Location);
                            }
                        }
                        if (cvPts.Count < 2) continue;
                        // 创建修形插值曲线
                        Curve refinedCrv = Curve.CreateInterpolatedCurve(cvPts, 3);
                        if (refinedCrv != null)
                        {
                            // 增密：按长度均匀等分出修形后的边界点
                            double len = refinedCrv.GetLength();
                            // A 95 m curve gives ceil(9.5) = 10 segments. An open curve shorter
                            // than 10 m still gets one segment, which yields its two endpoints.
                            int divCount = (int)Math.Ceiling(len * 0.1);  // 每10m一个点
                            divCount = Math.Max(1, divCount);
                            double[] divParams = refinedCrv.DivideByCount(divCount, true);
                            if (divParams != null)
                            {
                                foreach (double refinedT in divParams)
                                    allEdgePoints.Add(refinedCrv.PointAt(refinedT));
                            }
                        }
                    }
                }
                allEdgePoints.AddRange(inputPoints);

                // Samples within 1 mm merge. A branch left with fewer than three distinct points
                // adds nothing to the output.
                var cleaned = Point3d.CullDuplicates(allEdgePoints, 0.001);
                if (cleaned == null || cleaned.Length < 3)
                {
                    continue;
                }

                List<Point3d> originalBoundaryFinal = new List<Point3d>(cleaned);
                // This second pass gives the final result: the boundary samples followed by the
                // generated fill points.
                List<Point3d> optimizedPoints = FastKdeExtrapolator.GenerateOptimizedOrganicBoundary(originalBoundaryFinal, referencePlane, candidateCount, kdeFactor);
                foreach (var p in optimizedPoints)
                {
                    outputTree.Append(new GH_Point(p), path);
                }
            }

            DA.SetDataTree(0, outputTree);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return BrireMex.Properties.Resources.KdePointExtrapolator;
            }
        }

        public override Guid ComponentGuid => new Guid("BBA57969-B0E5-4605-AC9B-5E9F8CF09620");

        internal static class FastKdeExtrapolator
        {
            /// <summary>
            /// Returns the input points followed by generated ones: 80 points around the edge of
            /// the plane-aligned bounding rectangle, then accepted random samples, all culled at 1
            /// cm. Every generated point sits at its plane position, raised along the normal by a
            /// kernel-weighted mean of the input heights.
            /// </summary>
            public static List<Point3d> GenerateOptimizedOrganicBoundary(
                List<Point3d> originalPoints, Plane plane, int candidateCount, double kdeFactor)
            {
                List<Point3d> resultPoints = new List<Point3d>(originalPoints.Count + candidateCount / 2);
                resultPoints.AddRange(originalPoints);

                // Points are dropped flat onto the plane for all distance work, so density and
                // neighbours are judged in plan only. Their heights are kept separately in origZ.
                List<Point3d> projectedPts = originalPoints.Select(p => plane.ClosestPoint(p)).ToList();
                Box box = new Box(plane, originalPoints);
                // If the bounding box is not valid, only the input points come back and nothing is
                // generated.
                if (!box.IsValid) return resultPoints;

                // 记录原始点相对于参考平面的精确Z距离 (有符号)
                double[] origZ = new double[originalPoints.Count];
                for (int i = 0; i < originalPoints.Count; i++)
                {
                    Point3d p = originalPoints[i];
                    // The signed height is the distance to the foot point on the plane, negated
                    // below the normal side. A point 3 m under a WorldXY plane at z=0 gets -3.
                    plane.ClosestParameter(p, out double u, out double v);
                    double dist = p.DistanceTo(plane.PointAt(u, v));
                    // 计算向量与ZAxis的点积符号
                    if ((p - plane.PointAt(u, v)) * plane.ZAxis < 0) dist = -dist;
                    origZ[i] = dist;
                }

                PointCloud projCloud = new PointCloud(projectedPts);

                double totalArea = box.X.Length * box.Y.Length;
                // This treats the points as spread evenly over the rectangle. For example, 100
                // points over 200 m × 50 m give sqrt(100) = 10 m, so candidates within 15 m of an
                // input point are later rejected. The divisor is the point count, which both
                // callers keep at three or more.
                double avgSpacing = Math.Sqrt(totalArea / originalPoints.Count);
                double gapTolerance = avgSpacing * 1.5; // 根据密度自适应

                double densityThreshold = 0.0001; // 剔除尾部极微弱积分点
                // This is the distance at which one kernel term drops to 0.0001. Solving
                // exp(-k·r²) = 0.0001 gives r = sqrt(ln(10000)/k): about 9.6 m for k = 0.1 and 3.0
                // m for k = 1. Neighbours farther away are ignored by both estimates.
                double searchRadius = Math.Sqrt(-Math.Log(densityThreshold) / kdeFactor);

                RTree rTree = new RTree();
                // Each point is stored under its list index, letting search callbacks read both
                // its position and its origZ.
                for (int i = 0; i < projectedPts.Count; i++) rTree.Insert(projectedPts[i], i);

                // 抽样估计最大局部密度
                double maxDensity = 0.0;
                // Up to 100 input points are picked at random, repeats possible, with a fixed
                // seed, so this estimate is the same every run. It can fall below the true peak,
                // in which case acceptance rates above 1 simply always accept.
                Random rndMax = new Random(42);
                for (int i = 0; i < Math.Min(100, originalPoints.Count); i++)
                {
                    Point3d samplePt = projectedPts[rndMax.Next(projectedPts.Count)];
                    double d = ComputeLocalDensity(samplePt, rTree, projectedPts, searchRadius, kdeFactor);
                    if (d > maxDensity) maxDensity = d;
                }
                // This guards the division below. A sampled input point counts itself with weight
                // 1, so the maximum is at least 1 whenever sampling ran.
                if (maxDensity <= 0) maxDensity = 1.0;

                // 包围框边缘探测网格
                int gridDetail = 20; 
                List<Point3d> explorationGrid = new List<Point3d>();

                // There are 21 positions per side. The bottom and top edges take all 21, and the
                // left and right edges skip their corners, giving 42 + 38 = 80 points on the
                // rectangle's outline and none inside.
                for (int i = 0; i <= gridDetail; i++)
                {
                    double t = (double)i / gridDetail;
                    double x = box.X.ParameterAt(t);
                    double y = box.Y.ParameterAt(t);

                    explorationGrid.Add(plane.PointAt(x, box.Y.T0));
                    explorationGrid.Add(plane.PointAt(x, box.Y.T1));

                    if (i > 0 && i < gridDetail)
                    {
                        explorationGrid.Add(plane.PointAt(box.X.T0, y));
                        explorationGrid.Add(plane.PointAt(box.X.T1, y));
                    }
                }

                // 计算占位网格点
                foreach (var candidate in explorationGrid)
                {
                    // These outline points bypass the gap and acceptance tests, so the rectangle's
                    // edge is always populated.
                    Point3d expected = ComputeLocalExpectedPoint(candidate, rTree, projectedPts, origZ, projCloud, plane, searchRadius, kdeFactor);
                    resultPoints.Add(expected);
                }

                // 核心扩展采样  
                object lockObj = new object();

                // Each of the candidateCount draws is independent. A uniform position in the
                // rectangle is rejected if within gapTolerance of an input point; otherwise it is
                // kept with probability density ÷ maxDensity, but never below 5%, so empty regions
                // still get some points.
                Parallel.For(0, candidateCount, i =>
                {
                    // A fresh generator seeded from a new Guid avoids sharing one Random across
                    // threads. As a result, the sampled points differ from run to run.
                    Random rnd = new Random(Guid.NewGuid().GetHashCode());
                    double rx = box.X.T0 + rnd.NextDouble() * box.X.Length;
                    double ry = box.Y.T0 + rnd.NextDouble() * box.Y.Length;
                    Point3d candidate2D = plane.PointAt(rx, ry);

                    int closestIdx = projCloud.ClosestPoint(candidate2D);
                    if (closestIdx < 0) return;
                    double dist = candidate2D.DistanceTo(projectedPts[closestIdx]);

                    // 剔除太近原始点的种子，增加纯虚拟扩展区
                    if (dist < gapTolerance) return;

                    double density = ComputeLocalDensity(candidate2D, rTree, projectedPts, searchRadius, kdeFactor);
                    double acceptanceRate = Math.Max(density / maxDensity, 0.05);

                    if (rnd.NextDouble() < acceptanceRate)
                    {
                        Point3d expected = ComputeLocalExpectedPoint(candidate2D, rTree, projectedPts, origZ, projCloud, plane, searchRadius, kdeFactor);
                        // List<T> does not support concurrent writes, so additions are serialised.
                        // The order of generated points still varies between runs.
                        lock (lockObj)
                        {
                            resultPoints.Add(expected);
                        }
                    }
                });

                // The final cull uses 1 cm, coarser than the 1 mm used by callers. If it returns
                // null, the unculled list is returned.
                var distinct = Point3d.CullDuplicates(resultPoints, 0.01);
                if (distinct != null)
                {
                    return distinct.ToList();
                }
                return resultPoints;
            }

            /// <summary>
            /// 计算 2D 局部核密度（截断高斯核）
            /// </summary>
            private static double ComputeLocalDensity(Point3d pt, RTree rTree, List<Point3d> projPts, double radius, double factor)
            {
                double density = 0.0;
                // Sums exp(-factor·d²) over stored points inside the sphere. Query and stored
                // points all lie on the plane, so the sphere acts as a disc, and each point
                // contributes 1 at zero distance.
                rTree.Search(new Sphere(pt, radius), (sender, args) =>
                {
                    double distSq = (pt - projPts[args.Id]).SquareLength;
                    density += Math.Exp(-factor * distSq);
                });
                return density;
            }

            /// <summary>
            /// 计算局部条件下的Z值期望
            /// </summary>
            private static Point3d ComputeLocalExpectedPoint(Point3d pt2D, RTree rTree, List<Point3d> projPts,
                double[] origZ, PointCloud projCloud, Plane plane, double radius, double factor)
            {
                double densitySum = 0.0;
                double zSum = 0.0;

                // Takes the kernel-weighted mean of neighbour heights. With weights 0.5 and 0.25
                // on heights 10 and 4, z = (5 + 1) / 0.75 = 8.
                rTree.Search(new Sphere(pt2D, radius), (sender, args) =>
                {
                    int idx = args.Id;
                    double distSq = (pt2D - projPts[idx]).SquareLength;
                    double w = Math.Exp(-factor * distSq);

                    densitySum += w;
                    zSum += origZ[idx] * w;
                });

                double zVal = 0.0;
                // Every term inside the radius is at least 0.0001, so a sum under 1e-8 means no
                // neighbour was found. The nearest input's height is then copied, and 0 remains
                // only if that lookup also fails.
                if (densitySum < 1e-8)
                {
                    // 数据完全空缺区域回退：取最近原始点的Z值
                    int minIdx = projCloud.ClosestPoint(pt2D);
                    if (minIdx >= 0) zVal = origZ[minIdx];
                }
                else
                {
                    zVal = zSum / densitySum;
                }

                // The point is moved off the plane by zVal along the normal, matching how origZ
                // was measured. pt2D is expected to lie on the plane, as every caller's point
                // does.
                return pt2D + plane.ZAxis * zVal;
            }
        }
    }
}
