/*
 * Turns parallel trees of avoidance type codes, lengths and gap intervals into one dictionary per
 * item, and outputs the same tree layout. SolveInstance walks the type tree and pairs each item by
 * index with the length and interval at the same path. It passes each triple to the nested
 * factory. Each dictionary is output wrapped for downstream components, alongside a text rendering
 * of it from the printer.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrireMex.Tracklaying
{
    public class TypeData : GH_Component
    {
        public TypeData()
            : base("TypeData", "TD",
                "Package the different input parameters into type​ data.\n将输入的不同参数封装成类型数据。\n00-现浇段，01-结构变形缝，02-人防门，03-联络通道，10-过轨管线",
                "BrireMex", "Tracklaying")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Type", "T", "避让类型(00,01,02,03,10)", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Length", "L", "避让长度", GH_ParamAccess.tree);
            pManager.AddIntervalParameter("RangeOfGap", "R", "板缝范围", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("DataOfType", "D", "类型封装数据", GH_ParamAccess.tree);
            pManager.AddTextParameter("Test", "Test", "测试数据", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_String> typeTree;
            GH_Structure<GH_Number> lengthTree;
            GH_Structure<GH_Interval> rangeTree;
            // All three trees are required. If any input fails to arrive, nothing is output.
            if (!DA.GetDataTree(0, out typeTree)) return;
            if (!DA.GetDataTree(1, out lengthTree)) return;
            if (!DA.GetDataTree(2, out rangeTree)) return;
            var typeDataTree = new GH_Structure<GH_ObjectWrapper>();
            var testTree = new GH_Structure<GH_String>();
            // Only paths in the type tree are visited. Extra paths in the length or interval trees
            // are ignored, and missing ones read as empty branches.
            foreach (var path in typeTree.Paths)
            {
                var typeBranch = typeTree.get_Branch(path);
                var lengthBranch = lengthTree.PathExists(path) ? lengthTree.get_Branch(path) : new List<GH_Number>();
                var rangeBranch = rangeTree.PathExists(path) ? rangeTree.get_Branch(path) : new List<GH_Interval>();

                for (int i = 0; i < typeBranch.Count; i++)
                {
                    // A null item reads as an empty code, a length of 0 or a range of [0,0].
                    string typeCode = ((GH_String)typeBranch[i])?.Value ?? "";
                    // Shorter length or interval branches are padded with defaults, so every type
                    // item still produces a dictionary.
                    double length = i < lengthBranch.Count ? ((GH_Number)lengthBranch[i])?.Value ?? 0.0 : 0.0;
                    Rhino.Geometry.Interval range = i < rangeBranch.Count ? ((GH_Interval)rangeBranch[i])?.Value ?? new Rhino.Geometry.Interval(0, 0) : new Rhino.Geometry.Interval(0, 0);

                    var typeDict = TypeDataFactory.Create(typeCode, length, range);
                    // Both outputs get one item per type item at the same path, so their layout
                    // mirrors the type input.
                    typeDataTree.Append(new GH_ObjectWrapper(typeDict), path);
                    testTree.Append(new GH_String(DictionaryPrinter.Print(typeDict)), path);
                }
            }
            DA.SetDataTree(0, typeDataTree);
            DA.SetDataTree(1, testTree);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.typeData;
        public override Guid ComponentGuid => new Guid("E417764D-4E65-40CF-8041-29CA02463995");

        /// <summary>
        /// 负责构建 TypeData 字典
        /// </summary>
        private static class TypeDataFactory
        {
            /// <summary>
            /// Fills TypeCode and CanCross first, then the switch adds TypeName, Length and
            /// RangeOfGap for every code. Each known code keeps only the inputs it uses: for
            /// example, "03" with length 2.5 keeps both 2.5 and the given range. "01" and "02" keep
            /// only the range.
            /// </summary>
            public static Dictionary<string, object> Create(string typeCode, double length, Rhino.Geometry.Interval range)
            {
                var dict = new Dictionary<string, object>
                {
                    ["TypeCode"] = typeCode,
                    ["CanCross"] = typeCode.StartsWith("1")
                };

                switch (typeCode)
                {
                    case "00": // 现浇段
                        dict["TypeName"] = "现浇段";
                        dict["Length"] = length;
                        dict["RangeOfGap"] = new Rhino.Geometry.Interval(0, 0);
                        break;
                    case "01": // 结构变形缝
                        dict["TypeName"] = "结构变形缝";
                        dict["Length"] = 0.0;
                        dict["RangeOfGap"] = range;
                        break;
                    case "02": // 人防门
                        dict["TypeName"] = "人防门";
                        dict["Length"] = 0.0;
                        dict["RangeOfGap"] = range;
                        break;
                    case "03": // 联络通道
                        dict["TypeName"] = "联络通道";
                        dict["Length"] = length;
                        dict["RangeOfGap"] = range;
                        break;
                    case "10": // 过轨管线
                        dict["TypeName"] = "过轨管线";
                        dict["Length"] = 0.0;
                        dict["RangeOfGap"] = new Rhino.Geometry.Interval(0, 0);
                        break;
                    // Unrecognised codes, including the empty code from a null item, drop both
                    // length and range.
                    default:
                        dict["TypeName"] = "未知";
                        dict["Length"] = 0.0;
                        dict["RangeOfGap"] = new Rhino.Geometry.Interval(0, 0);
                        break;
                }
                return dict;
            }
        }

        /// <summary>输出字典的实用类</summary>
        public static class DictionaryPrinter
        {
            /// <summary>
            /// Renders entries as "{Key: Value, ...}" using each value's ToString. Booleans, for
            /// example, appear as True or False.
            /// </summary>
            public static string Print(Dictionary<string, object> dict)
            {
                if (dict == null) return "Null Dictionary";
                return "{" + string.Join(", ", dict.Select(kv => $"{kv.Key}: {kv.Value}")) + "}";
            }
        }
    }
}
