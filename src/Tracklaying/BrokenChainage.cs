/*
 * Builds broken-chainage records from paired old and new stations, matched by tree path and index,
 * with the path set taken from OldSTA. Each pair goes through the nested factory, which returns a
 * dictionary holding both stations, their difference and a text mark. The same dictionary is
 * wrapped for the first output and printed with DictionaryPrinter for the second.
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
    /// 断链数据封装组件，继承自Grasshopper组件基类
    /// </summary>
    public class BrokenChainage : GH_Component
    {
        public BrokenChainage()
            : base("BrokenChainage\u200B",
                   "BC",
            "Package the different input parameters into broken chainage\u200B data.\n将输入的不同参数封装成断链数据。",
            "BrireMex", "Tracklaying")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("OldSTA", "O", "Old stationing of broken chainage.\n 断链旧里程。", GH_ParamAccess.tree);
            pManager.AddNumberParameter("NewSTA", "N", "New stationing of broken chainage.\n 断链新里程。", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("BrokenChainageData", "B", "Broken chainage data.\n断链数据。", GH_ParamAccess.tree);
            pManager.AddTextParameter("Test", "T", "Print all the parameters.\n以字符类型输出所有参数。", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.GetDataTree(0, out GH_Structure<GH_Number> oldStaTree)) return;
            if (!DA.GetDataTree(1, out GH_Structure<GH_Number> newStaTree)) return;

            var outputTree = new GH_Structure<GH_ObjectWrapper>();
            var printTree = new GH_Structure<GH_String>();

            foreach (GH_Path path in oldStaTree.Paths)
            {
                var oldSta = oldStaTree.get_Branch(path);
                // A path missing from NewSTA gives an empty list, so each old station on that path
                // is paired with itself.
                var newSta = newStaTree.PathExists(path) ? newStaTree.get_Branch(path) : new List<GH_Number>();

                for (int i = 0; i < oldSta.Count; i++)
                {
                    double oldStaValue = ((GH_Number)oldSta[i]).Value;
                    // When NewSTA is shorter, the old value is reused, which gives a zero
                    // difference.
                    double newStaValue = (i < newSta.Count) ? ((GH_Number)newSta[i]).Value : oldStaValue;

                    var entry = BrokenChainageFactory.Create(oldStaValue, newStaValue);
                    outputTree.Append(new GH_ObjectWrapper(entry), path);

                    // 打印字符串
                    printTree.Append(new GH_String(DictionaryPrinter.Print(entry)), path);
                }
            }
            DA.SetDataTree(0, outputTree);
            DA.SetDataTree(1, printTree);
        }

        private static class BrokenChainageFactory
        {
            public static Dictionary<string, object> Create(double oldSta, double newSta)
            {
                // A positive difference means the new station is ahead of the old one; zero or
                // negative is labelled 短链.
                double brokenChainage = newSta - oldSta;
                string chainageType = brokenChainage > 0 ? "长链" : "短链";

                return new Dictionary<string, object>
                {
                    {"OldSTA", oldSta },
                    {"NewSTA", newSta },
                    {"BrokenChainage", brokenChainage },
                    {"Mark", $"{chainageType}{Math.Abs(brokenChainage):F4}, 里程{oldSta}=里程{newSta}" }
                };
            }

        }

        protected override Bitmap Icon => Properties.Resources.brokenChainage;

        public override Guid ComponentGuid => new Guid("85436154-1FB7-4CEA-955C-D1B2864B4159");
    }
}
