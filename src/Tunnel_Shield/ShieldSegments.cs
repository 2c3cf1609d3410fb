/*
 * Combines the data objects produced by the other Tunnel Shield components into ring geometry.
 * SolveInstance reads Basic, Segment, Joint, Holes and Parts inputs and builds the segment Breps
 * with ToJoints.CreateSegments. It then runs three MakeHoles steps in sequence, each using earlier
 * results: GetVectorsAndAxis, GetEdgePtsOfHandholes, then GetProfileOfHandholes. The resulting
 * trees and list are written to the six outputs.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace BrireMex.Tunnel_Shield
{
    public class ShieldSegments : GH_Component
    {
        public ShieldSegments() : base("ShieldSegments", "SS", "Generate shield segments based on the parameters.\n根据参数生成盾构管片。", "BrireMex", "Tunnel Shield")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Basic", "B", "Basic data.\n管片基础数据。", GH_ParamAccess.item);
            pManager.AddGenericParameter("Segments", "S", "Segments Data.\n管片分块数据。", GH_ParamAccess.item);
            pManager.AddGenericParameter("Joint", "J", "Joint data.\n接缝数据。", GH_ParamAccess.item);
            pManager.AddGenericParameter("Holes", "H", "Data of bolt holes, grouting holes and assembly points positions.\n螺栓孔、注浆孔、拼装点位的数据。", GH_ParamAccess.item);
            pManager.AddGenericParameter("Parts", "P", "Data such as bolts, gaskets, and labels.\n螺栓、垫片、标注等数据。", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("K_segments", "K", "Key segment.\nKey块。", GH_ParamAccess.tree);
            pManager.AddBrepParameter("L_segments", "L", "Adjacent segment.\n邻接块。", GH_ParamAccess.list);
            pManager.AddPointParameter("B_segments", "B", "Standard segment.\n标准块。", GH_ParamAccess.tree);
            pManager.AddVectorParameter("CircBolts", "C", "Circumferential bolts.\n环向螺栓。", GH_ParamAccess.tree);
            pManager.AddCurveParameter("AxialBolts", "A", "Axial bolts.\n轴向螺栓。", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Test", "T", "", GH_ParamAccess.tree);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Basic basic = null; // 初始化变量
            Segment segment = null; // 初始化变量
            Joint joints = null; // 初始化变量
            Holes holes = null; // 初始化变量
            Parts part = null; // 初始化变量

            DA.GetData(0, ref basic);
            DA.GetData(1, ref segment);
            DA.GetData(2, ref joints);
            DA.GetData(3, ref holes);
            DA.GetData(4, ref part);

            //生成管片
            GH_Structure<GH_Brep> breps = ToJoints.CreateSegments(basic, segment, joints);

            //生成孔洞
            var adjacentSegments = new List<Brep>();
            // Returns circles and, through out parameters, vectors, axis and edge points. Vectors,
            // axis and centerEdgePoints feed the next two calls, so this call has to come first.
            var circles = MakeHoles.GetVectorsAndAxis(basic, segment, holes, part, out var vectors, out var axis, out var centerEdgePoints, out var endEdgePoints);
            var handholes = MakeHoles.GetEdgePtsOfHandholes(basic, holes, circles, vectors, axis, centerEdgePoints);
            // Profiles depend on the handholes from the previous line as well as on the vectors
            // and circles.
            var profiles = MakeHoles.GetProfileOfHandholes(holes, handholes, vectors, circles);

            // Output mapping: breps go to 0, adjacentSegments to 1, and handholes, vectors,
            // circles and profiles to outputs 2 to 5.
            DA.SetDataTree(0, breps);
            DA.SetDataList(1, adjacentSegments);
            DA.SetDataTree(2, handholes);
            DA.SetDataTree(3, vectors);
            DA.SetDataTree(4, circles);
            DA.SetDataTree(5, profiles);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.shieldsegments;
        public override Guid ComponentGuid
        {
            get { return new Guid("BB68D2A1-1725-43FD-A825-6313FD41E49B"); }
        }

        /// <summary>
        /// Throws unless offsets equals thickness within 1e-6. The JointData default radial offsets
        /// total 400, so they pass only with a thickness of 400.
        /// </summary>
        public static void TestData(double offsets, int thickness)
        {
            if (Math.Abs(offsets - thickness) >= 0.000001) { throw new ArgumentException("The sum of the radial offset values should be equal to the thickness of the segment!\n径向偏移值之和应等于管片厚度！"); };
        }
    }
}
