/*
 * Turns per-station inputs into avoidance records for track layout. For every STA value it copies
 * the matching type-config dictionary, stamps the station on it and adds a readable mark. Items
 * are paired by tree path and index, with paths taken from the STA input only. The nested factory
 * builds each record, and DictionaryPrinter renders it for the second output, so both outputs grow
 * together item by item.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using static BrireMex.Tracklaying.TypeData;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrireMex.Tracklaying
{
    /// <summary>
    /// 避让数据封装组件，继承自Grasshopper组件基类
    /// </summary>
    public class AvoidanceData : GH_Component
    {
        public AvoidanceData()
            : base("AvoidanceData", "AD",
                "The evasive data is encapsulated based on the input mileage, evasive width, text marks and other information.\n 根据输入的里程、避让宽度、文字标记等信息封装成避让数据。",
            "BrireMex", "Tracklaying")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("STA", "S", "里程", GH_ParamAccess.tree);
            pManager.AddTextParameter("Type", "T", "避让类型", GH_ParamAccess.tree);
            // Each item is expected to be a GH_ObjectWrapper around a Dictionary<string, object>;
            // anything else is skipped in SolveInstance.
            pManager.AddGenericParameter("DataOfType", "D", "类型封装数据", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("AvoidanceData", "A", "避让封装数据", GH_ParamAccess.tree);
            pManager.AddTextParameter("Test", "Test", "测试数据", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 获取输入数据树
            if (!DA.GetDataTree(0, out GH_Structure<GH_Number> StaTree)) return;
            if (!DA.GetDataTree(1, out GH_Structure<GH_String> TypeTree)) return;
            if (!DA.GetDataTree(2, out GH_Structure<IGH_Goo> ConfigTree)) return;

            // 创建输出数据结构
            var result = new GH_Structure<GH_ObjectWrapper>();
            var test = new GH_Structure<GH_String>();

            // 路径同步处理
            foreach (GH_Path path in StaTree.Paths)
            {
                var staBranch = StaTree.get_Branch(path);
                // A path absent from the type or config input yields an empty list, so items on
                // that path get an empty type or are skipped.
                var typeBranch = TypeTree.PathExists(path) ? TypeTree.get_Branch(path) : new List<GH_String>();
                var configBranch = ConfigTree.PathExists(path) ? ConfigTree.get_Branch(path) : new List<IGH_Goo>();

                for (int i = 0; i < staBranch.Count; i++)
                {
                    // 数据类型转换
                    double sta = ((GH_Number)staBranch[i]).Value;
                    string type = i < typeBranch.Count ? ((GH_String)typeBranch[i]).Value : "";

                    // 配置数据提取
                    Dictionary<string, object> baseDict = null;
                    // Items without a dictionary produce no output, so output indices can shift
                    // against the STA branch: with three stations and configs only at indices 0
                    // and 2, the output branch holds two records.
                    if (i < configBranch.Count && configBranch[i] is GH_ObjectWrapper wrapper)
                    {
                        baseDict = wrapper.Value as Dictionary<string, object>;
                    }

                    if (baseDict != null)
                    {
                        // 调用工厂类
                        var dict = AvoidanceFactory.Create(sta, type, baseDict);

                        // 填充结果数据
                        result.Append(new GH_ObjectWrapper(dict), path);

                        // 打印输出
                        test.Append(new GH_String(DictionaryPrinter.Print(dict)), path);
                    }
                }
            }
            DA.SetDataTree(0, result);
            DA.SetDataTree(1, test);
        }

        private static class AvoidanceFactory
        {
            public static Dictionary<string, object> Create(
                double sta,
                string typeCode,
                Dictionary<string, object> baseDict)
            {
                // The config is copied, so writing STA and Mark does not change the dictionary
                // that other stations sharing that config also use.
                var dict = new Dictionary<string, object>(baseDict);
                dict["STA"] = sta;

                string typeName = dict.ContainsKey("TypeName") ? dict["TypeName"].ToString() : "未知";
                // A missing TypeName gives "未知" and a missing Length gives 0.
                double length = dict.ContainsKey("Length") ? (double)dict["Length"] : 0;

                // Span types are centred on the station: STA 1200 with Length 20 gives
                // "里程1190.000至里程1210.000为：现浇段", while other types give a point mark such as
                // "里程1200.000处为：…".
                dict["Mark"] = typeName == "现浇段" || typeName == "联络通道"
                    ? $"里程{(sta - length / 2):F3}至里程{(sta + length / 2):F3}为：{typeName}"
                    : $"里程{sta:F3}处为：{typeName}";

                return dict;
            }
        }

        protected override Bitmap Icon => Properties.Resources.avoidnceData;

        public override Guid ComponentGuid => new Guid("E16ADC50-0507-4B31-A466-36B2E074092A");
    }
}
