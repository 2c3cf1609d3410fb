/*
 * Splits each input Brep along isoparametric lines through given points and through points where
 * the given curves cross. It then cuts each piece along offsets of its edges and keeps only the
 * largest resulting region. Brep i takes its curves and points from branch {i} of the geometry
 * tree and writes its results to branch {i} of the output. Only each Brep's first face is used to
 * place the lines and to offset edges. One tolerance, ten times the document's absolute tolerance,
 * is shared by intersections, duplicate checks and splits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;

namespace BrireMex.Topo
{
    public class SplitSrf : GH_Component
    {
        public SplitSrf()
          : base("Split Surface Advanced", "SplitSrf+",
              "Split the surface using structural lines through curve-intersection points (or given points), and keep the largest portion after offsetting inward."+ "\n" +
              "使用曲线交点（或输入点）在曲面上的结构线分割曲面，并保留向内偏移后最大的部分",
              "BrireMex", "Topo")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Breps (incl. trimmed surfaces) pending splitting." + "\n" + "待分割的（修剪）曲面/Brep", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Geometry", "Geo", "Splitting curves or points. Curves are intersected with each other; the intersection points (and any given points) are projected onto the surface to build structural lines." + "\n" + "分割曲线或点。曲线相互求交，交点（与给定点）投影到曲面后生成结构线。", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Distance", "D", "Shrink/offset distance." + "\n" + "缩水/偏移距离", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddSurfaceParameter("SplitedSrf", "R", "Filtered surfaces after splited." + "\n" + "分割并筛选后的曲面", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Brep> breps = new List<Brep>();
            if (!DA.GetDataList(0, breps)) return;

            GH_Structure<IGH_GeometricGoo> geometryTree;
            if (!DA.GetDataTree(1, out geometryTree)) return;

            double shrinkDist = 0;
            if (!DA.GetData(2, ref shrinkDist)) return;

            DataTree<GH_Brep> resultTree = new DataTree<GH_Brep>();
            // An absolute tolerance of 0.001, for example, gives 0.01 here.
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 10;

            for (int i = 0; i < breps.Count; i++)
            {
                Brep srf = breps[i];
                // Null or faceless Breps produce no branch; later Breps still keep their own index
                // as their path.
                if (srf == null || srf.Faces.Count == 0) continue;

                BrepFace face = srf.Faces[0];

                GH_Path path = new GH_Path(i);

                var allCurves = new List<Curve>();
                var allPoints = new List<Point3d>();

                if (geometryTree.PathExists(path))
                {
                    // Items that are neither curves nor points are ignored. A missing branch
                    // leaves both lists empty, so the Brep goes to the shrink step as a single
                    // piece.
                    var items = geometryTree.get_Branch(path) as List<IGH_GeometricGoo>;
                    if (items != null)
                    {
                        foreach (var item in items)
                        {
                            if (item == null) continue;
                            GH_Curve curveGoo = item as GH_Curve;
                            if (curveGoo != null && curveGoo.Value != null) allCurves.Add(curveGoo.Value);
                            else
                            {
                                GH_Point ptGoo = item as GH_Point;
                                if (ptGoo != null) allPoints.Add(ptGoo.Value);
                            }
                        }
                    }
                }

                // Each pair of curves is intersected once; only point events count, so overlapping
                // stretches add no points.
                for (int j = 0; j < allCurves.Count; j++)
                {
                    for (int k = j + 1; k < allCurves.Count; k++)
                    {
                        var ccx = Rhino.Geometry.Intersect.Intersection.CurveCurve(allCurves[j], allCurves[k], tolerance, tolerance);
                        if (ccx == null) continue;

                        foreach (var evt in ccx)
                            if (evt.IsPoint) allPoints.Add(evt.PointA);
                    }
                }

                // Merges points within tolerance before isocurves are made, which cuts down
                // repeated lines.
                allPoints = RemoveDuplicatePoints(allPoints, tolerance);

                var splitIsos = new List<Curve>();
                var isoMeta = new List<(Curve curve, int direction)>();

                foreach (var pt in allPoints)
                {
                    double u, v;
                    // The closest surface parameters fix two isocurves through the point, one with
                    // v held constant and one with u held constant; a point off the face uses its
                    // nearest spot on it.
                    if (!face.ClosestPoint(pt, out u, out v)) continue;

                    AddIsoCurve(face, 0, v, splitIsos, isoMeta, tolerance);
                    AddIsoCurve(face, 1, u, splitIsos, isoMeta, tolerance);
                }

                // When there are no lines, or the split yields nothing, the original Brep is used
                // as the only piece.
                Brep[] splitResult = splitIsos.Count > 0 ? srf.Split(splitIsos, tolerance) : null;
                if (splitResult == null || splitResult.Length == 0) splitResult = new[] { srf };

                foreach (var piece in splitResult)
                {
                    if (piece.Faces.Count == 0) continue;

                    BrepFace pFace = piece.Faces[0];
                    var boundaryCurves = new List<Curve>();
                    // Offsets are extended at each end by 1.5 times the piece's bounding-box
                    // diagonal so they reach across the whole piece. A 10 × 10 piece (diagonal ≈
                    // 14.14), for example, gets about 21.2 added to each end; a degenerate box
                    // uses 1.0.
                    double extendLen = piece.GetBoundingBox(true).Diagonal.Length * 1.5;
                    if (extendLen < tolerance) extendLen = 1.0;

                    foreach (var edge in piece.Edges)
                    {
                        // Create curves on both sides to ensure split
                        double[] offsets = new[] { shrinkDist, -shrinkDist };

                        foreach (var off in offsets)
                        {
                            var curves = edge.OffsetOnSurface(pFace, off, tolerance);
                            if (curves == null) continue;
                            
                            foreach(var oc in curves)
                            {
                                // Check if the offset line is significantly apart from original edge
                                Point3d c1 = edge.PointAtNormalizedLength(0.5);
                                Point3d c2 = oc.PointAtNormalizedLength(0.5);
                                
                                // With a distance of 0 the offsets lie on the edge and are dropped
                                // here, so the piece is output without shrinking.
                                if (c1.DistanceTo(c2) > tolerance)
                                {
                                    Curve extended = oc.Extend(CurveEnd.Both, extendLen, CurveExtensionStyle.Smooth);
                                    boundaryCurves.Add(extended ?? oc);
                                }
                            }
                        }
                    }

                    // Splitting along the edge offsets leaves strips along the edges and the
                    // region they enclose. The piece with the greatest area is kept, which is the
                    // inner region when the strips are narrow. If no split happens, the unshrunk
                    // piece is output.
                    Brep[] filteredPieces = boundaryCurves.Count > 0
                        ? piece.Split(boundaryCurves, tolerance)
                        : null;

                    if (filteredPieces != null && filteredPieces.Length > 0)
                    {
                        var largest = filteredPieces.OrderByDescending(x => x.GetArea()).FirstOrDefault();
                        resultTree.Add(new GH_Brep(largest), path);
                    }
                    else
                    {
                        resultTree.Add(new GH_Brep(piece), path);
                    }
                }
            }

            DA.SetDataTree(0, resultTree);
        }

        /// <summary>
        /// Keeps the first point of each cluster and drops any later point within tol of a kept
        /// one, in input order. With tol 0.01 and points at x = 0, 0.008, 0.016, the first and last
        /// are kept, since 0.016 is more than tol from 0.
        /// </summary>
        private static List<Point3d> RemoveDuplicatePoints(IEnumerable<Point3d> pts, double tol)
        {
            var list = new List<Point3d>();
            foreach (var p in pts)
            {
                bool dup = false;
                foreach (var q in list)
                {
                    if (p.DistanceTo(q) <= tol) { dup = true; break; }
                }
                if (!dup) list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// Adds the isocurve at the given parameter unless one of the same direction already has
        /// both ends within tol, so two points with nearly the same v give one line. The direction
        /// is stored in meta because the curve list does not record it; null or invalid isocurves
        /// are skipped.
        /// </summary>
        private static void AddIsoCurve(BrepFace face, int direction, double parameter, List<Curve> curves, List<(Curve, int)> meta, double tol)
        {
            var isoCurve = face.IsoCurve(direction, parameter);
            if (isoCurve == null || !isoCurve.IsValid) return;

            foreach (var item in meta)
            {
                var existing = item.Item1;
                var dir = item.Item2;
                if (dir != direction) continue;
                if (existing.PointAtStart.DistanceTo(isoCurve.PointAtStart) <= tol &&
                    existing.PointAtEnd.DistanceTo(isoCurve.PointAtEnd) <= tol)
                    return;
            }

            curves.Add(isoCurve);
            meta.Add((isoCurve, direction));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.splitsrf;
        public override Guid ComponentGuid
        {
            get { return new Guid("0CD41236-3C36-4D75-8FBA-0AD992352111"); }
        }
    }
}
