/*
 * Arranges a list of Breps on a grid in a base plane and makes one numbered text label for each,
 * as a Grasshopper component. For each Brep it picks a reference edge: the one with the fewest
 * arc/line segments, and on ties the one farthest from a point on the largest face. It builds a
 * local plane from that edge and an adjacent face normal, then maps the low corner of the Brep's
 * box in that plane onto its grid cell, so each part is turned as well as moved. Grid spacing and
 * text height both come from the largest bounding-box extent over all inputs. With an active Rhino
 * document it also creates or updates a named dimension style, makes it current, and the labels
 * refer to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Text.RegularExpressions;

namespace BrireMex.Layout
{
    public class autoLayout : GH_Component
    {
        public autoLayout()
          : base("Auto Layout Breps", "Layout", "Brep Array & Label.\n自动排列Brep并进行编号。", "BrireMex", "Layout")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "B", "Breps to array.\n需要排列的 Brep 列表。", GH_ParamAccess.list);
            pManager.AddPlaneParameter("BasePlane", "P", "Base plane.\n基准平面。", GH_ParamAccess.item, Plane.WorldXY);
            // Only the first string of this list is read; when the input is empty the template
            // falls back to "Part_0".
            pManager.AddTextParameter("Label", "L", "Label prefix template (e.g., 'Part-01').\n标签前缀模板 (例如 'Part-01')。", GH_ParamAccess.list);
            
            // 设置可选参数
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "B", "Arranged Breps.\n排列后的 Breps。", GH_ParamAccess.list);
            // These are TextEntity objects held only in the output; nothing is added to the
            // document here.
            pManager.AddGenericParameter("Tags", "T", "Text Entities.\n文字标注几何体 (可单独Bake)。", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. 获取输入
            List<Brep> breps = new List<Brep>();
            // When the Brep list cannot be read, neither output is set for this solve.
            if (!DA.GetDataList(0, breps)) return;

            Plane basePlane = Plane.WorldXY;
            // The return value is ignored, so a failed read leaves the WorldXY default.
            DA.GetData(1, ref basePlane);

            List<string> labels = new List<string>();
            DA.GetDataList(2, labels);

            // 2. 计算布局参数
            // 简单的网格排列策略: 尝试构建正方形或矩形区域
            int count = breps.Count;
            // Example: 10 Breps give ceil(sqrt(15)) = 4 columns and rows 0 to 2; an empty list
            // gives 0, which is then raised to 1.
            int cols = (int)Math.Ceiling(Math.Sqrt(count * 1.5)); // 稍微宽一点的布局
            if (cols < 1) cols = 1;
            
            double maxBreadth = 0;
            
            // 寻找最大跨度
            foreach (var b in breps)
            {
                // Null Breps are skipped here and in the main loop, but their index still takes a
                // grid cell and a label number.
                if (b == null) continue;
                var bb = b.GetBoundingBox(false);
                double w = bb.Max.X - bb.Min.X;
                double l = bb.Max.Y - bb.Min.Y;
                double h = bb.Max.Z - bb.Min.Z;
                
                // The largest world-axis width, depth or height over all Breps drives both spacing
                // and text size.
                maxBreadth = Math.Max(maxBreadth, Math.Max(w, Math.Max(l, h)));
            }

            // Gap is the distance between cell origins, not the free space between parts; a
            // largest extent of 100 puts cells 300 apart.
            double gap = maxBreadth * 3.0; // 间距 300%
            // Covers the case where every Brep is null or has zero extent.
            if (gap < 0.001) gap = 1.0; // 防由于模型太小导致间距为0

            // 字体设置
            double textHeight = maxBreadth / 10.0;
            // Text is a tenth of the largest extent, e.g. 10 for 100, with 0.1 as the floor.
            if (textHeight < 0.001) textHeight = 0.1;

            // 3. 设置标注样式 (1:1 Scale)
            // 确保使用 1:1 比例且按文字高度生效，不受全局标注样式影响
            var doc = Rhino.RhinoDoc.ActiveDoc;
            Guid dimStyleId = Guid.Empty;
            
            if (doc != null)
            {
                // 查找或创建专用标注样式
                var existing = doc.DimStyles.FindName("STAP_1To1");
                // Edits a copy of the stored style; the copy is written back by Id through Modify
                // below.
                var newStyle = existing != null ? existing.Duplicate() : new DimensionStyle();
                newStyle.Name = "STAP_1To1";
                newStyle.DimensionScale = 1.0; // 强制 1:1
                newStyle.TextHeight = textHeight; // 使用自定义文字高度
                newStyle.TextHorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center; // 水平居中
                newStyle.TextVerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.Top; // 顶部对齐 (方便定位)

                if (existing == null)
                {
                    // The style is looked up again after adding so that its stored Id and Index
                    // are available.
                    doc.DimStyles.Add(newStyle, false);
                    existing = doc.DimStyles.FindName("STAP_1To1");
                }
                else
                {
                    doc.DimStyles.Modify(newStyle, existing.Id, true);
                }
                
                if (existing != null)
                {
                    dimStyleId = existing.Id;
                    // Making the style current changes the document's active dimension style on
                    // every solve that has a document.
                    doc.DimStyles.SetCurrent(existing.Index, true);
                }
            }

            // 4. 处理每个 Brep

            List<Brep> outBreps = new List<Brep>();
            List<TextEntity> outTexts = new List<TextEntity>();

            string baseLabel = (labels != null && labels.Count > 0) ? labels[0] : "Part_0";
            
            // 用于解析结尾数字的正则
            Regex trailingNumberRegex = new Regex(@"(\d+)$");

            for (int i = 0; i < breps.Count; i++)
            {
                Brep b = breps[i];
                if (b == null) continue;

                // --- 布局位移 ---
                // 简单网格: 
                // r = i / cols (Y轴)
                // c = i % cols (X轴)
                int r = i / cols;
                // Row-major placement: with 4 columns, i = 5 gives row 1, column 1.
                int c = i % cols;

                // Offsets run along the base plane's own axes, so the whole grid follows its
                // orientation.
                Vector3d originOffset = (basePlane.XAxis * (c * gap)) + (basePlane.YAxis * (r * gap));

                Plane alignedPlane = new Plane(basePlane);
                alignedPlane.Translate(originOffset);

                // --- 文本定位 ---
                Plane textPlane = Plane.Unset;
                // Holds the Brep's width along the text plane X axis; the label is centred with
                // it.
                double wx = 0;

                // 寻找“最主要表面”：使用包围盒对角线最长的面
                BrepFace largestFace = null;
                double maxDiag = -1;
                foreach (var face in b.Faces)
                {
                    double diag = face.GetBoundingBox(false).Diagonal.Length;
                    // Strict comparison keeps the first face when two have the same box diagonal.
                    if (diag > maxDiag)
                    {
                        maxDiag = diag;
                        largestFace = face;
                    }
                }

                // 使用该面参数域中点作为参考点
                Point3d refPoint = Point3d.Origin;
                if (largestFace != null)
                {
                    Interval u = largestFace.Domain(0);
                    Interval v = largestFace.Domain(1);
                    // Evaluates the face's surface at the middle of its u and v domains.
                    refPoint = largestFace.PointAt(u.Mid, v.Mid);
                }
                else
                {
                    // 回退: 如果没有 Face，使用 BBox
                    refPoint = b.GetBoundingBox(false).Center;
                }

                // 策略：遍历所有边，找到分段数最少、距参考点最远的边，以此计算模型的朝向和文字放置平面。
                // 坐标系: X = 边的切线方向 (Start->End), Y = 法向与切线的叉积。
                
                // 找最佳边界
                BrepEdge bestEdge = null;
                int minSegments = int.MaxValue;
                double maxDist = -1;
                
                foreach (var edge in b.Edges)
                {
                    // 直线化边缘
                    PolyCurve pCurve = edge.ToArcsAndLines(0.01, 0.1, 0.01, 10000.0);
                    if (pCurve == null) continue;
                    
                    int segs = pCurve.SegmentCount;
                    edge.ClosestPoint(refPoint, out double t);
                    double dist = edge.PointAt(t).DistanceTo(refPoint);
                    
                    // Example: edges with 1, 1 and 3 segments at distances 5, 8 and 2 select the
                    // second edge.
                    if (segs < minSegments)
                    {
                        minSegments = segs;
                        maxDist = dist;
                        bestEdge = edge;
                    }
                    else if (segs == minSegments)
                    {
                        if (dist > maxDist)
                        {
                            maxDist = dist;
                            bestEdge = edge;
                        }
                    }
                }

                if (bestEdge != null)
                {
                    Point3d start = bestEdge.PointAtStart;
                    Vector3d tangent = bestEdge.TangentAtStart;
                    
                    int[] adjFaces = bestEdge.AdjacentFaces();
                    if (adjFaces.Length > 0)
                    {
                        BrepFace f = b.Faces[adjFaces[0]];
                        f.ClosestPoint(start, out double u, out double v);
                        Vector3d normal = f.NormalAt(u, v);
                        // With the face normal reversed, the plane built below has Z = tangent ×
                        // (tangent × normal), the opposite of the face normal, so after mapping
                        // that face's normal points down the base plane's Z.
                        normal.Reverse();
                        
                        Vector3d horDir = Vector3d.CrossProduct(normal, tangent);
                        
                        // The cross product is tiny when the start tangent is parallel to the
                        // normal, or when either vector is zero.
                        if (!horDir.IsTiny())
                        {
                            var pl = new Plane(start, tangent, horDir);
                            
                            var xf = Transform.PlaneToPlane(pl, Plane.WorldXY);
                            // Gives the Brep's box measured in the edge plane's coordinates rather
                            // than in world axes.
                            BoundingBox localBox = b.GetBoundingBox(xf);
                            
                            wx = localBox.Max.X - localBox.Min.X;
                            
                            Point3d lowPt = new Point3d(localBox.Min.X, localBox.Min.Y, localBox.Min.Z);
                            Transform xfInv = Transform.PlaneToPlane(Plane.WorldXY, pl);
                            // The low corner is carried back to world space so the text plane
                            // keeps the edge plane's axes but starts at the Brep's local minimum.
                            lowPt.Transform(xfInv);
                                      
                            textPlane = new Plane(lowPt, pl.XAxis, pl.YAxis);

                        }
                    }
                }
                
                // Reached when there is no edge, the edge has no adjacent face, or the cross
                // product is tiny; then the world-aligned box minimum is used and the part is only
                // moved into the base plane.
                if (!textPlane.IsValid)
                {
                     BoundingBox localBox = b.GetBoundingBox(false);
                     wx = localBox.Max.X - localBox.Min.X;
                     textPlane = new Plane(
                        new Point3d(localBox.Min.X, localBox.Min.Y, localBox.Min.Z),
                        Vector3d.XAxis,
                        Vector3d.YAxis
                    );
                }

                // --- 应用变换同步 ---
                Transform xform = Transform.PlaneToPlane(textPlane, alignedPlane);


                // The transform maps the chosen low corner onto the cell origin, so each part
                // extends along the cell's positive X and Y; duplicating leaves the input Brep
                // untouched.
                Brep bDup = b.DuplicateBrep();
                bDup.Transform(xform);
                outBreps.Add(bDup);

                

                // 生成文本
                string thisLabel = baseLabel;
                
                // 结尾数字递增
                Match match = trailingNumberRegex.Match(baseLabel);
                // Example: "Part-01" gives "Part-1" for i = 0 and "Part-10" for i = 9, dropping
                // leading zeros; "Part" gives "Part1"; the default "Part_0" gives "Part_1".
                if (match.Success)
                {
                    // prefix 是去掉结尾数字后的部分, match.Index 是数字开始的位置
                    string prefix = baseLabel.Substring(0, match.Index);
                    thisLabel = prefix + (i + 1).ToString();
                }
                else
                {
                    thisLabel = baseLabel + (i + 1).ToString();
                }

                // 偏移: 字体大小的 20%
                double offset = textHeight * 0.2;
                
                // 将文本放置点放置在排列后对象下端中心.
                Point3d textInsertPoint = alignedPlane.Origin + alignedPlane.XAxis * (wx * 0.5) 
                                          - alignedPlane.YAxis * offset; 


                // The insertion point sits half of wx along the cell X and 20% of the text height
                // below it, e.g. 25 along and 2 below for wx 50 and height 10; top alignment makes
                // the text hang below that point.
                Plane textAlignPlane = new Plane(alignedPlane);
                textAlignPlane.Origin = textInsertPoint;
                
                var textEnt = new TextEntity();
                textEnt.PlainText = thisLabel;
                textEnt.Plane = textAlignPlane;
                textEnt.TextHeight = textHeight;
                // The style reference is set only when a document supplied one; text height is set
                // directly either way.
                if (dimStyleId != Guid.Empty) {
                    textEnt.DimensionStyleId = dimStyleId; // 应用1:1样式
                }
                textEnt.TextHorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
                textEnt.TextVerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.Top;
                
                outTexts.Add(textEnt);
            }

            // Both lists skip the same null inputs, so each Brep and its label share an index.
            DA.SetDataList(0, outBreps);
            DA.SetDataList(1, outTexts);
        }

        protected override Bitmap Icon => BrireMex.Properties.Resources.autoLayout;

        public override Guid ComponentGuid => new Guid("91753867-825A-4C47-A03E-F39B4258D654");
    }
}
