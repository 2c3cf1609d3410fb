/*
 * Grows an open mesh outward by a strip of quads along its naked edges, converts the result to a
 * SubD, and returns both. ExpandMeshBoundaries works on a welded copy and finds each edge that
 * belongs to a single face. It takes that edge's outward direction from the edge and the face
 * normal, then combines those directions per boundary vertex with a corner correction. It adds one
 * offset vertex per boundary vertex and joins each boundary edge to its offset pair with a new
 * quad. SolveInstance only validates the input and the expanded mesh, then passes it to
 * SubD.CreateFromMesh with default options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BrireMex.Topo
{
    public class MeshExpanderToSubD : GH_Component
    {
        public MeshExpanderToSubD()
          : base("Mesh Expander to SubD", "MeshExSubD",
              "Expand a 3D mesh outward along its naked boundaries and convert it to a SubD. " +
              "\n" +
              "将输入的3D网格向边界外扩展一定宽度，并转化为SubD输出。",
              "BrireMex", "Topo")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Input open 3D mesh. " + "\n" + "输入的开放3D网格。", GH_ParamAccess.item);
            pManager.AddNumberParameter("Width", "W", "Expansion width beyond the boundary. " + "\n" + "向边界外扩展的宽度。", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddSubDParameter("SubD", "S", "Resulting SubD geometry. " + "\n" + "生成的光滑SubD几何体。", GH_ParamAccess.item);
            pManager.AddMeshParameter("Extended Mesh", "EM", "Intermediate extended mesh. " + "\n" + "中间过程生成的带边框网格。", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh inputMesh = null;
            double width = 1.0;

            if (!DA.GetData(0, ref inputMesh)) return;
            // Width has a default of 1.0, so this fails only when the input cannot be read; a
            // negative width moves the new vertices in the opposite direction.
            if (!DA.GetData(1, ref width)) return;

            if (inputMesh == null || !inputMesh.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "无效的输入网格。");
                return;
            }

            Mesh expandedMesh = ExpandMeshBoundaries(inputMesh, width);
            
            // A mesh without naked edges comes back unexpanded from ExpandMeshBoundaries and still
            // passes this check.
            if (expandedMesh == null || !expandedMesh.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "网格扩展失败，请检查输入拓扑。");
                return;
            }

            SubDCreationOptions options = new SubDCreationOptions();
            
            SubD subD = SubD.CreateFromMesh(expandedMesh, options);

            DA.SetData(0, subD);
            DA.SetData(1, expandedMesh);
        }

        private Mesh ExpandMeshBoundaries(Mesh baseMesh, double width)
        {
            // 复制以防止修改原始输入
            Mesh mesh = baseMesh.DuplicateMesh();
            
            // 焊接操作合并那些邻近但未共享的顶点。必须执行以获取正确拓扑。
            mesh.Weld(Math.PI); 
            // Normals are recomputed on the welded copy because the outward directions below are
            // built from FaceNormals.
            mesh.Normals.ComputeNormals();
            mesh.FaceNormals.ComputeFaceNormals();

            // boundaryEdges and edgeOffsetVectors are parallel lists indexed by the same edge
            // number. vertexToEdgeMap lists, for each boundary mesh vertex, the numbers of the
            // boundary edges touching it.
            var boundaryEdges = new List<Tuple<int, int>>();
            var edgeOffsetVectors = new List<Vector3d>();
            var vertexToEdgeMap = new Dictionary<int, List<int>>();

            // 识别所有边界边并分配连接关系
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                int[] faceIndices = mesh.TopologyEdges.GetConnectedFaces(i);
                
                // 如果一个拓扑边只连接一个面，它就是一条自由边（边界）
                if (faceIndices.Length == 1)
                {
                    int faceIdx = faceIndices[0];
                    MeshFace face = mesh.Faces[faceIdx];
                    Vector3d faceNormal = new Vector3d(mesh.FaceNormals[faceIdx]);

                    IndexPair topoVerts = mesh.TopologyEdges.GetTopologyVertices(i);
                    int v1 = -1, v2 = -1;
                    // The face's corners in winding order, so consecutive pairs are its sides in
                    // the face's own direction.
                    int[] ptIndices = face.IsQuad ? new int[] { face.A, face.B, face.C, face.D } : new int[] { face.A, face.B, face.C };
                    
                    // Finds which side of the face is this topology edge and keeps its vertices in
                    // face order, so v1 -> v2 follows the face winding whatever order
                    // TopologyEdges stores them in.
                    for (int j = 0; j < ptIndices.Length; j++)
                    {
                        int p1 = ptIndices[j];
                        int p2 = ptIndices[(j + 1) % ptIndices.Length];
                        
                        int tv1 = mesh.TopologyVertices.TopologyVertexIndex(p1);
                        int tv2 = mesh.TopologyVertices.TopologyVertexIndex(p2);
                        
                        if ((tv1 == topoVerts.I && tv2 == topoVerts.J) || (tv1 == topoVerts.J && tv2 == topoVerts.I))
                        {
                            v1 = p1; v2 = p2;
                            break;
                        }
                    }

                    if (v1 != -1 && v2 != -1)
                    {
                        // 锁定 CCW 环绕。我们在边的方向上叉积面的法向
                        Vector3d edgeDir = mesh.Vertices.Point3dAt(v2) - mesh.Vertices.Point3dAt(v1);
                        // With v1 -> v2 in winding order, edge × normal points away from the face.
                        // For example, a counter-clockwise face in the XY plane with normal +Z and
                        // an edge along +X has its interior at +Y, and X × Z = -Y.
                        Vector3d outDir = Vector3d.CrossProduct(edgeDir, faceNormal);
                        outDir.Unitize();

                        int edgeIdx = boundaryEdges.Count;
                        boundaryEdges.Add(new Tuple<int, int>(v1, v2));
                        edgeOffsetVectors.Add(outDir);

                        if (!vertexToEdgeMap.ContainsKey(v1)) vertexToEdgeMap[v1] = new List<int>();
                        if (!vertexToEdgeMap.ContainsKey(v2)) vertexToEdgeMap[v2] = new List<int>();
                        
                        vertexToEdgeMap[v1].Add(edgeIdx);
                        vertexToEdgeMap[v2].Add(edgeIdx);
                    }
                }
            }

            // No naked edges means nothing to expand; the welded copy is returned with its normals
            // computed.
            if (boundaryEdges.Count == 0) return mesh;

            // 创建顶点到偏移顶点的映射
            var vertexMap = new Dictionary<int, int>();

            // One offset vertex is made per boundary vertex, so edges meeting at a vertex share
            // its offset vertex and neighbouring strip quads connect.
            foreach (var kvp in vertexToEdgeMap)
            {
                int vIdx = kvp.Key;
                List<int> connectedEdges = kvp.Value;
                Vector3d totalDir = Vector3d.Zero;

                foreach (int eIdx in connectedEdges)
                {
                    totalDir += edgeOffsetVectors[eIdx];
                }

                // Unitizing the sum gives the bisector of the adjoining edges' outward directions.
                totalDir.Unitize();

                // 应用平滑的尖角/边角补偿，防止过度嵌入
                if (connectedEdges.Count == 2)
                {
                    Vector3d d1 = edgeOffsetVectors[connectedEdges[0]];
                    Vector3d d2 = edgeOffsetVectors[connectedEdges[1]];
                    double dot = d1 * d2;

                    // 确保 dot product 的属性有效 (-1.0 到 1.0)，避免 NaN 导致错误计算
                    dot = Math.Max(-1.0, Math.Min(1.0, dot));

                    if(dot > -0.99) {
                        // 1/sqrt((1+dot)/2) is 1/cos of half the angle between the two directions,
                        // which keeps the strip width equal to width along both edges. For
                        // example, perpendicular directions (dot 0) give scale ≈ 1.414, so a
                        // square corner moves about 1.414 × width along its diagonal. The cap of 5
                        // applies once dot falls below -0.92, and at -0.99 or less no correction
                        // is made.
                        double scale = 1.0 / Math.Sqrt((1.0 + dot) / 2.0);
                        // 限制缩放比例以防止自相交
                        if (scale > 5.0) scale = 5.0;
                        totalDir *= scale;
                    }
                }

                // New vertices are appended, so existing vertex indices stay valid for the faces
                // added below.
                Point3d newPt = mesh.Vertices.Point3dAt(vIdx) + totalDir * width;
                int newIdx = mesh.Vertices.Add(newPt);
                vertexMap[vIdx] = newIdx;
            }

            // 构建新的四边形封面
            foreach (var edge in boundaryEdges)
            {
                int va = edge.Item1;
                int vb = edge.Item2;

                int newVa = vertexMap[va];
                int newVb = vertexMap[vb];

                // 创建四边形面 (B, A, New_A, New_B)
                // 原始边向量 (A->B) 与扩展向量 (A->newA, B->newB) 形成的四边形。
                // 为了与相邻原始面法线方向一致，共享边须反向：B -> A -> 新A -> 新B
                mesh.Faces.AddFace(vb, va, newVa, newVb);
            }

            // 刷新 Mesh
            mesh.Normals.ComputeNormals();
            mesh.FaceNormals.ComputeFaceNormals();
            // Compact removes unreferenced vertices and reindexes as needed; vertexMap is not used
            // after this point.
            mesh.Compact();

            return mesh;
        }
        protected override Bitmap Icon => BrireMex.Properties.Resources.MeshExpanderToSubD;
        public override Guid ComponentGuid
        {
            get { return new Guid("F5E31272-C399-409E-8473-89A1223BBA5B"); }
        }
    }
}
