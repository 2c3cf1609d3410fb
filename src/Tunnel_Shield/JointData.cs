/*
 * Builds a Joint from three lists of offsets. SolveInstance reads the radial, circumferential and
 * axial lists and passes them to JointFactory. JointFactory copies the lists, puts a leading 0 in
 * front of the radial copy and checks that all three lengths match. It then writes the copies into
 * Joint's private fields through reflection. The Joint goes to output 0 and the PrintAll text of
 * its properties to output 1, and Joint exposes its lists only as read-only views.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BrireMex.Tunnel_Shield
{
    public class JointData : GH_Component
    {
        public JointData() : base("JointData", "JD",
            "Including RadialJointOffset、CircumferentialJointOffset and AxialJointOffset values.\n包括径向偏移值、环缝环向偏移值、纵缝纵向偏移值等。",
            "BrireMex", "Tunnel Shield")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The 11 default radial values become 12 once AddJointData prepends 0, which matches
            // the 12 circumferential and 12 axial defaults. Any edited radial list must stay
            // exactly one shorter than the other two, or the length check throws.
            pManager.AddNumberParameter("ROffset", "R", "Radial joint offset values, from inner to outer.\n接缝的径向偏移值,由内而外。", GH_ParamAccess.list,
                new List<double> { 5.0, 20, 5.0, 243.4, 4.6, 22.3, 3.1, 38, 3.6, 50.0, 5.0 });
            pManager.AddNumberParameter("COffset", "C", "Circumferential joint offset values.\n接缝的环向偏移值。", GH_ParamAccess.list,
                new List<double> { 10, 5.0, 6.5, 0.5, 0.5, 3.5, 4, 14, 14, 2, 3, 8 });
            pManager.AddNumberParameter("AOffset", "A", "Axial joint offset values.\n接缝的轴向偏移值。", GH_ParamAccess.list,
                new List<double> { 10, 5.0, 7.0, 0.0, 0.0, 4, 4, 14, 14, 2, 3, 8 });
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("JointData", "J", "JointData.\n接缝数据。", GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T", "Print all the parameters.\n以字符类型输出所有参数。", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> radialOffsetValues = new List<double>();
            List<double> circJointOffset = new List<double>();
            List<double> axialJointOffset = new List<double>();

            DA.GetDataList(0, radialOffsetValues);
            DA.GetDataList(1, circJointOffset);
            DA.GetDataList(2, axialJointOffset);

            // Create throws ArgumentNullException or ArgumentException for rejected lists, so in
            // that case the SetData calls below are not reached and no Joint is produced.
            Joint joint = JointData.JointFactory.Create(radialOffsetValues, circJointOffset, axialJointOffset);
            PrintAll printAll = new PrintAll();
            string result = printAll.PrintProperties(joint);

            DA.SetData(0, joint);
            DA.SetData(1, result);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.jointData;
        public override Guid ComponentGuid
        {
            get { return new Guid("839D6789-3C70-40C0-9E5F-B623FAE3E80E"); }
        }
        public static string ListToString(IEnumerable<double> list)
        {
            // Null or empty input returns an empty string; otherwise the values are joined with a
            // comma and a space, so {1, 2} gives "1, 2".
            return list == null || !list.Any() ? string.Empty : string.Join(", ", list);
        }
        private static class JointFactory
        {
            public static Joint Create(List<double> radialOffsets, List<double> circOffsets, List<double> axialOffsets)
            {
                var joint = new Joint();
                AddJointData(joint, radialOffsets, circOffsets, axialOffsets);
                return joint;
            }
            private static void AddJointData(Joint joint, List<double> radialOffsets, List<double> circOffsets, List<double> axialOffsets)
            {
                if (radialOffsets == null) throw new ArgumentNullException(nameof(radialOffsets));
                if (circOffsets == null) throw new ArgumentNullException(nameof(circOffsets));
                if (axialOffsets == null) throw new ArgumentNullException(nameof(axialOffsets));

                // Working on copies keeps the caller's lists free of the inserted 0 and gives the
                // Joint lists that no outside code holds a reference to.
                var radialList = new List<double>(radialOffsets);
                var circList = new List<double>(circOffsets);
                var axialList = new List<double>(axialOffsets);

                // Insert '0' at the start of radialList
                radialList.Insert(0, 0);

                // Check the validity of the lengths of the lists
                if (radialList.Count != circList.Count || radialList.Count != axialList.Count)
                    throw new ArgumentException($"三组数据数量必须一致（径向: {radialOffsets.Count} + 1 = 环向: {circList.Count} = 轴向: {axialList.Count}）");

                // Directly set the private fields
                var radialField = typeof(Joint).GetField("_radialOffset", BindingFlags.NonPublic | BindingFlags.Instance);
                var circField = typeof(Joint).GetField("_circOffset", BindingFlags.NonPublic | BindingFlags.Instance);
                var axialField = typeof(Joint).GetField("_axialOffset", BindingFlags.NonPublic | BindingFlags.Instance);

                // Each name must match a private field of Joint exactly. When GetField finds no
                // such field it returns null, ?. skips the write, and the Joint keeps its empty
                // default list.
                radialField?.SetValue(joint, radialList);
                circField?.SetValue(joint, circList);
                axialField?.SetValue(joint, axialList);
            }
        }
    }
    /// <summary>
    /// Holds the three offset lists. The constructor is internal and the lists are private, so
    /// JointFactory fills them by reflection. Each public property wraps its list with AsReadOnly,
    /// so callers can read items but cannot add or remove any.
    /// </summary>
    public class Joint
    {
        /// <summary>
        /// After JointFactory has run, RadialOffset begins with the inserted 0, making it one
        /// longer than the radial input and as long as CircOffset and AxialOffset.
        /// </summary>
        public IReadOnlyList<double> RadialOffset => _radialOffset.AsReadOnly();
        public IReadOnlyList<double> CircOffset => _circOffset.AsReadOnly();
        public IReadOnlyList<double> AxialOffset => _axialOffset.AsReadOnly();
        private List<double> _radialOffset = new List<double>();
        private List<double> _circOffset = new List<double>();
        private List<double> _axialOffset = new List<double>();
        internal Joint() { }
    }
}
