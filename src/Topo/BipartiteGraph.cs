/*
 * Splits a network's points into two groups so that every line joins one point of each, or reports
 * that no such split exists. Points are indexed with a tolerance comparer, and lines are mapped to
 * index pairs to build an adjacency list. A breadth-first search then colours each connected
 * component, alternating colours across edges. The first conflict stops the search, and both
 * outputs are then empty.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BrireMex.Topo
{
    /// <summary>
    /// BipartiteGraph 一句话的作用是：
    /// 根据一个给定的 二分图（bipartite graph） 结构，把图中的点分为两组 A 类和 B 类，
    /// 且保证任意连接边中的点一个属于 A，另一个属于 B。
    /// </summary>
    public class BipartiteGraph : GH_Component
    {
        public BipartiteGraph() : base("BipartiteGraph", "BiG", 
            "Screen the network nodes according to the principle of bipartite graph.\n根据二分图原则对网络节点进行筛选。", 
            "BrireMex", "Topo") { }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Pts", 
                "Nodes as list.\n网络节点列表。", 
                GH_ParamAccess.list);
            pManager.AddLineParameter("Lines", "Lns", 
                "Edges of network.\n联系网络节点的边列表。", 
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("TypeA", "A", 
                "TypeA points.\nA类网络节点。", 
                GH_ParamAccess.list);
            pManager.AddPointParameter("TypeB", "B", 
                "TypeB points.\nB类网络节点。", 
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var Pts = new List<Point3d>();
            var Lns = new List<Line>();
            DA.GetDataList(0, Pts);
            DA.GetDataList(1, Lns);

            // 建立点索引字典
            var ptToIndex = new Dictionary<Point3d, int>(new Point3dComparer());
            // A repeated point keeps the first index. Later copies get no edges, so each becomes
            // its own component and also appears in A.
            for (int i = 0; i < Pts.Count; i++)
                if (!ptToIndex.ContainsKey(Pts[i])) ptToIndex.Add(Pts[i], i);

            // 构造邻接表
            var adj = new Dictionary<int, List<int>>();
            for (int i = 0; i < Pts.Count; i++) adj[i] = new List<int>();

            foreach (var ln in Lns)
            {
                // Both endpoints must match an input point within 1e-6. Otherwise the line is
                // reported and ignored.
                if (!ptToIndex.TryGetValue(ln.From, out int fi) || !ptToIndex.TryGetValue(ln.To, out int ti))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"无效边：{ln}");
                    continue;
                }
                // A line whose two ends map to the same point adds no adjacency, since it would
                // always conflict with itself.
                if (fi == ti) continue;
                adj[fi].Add(ti);
                adj[ti].Add(fi);
            }

            // 二分图染色（BFS）
            bool isBipartite = true;
            var colors = new bool?[Pts.Count];
            var typeA = new List<Point3d>();
            var typeB = new List<Point3d>();

            // Each uncoloured node starts a new component and is put in A, so isolated points
            // always land in A.
            for (int i = 0; i < Pts.Count; i++)
            {
                if (colors[i] != null) continue;

                var queue = new Queue<int>();
                queue.Enqueue(i);
                colors[i] = true;
                typeA.Add(Pts[i]);

                while (queue.Count > 0 && isBipartite)
                {
                    var u = queue.Dequeue();
                    foreach (var v in adj[u])
                    {
                        if (colors[v] == null)
                        {
                            // Neighbours take the opposite colour of u. For a path 0-1-2, that
                            // gives 0 in A, 1 in B, and 2 in A.
                            colors[v] = !colors[u];
                            if (colors[v].Value) typeA.Add(Pts[v]);
                            else typeB.Add(Pts[v]);
                            queue.Enqueue(v);
                        }
                        else if (colors[v] == colors[u])
                        {
                            // Two adjacent nodes with the same colour mean an odd cycle. The break
                            // leaves the foreach, the while condition ends this component, and the
                            // check below it ends the outer loop.
                            isBipartite = false;
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"冲突：节点{u}和{v}类型相同但相邻");
                            break;
                        }
                    }
                }

                if (!isBipartite) break;
            }

            if (isBipartite)
            {
                DA.SetDataList(0, typeA);
                DA.SetDataList(1, typeB);
            }
            else
            {
                // The partially filled lists are replaced, so nothing from the failed colouring
                // reaches the outputs.
                typeA = new List<Point3d>();
                typeB = new List<Point3d>();
                DA.SetDataList(0, typeA);
                DA.SetDataList(1, typeB);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "非二分图结构，无法分类");
            }
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.bipartitegraph;
        public override Guid ComponentGuid { get { return new Guid("F44E63EA-2978-41B8-924B-AF3EB06B4B5E"); } }

        public class Point3dComparer : IEqualityComparer<Point3d>
        {
            /// <summary>
            /// Points closer than this distance are treated as the same node when matching line
            /// ends.
            /// </summary>
            private const double Tolerance = 1e-6;
            public bool Equals(Point3d a, Point3d b)
            {
                return a.DistanceTo(b) < Tolerance;
            }
            /// <summary>
            /// Because of the constant hash, every dictionary lookup compares against all stored
            /// keys, so indexing n points takes on the order of n² distance checks.
            /// </summary>
            public int GetHashCode(Point3d obj)
            {
                // Points within tolerance must hash alike, and no rounding can promise that near a
                // rounding boundary, so every point shares one hash and Equals decides.
                return 0;
            }
        }
    }
}
