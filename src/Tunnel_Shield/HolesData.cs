/*
 * A Grasshopper component that reads five hole sizes in mm, checks that each is positive and packs
 * them into a Holes object. The Names array ties input index i to the Holes property it sets.
 * Reading and reflection both walk that array in order, so it must follow the order in which the
 * inputs are registered. The component outputs the object and a text listing of its properties.
 */
using Grasshopper.Kernel;
using System;
using System.Linq;

namespace BrireMex.Tunnel_Shield
{
    /// <summary>
    /// Packs the sizes of the bolt holes and hand holes into a Holes object.
    /// </summary>
    public class HolesData : GH_Component
    {
        /// <summary>
        /// Position i names both input i and the Holes property that receives it. Reordering these
        /// entries, or the registered inputs, sends values to the wrong sizes.
        /// </summary>
        private static readonly string[] Names = { "BoltDiameter", "BoltDistance", "HandholeLength", "HandholeWidth", "HandholeDepth" };

        public HolesData() : base("HolesData", "HD",
            "Sizes of the bolt holes and hand holes.\n螺栓孔与手孔的尺寸。",
            "BrireMex", "Tunnel Shield")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("BoltDiameter", "D", "Diameter of the bolt holes (mm).\n螺栓孔直径（mm）。", GH_ParamAccess.item, 36);
            pManager.AddNumberParameter("BoltDistance", "S", "Distance of the bolt holes from the inner face (mm).\n螺栓孔距内表面的距离（mm）。", GH_ParamAccess.item, 120);
            pManager.AddNumberParameter("HandholeLength", "L", "Length of the hand holes along the axis (mm).\n手孔沿轴向的长度（mm）。", GH_ParamAccess.item, 300);
            pManager.AddNumberParameter("HandholeWidth", "W", "Width of the hand holes along the ring (mm).\n手孔沿环向的宽度（mm）。", GH_ParamAccess.item, 150);
            pManager.AddNumberParameter("HandholeDepth", "H", "Depth of the hand holes into the segment (mm).\n手孔深入管片的深度（mm）。", GH_ParamAccess.item, 150);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("HolesData", "H", "Data of bolt holes and hand holes.\n螺栓孔与手孔数据。", GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T", "Print all the parameters.\n以字符类型输出所有参数。", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var sizes = new double[Names.Length];
            // Input i is read into sizes[i]; an unconnected input keeps its registered default.
            for (int i = 0; i < sizes.Length; i++) DA.GetData(i, ref sizes[i]);

            Holes holes = HolesData.HolesFactory.Create(sizes);
            DA.SetData(0, holes);
            DA.SetData(1, new PrintAll().PrintProperties(holes));
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.holesData;
        public override Guid ComponentGuid
        {
            get { return new Guid("A7F3C1D2-6B58-4E09-9C3A-72D5E18B4F6C"); }
        }
        private static class HolesFactory
        {
            public static Holes Create(double[] sizes)
            {
                // One zero or negative size rejects them all; no partial Holes object is built.
                if (sizes.Any(size => size <= 0))
                    throw new ArgumentException("The sizes of the holes should be >0!\n孔的尺寸应大于0！");

                var holes = new Holes();
                // For example, sizes[1], read from input S, is written to BoltDistance.
                for (int i = 0; i < Names.Length; i++)
                    typeof(Holes).GetProperty(Names[i]).SetValue(holes, sizes[i]);
                return holes;
            }
        }
    }
    /// <summary>
    /// Sizes of the bolt holes and hand holes, in mm.
    /// </summary>
    public class Holes
    {
        /// <summary>
        /// These defaults match the defaults of the component's inputs.
        /// </summary>
        public double BoltDiameter { get; private set; } = 36;
        public double BoltDistance { get; private set; } = 120;
        public double HandholeLength { get; private set; } = 300;
        public double HandholeWidth { get; private set; } = 150;
        public double HandholeDepth { get; private set; } = 150;
        internal Holes() { }
    }
}
