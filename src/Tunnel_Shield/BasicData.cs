/*
 * A Grasshopper component that reads a base plane and three integer sizes in mm, checks them and
 * packs them into a Basic object. Basic's setters are private, so the nested factory fills them by
 * reflection on property names after validating. Invalid input throws an ArgumentException out of
 * SolveInstance. The component outputs the Basic object and a text listing of its properties made
 * by PrintAll.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace BrireMex.Tunnel_Shield
{
    /// <summary>
    /// Packs the ring's base plane and sizes into a Basic object.
    /// </summary>
    public class BasicData : GH_Component
    {
        public BasicData() : base("BasicData", "BD",
            "Base plane, inner radius, thickness and width of the ring.\n管环的基准平面、内半径、厚度和环宽。",
            "BrireMex", "Tunnel Shield")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("BasePlane", "P", "Base plane: the ring lies in its XY plane, its axis along Z.\n基准平面：管环位于其XY平面内，轴线沿Z向。", GH_ParamAccess.item, Plane.WorldXY);
            // Default values: a ring with inner radius 2750, thickness 400 and width 1500,
            // matching Basic's own property defaults.
            pManager.AddIntegerParameter("InnerRadius", "R", "Inner radius of the ring (mm).\n管环内半径（mm）。", GH_ParamAccess.item, 2750);
            pManager.AddIntegerParameter("Thickness", "T", "Thickness of the segments (mm).\n管片厚度（mm）。", GH_ParamAccess.item, 400);
            pManager.AddIntegerParameter("Width", "W", "Width of the ring along its axis (mm).\n环宽（mm）。", GH_ParamAccess.item, 1500);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("BasicData", "B", "Basic data.\n管片基础数据。", GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T", "Print all the parameters.\n以字符类型输出所有参数。", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These start values are overwritten by GetData, which falls back to the registered
            // defaults when an input has no data.
            Plane plane = Plane.WorldXY;
            int innerRadius = 0, thickness = 0, width = 0;
            DA.GetData(0, ref plane);
            DA.GetData(1, ref innerRadius);
            DA.GetData(2, ref thickness);
            DA.GetData(3, ref width);

            // Throws when the plane is invalid or a size is not positive.
            Basic basic = BasicData.BasicFactory.Create(plane, innerRadius, thickness, width);
            DA.SetData(0, basic);
            DA.SetData(1, new PrintAll().PrintProperties(basic));
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.basicData;
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID in saved definitions, so it has to
            // stay the same.
            get { return new Guid("5C0E7A3B-9D14-4F62-A8B1-3E27D6C4F905"); }
        }
        private static class BasicFactory
        {
            public static Basic Create(Plane plane, int innerRadius, int thickness, int width)
            {
                if (!plane.IsValid)
                    throw new ArgumentException("The base plane is not valid!\n基准平面无效！");
                // Zero counts as invalid too, because every size must be strictly positive.
                if (innerRadius <= 0 || thickness <= 0 || width <= 0)
                    throw new ArgumentException("Inner radius, thickness and width should be >0!\n内半径、厚度和环宽应大于0！");

                var basic = new Basic();
                // Reflection is used because the setters are private. The strings must match the
                // property names, or GetProperty returns null and SetValue throws a
                // NullReferenceException.
                typeof(Basic).GetProperty("BasePlane").SetValue(basic, plane);
                typeof(Basic).GetProperty("InnerRadius").SetValue(basic, innerRadius);
                typeof(Basic).GetProperty("Thickness").SetValue(basic, thickness);
                typeof(Basic).GetProperty("Width").SetValue(basic, width);
                return basic;
            }
        }
    }
    /// <summary>
    /// The ring's basic data, in mm. The ring lies in BasePlane's XY plane, from z = 0 (front
    /// face) to z = Width.
    /// </summary>
    public class Basic
    {
        public Plane BasePlane { get; private set; } = Plane.WorldXY;
        public int InnerRadius { get; private set; } = 2750;
        public int Thickness { get; private set; } = 400;
        public int Width { get; private set; } = 1500;
        /// <summary>
        /// The internal constructor means instances outside this assembly come only from the
        /// factory.
        /// </summary>
        internal Basic() { }
    }
}
