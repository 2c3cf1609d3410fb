/*
 * Reads numeric text labels and a tree of geometry, reduces each geometry item to one or more
 * representative points, and sets each point's height to the value written on its nearest label.
 * Labels from every branch of the text tree form one shared lookup list. Geometry branches are
 * handled separately and keep their paths in the output. Within a branch, a point that lands
 * within the document's absolute tolerance of an earlier result is dropped, so the output keeps
 * input order with later repeats removed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace BrireMex.Terrain
{
    public class AdjustPointsElevation : GH_Component
    {
        public AdjustPointsElevation()
            : base("AdjustPointsElevation", "AdjElev",
                "Extract points from geometry and adjust their Z values based on nearest text entities.\n提取几何体中的点，并根据最近的文字实体调整其Z值。",
                "BrireMex", "Terrain") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Input geometries (BlockInstance, Curve, Surface, Hatch, Point3d). Assumes units are in meters (m).\n输入几何体（可以是图块、曲线、曲面、填充、点）。默认单位为米(m)。", GH_ParamAccess.tree);
            pManager.AddGenericParameter("TextEntity", "T", "Input text entities containing elevation values.\n包含高程值的输入文字实体。", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Output points with adjusted Z values (duplicates removed).\nZ值调整后的输出点（已去重）。", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1.获取输入树（精确匹配Path）
            GH_Structure<IGH_Goo> geoTree, textTree;
            if (!DA.GetDataTree("Geometry", out geoTree)) return;
            if (!DA.GetDataTree("TextEntity", out textTree)) return;

            // 2.收集文字位置与高程值
            List<Point3d> textPoints = new List<Point3d>();
            List<double> textValues = new List<double>();
            foreach (var textGoo in textTree.AllData(true))
            {
                if (textGoo == null) continue;
                // Text can arrive either as a bare TextEntity or as a document TextObject, whose
                // TextGeometry carries the same text and plane.
                TextEntity te = null;
                if (textGoo.CastTo(out TextEntity t))
                    te = t;
                else if (textGoo.CastTo(out TextObject to))
                    te = to.TextGeometry;
                if (te != null)
                {
                    // Only text that parses fully as a number, with a decimal point whatever the
                    // machine's locale, is kept; labels with units or other text are skipped
                    // without a message.
                    if (double.TryParse(te.PlainText, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                    {
                        // The label's position is the origin of its text plane, not the centre of
                        // the lettering. The two lists stay index-aligned, so textValues[i]
                        // belongs to textPoints[i].
                        textPoints.Add(te.Plane.Origin);
                        textValues.Add(val);
                    }
                }
            }
            // With no usable label nothing is output at all, not even the unadjusted points.
            if (textPoints.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid numeric text entities found.\n未找到可转换为数字的有效文字实体。");
                return;
            }

            // 3. 提取和处理几何
            GH_Structure<GH_Point> outStruct = new GH_Structure<GH_Point>();
            // The tolerance comes from whichever Rhino document is active, so the same input can
            // deduplicate differently in documents with other tolerance settings.
            double ModelAbsoluteTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            foreach (var path in geoTree.Paths)
            {
                // Points from all items of one branch are pooled before matching, so repeats
                // across items of the same branch are removed, but never across branches.
                var processedPoints = new List<Point3d>();
                var branchGeos = geoTree.get_Branch(path);
                foreach (var goo in branchGeos)
                {
                    if (goo == null) continue;
                    List<Point3d> geoPoints = ExtractPoints(goo as IGH_Goo);
                    processedPoints.AddRange(geoPoints);
                }
                var resultsForPath = new List<Point3d>();
                foreach (var p in processedPoints)
                {
                    // This is a brute-force search costing points × labels. The distance is 3D, so
                    // both Z values count: with labels at (0,0,0) and (10,0,50), a point at
                    // (6,0,0) picks the first (squared 36 vs 2516) though it is nearer the second
                    // in plan. On a tie the earlier label wins, because the comparison is strict.
                    int closestIdx = -1;
                    double minDist = double.MaxValue;
                    for (int i = 0; i < textPoints.Count; i++)
                    {
                        double sqDist = p.DistanceToSquared(textPoints[i]);
                        if (sqDist < minDist)
                        {
                            minDist = sqDist;
                            closestIdx = i;
                        }
                    }
                        
                    // With at least one label present, this only triggers when no distance
                    // compares below double.MaxValue, as with NaN coordinates.
                    if (closestIdx == -1) continue;

                    // X and Y are kept, and Z is replaced outright by the label value, not offset
                    // by it.
                    Point3d newP = new Point3d(p.X, p.Y, textValues[closestIdx]);

                    // 去重
                    bool isDuplicate = false;
                    // Comparison is made after Z has been replaced. Two inputs with equal XY but
                    // different original heights therefore merge when they map to the same label,
                    // e.g. (1,2,0) and (1,2,8) both becoming (1,2,35).
                    foreach (var existingP in resultsForPath)
                    {
                        if (newP.DistanceTo(existingP) <= ModelAbsoluteTolerance)
                        {
                            isDuplicate = true;
                            break;
                        }
                    }
                    if (!isDuplicate)
                    {
                        resultsForPath.Add(newP);
                        outStruct.Append(new GH_Point(newP), path);
                    }
                }
            }
            DA.SetDataTree(0, outStruct);
        }

        /// <summary>
        /// A direct point cast is tried first, so plain points come back unchanged. Anything else
        /// that casts to geometry goes through the type dispatch, and items that cast to neither
        /// give an empty list.
        /// </summary>
        private List<Point3d> ExtractPoints(IGH_Goo goo)
        {
            var points = new List<Point3d>();
            if (goo == null) return points;

            // 检查是否是点
            if (goo.CastTo(out Point3d rhPoint)) { points.Add(rhPoint); return points; }

            // 检查是否是几何体
            if (goo.CastTo(out GeometryBase geo)) { points.AddRange(ExtractPointsFromGeometry(geo)); }
            return points;
        }

        private List<Point3d> ExtractPointsFromGeometry(GeometryBase geo)
        {
            var points = new List<Point3d>();
            if (geo == null) return points;

            // Each listed type gives one point, except block instances, which give one per member
            // object. Types not listed, such as meshes, give none.
            if (geo is Point p) { points.Add(p.Location); }
            else if (geo is Curve crv) { points.Add(GetCenter(crv)); }
            else if (geo is Surface srf) { points.Add(GetCenter(srf)); }
            else if (geo is Brep brep) { points.Add(GetCenter(brep)); }
            else if (geo is Hatch ht) { points.Add(GetCenter(ht)); }
            else if (geo is InstanceReferenceGeometry irg)
            {
                // Block contents are found by definition id in the active document, so an instance
                // whose definition is absent there gives no points. Members are duplicated before
                // transforming so the stored definition is not moved, and nested instances recurse
                // through this same method.
                var idef = RhinoDoc.ActiveDoc.InstanceDefinitions.FindId(irg.ParentIdefId);
                if (idef != null)
                {
                    var objs = idef.GetObjects();
                    foreach (var obj in objs)
                    {
                        if (obj.Geometry == null) continue;
                        var dupGeo = obj.Geometry.Duplicate();
                        dupGeo.Transform(irg.Xform);
                        points.AddRange(ExtractPointsFromGeometry(dupGeo));  // 递归处理图块内几何
                    }
                }
            }
            return points;
        }

        private Point3d GetCenter(GeometryBase geo)
        {
            // Closed curves, breps and surfaces use their area centroid. Open curves, hatches, and
            // any case where the mass computation returns null fall back to the bounding-box
            // centre, which differs from the centroid for shapes such as an L-shaped outline.
            if (geo is Curve crv && crv.IsClosed)
            {
                var amp = AreaMassProperties.Compute(crv);
                if (amp != null) return amp.Centroid;
            }
            else if (geo is Brep brep)
            {
                var amp = AreaMassProperties.Compute(brep);
                if (amp != null) return amp.Centroid;
            }
            else if (geo is Surface srf)
            {
                var amp = AreaMassProperties.Compute(srf);
                if (amp != null) return amp.Centroid;
            }
            var bbox = geo.GetBoundingBox(true);
            return bbox.Center;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.adjustPointsElevation;
        public override Guid ComponentGuid => new Guid("4F954391-D567-4D59-A155-6D0900BAE954");
    }
}
