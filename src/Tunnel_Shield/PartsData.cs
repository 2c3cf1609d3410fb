/*
 * Builds a Parts record holding bolt-hole rotations and gasket ring sizes from four inputs: a hole
 * count, a radius interval, a thickness and a fillet. SolveInstance reads the inputs and calls
 * PartsFactory.Create. Create writes count, radius, thickness and fillet in that order, checking
 * each value and setting Parts' private setters and private list through reflection. A rejected
 * value throws before the later setters run. The finished Parts goes to output 0 and its PrintAll
 * text to output 1.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BrireMex.Tunnel_Shield
{
    public class PartsData : GH_Component
    {
        public PartsData() : base("PartsData", "PD",
            "Set the data of parts such as bolts and gaskets.\n设置螺栓、垫片等零件数据。",
            "BrireMex", "Tunnel Shield")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // With the default of 20 holes, SetCount derives a StartDegree of 9° and an 18° step
            // between holes.
            pManager.AddIntegerParameter("Count", "C", "Count of bolt(grouting) holes.\n螺栓孔（注浆孔）的数量。", GH_ParamAccess.item, 20);
            pManager.AddIntervalParameter("Radius", "R", "Radius of gasket's ring.\n垫片的环半径。", GH_ParamAccess.item, new Interval(23, 50));
            pManager.AddNumberParameter("Thickness", "T", "The thickness of the gasket.\n垫片的厚度。", GH_ParamAccess.item, 9.0);
            pManager.AddNumberParameter("Fillet", "F", "Fillet of gasket.\n垫片的倒角。", GH_ParamAccess.item, 5.0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("PartsData", "P", "Data of bolts holes.\n螺栓孔数据", GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T", "Print all the parameters.\n以字符类型输出所有参数。", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int count = 0;
            Interval interval = new Interval();
            double thickness = 0.0;
            double fillet = 0.0;
            DA.GetData(0, ref count);
            DA.GetData(1, ref interval);
            DA.GetData(2, ref thickness);
            DA.GetData(3, ref fillet);
            Parts result = PartsData.PartsFactory.Create(count, interval, thickness, fillet);
            PrintAll printAll = new PrintAll();
            string info = printAll.PrintProperties(result);
            DA.SetData(0, result);
            DA.SetData(1, info);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.partsData;
        public override Guid ComponentGuid
        {
            get { return new Guid("74FBF979-CD15-4A20-A783-D4CB27B580E1"); }
        }
        private static class PartsFactory
        {
            public static Parts Create(int count, Interval radius, double thickness, double fillet)
            {
                var parts = new Parts();
                var basic = new Basic();

                SetCount(basic, parts, count);
                SetRadius(parts, radius);
                SetThickness(parts, thickness);
                SetFillet(parts, fillet);

                return parts;
            }
            private static void SetCount(Basic basic, Parts parts, int count)
            {
                // Validation runs before the divisions by count below, so count is at least 3 and
                // never zero there.
                ValidateCountInput(count);

                var countProperty = typeof(Parts).GetProperty("Count");
                countProperty?.SetValue(parts, count);

                var startDegreeProperty = typeof(Parts).GetProperty("StartDegree");
                // This is half of one hole pitch; for count 20 it is 360 / 20 / 2 = 9°.
                double startDegree = 360.0 / (count) / 2;
                startDegreeProperty?.SetValue(parts, startDegree);

                var boltHoleField = typeof(Parts).GetField("_boltHoleDegrees", BindingFlags.Instance | BindingFlags.NonPublic);
                // The rotation centre is BasePlane.Origin of the Basic constructed in Create, not
                // of any Basic passed in from outside.
                Point3d origin = basic.BasePlane.Origin;
                double rotationStep = (360.0) / count;

                // Produces count + 1 rotations. Index 0 is a 0° rotation, index 1 is at
                // startDegree, and each later index adds one more step. For count 20 the angles
                // are 0°, 9°, 27°, 45°, … up to 9 + 19 × 18 = 351°, so each hole sits half a step
                // past a pitch boundary.
                var boltTransforms = Enumerable.Range(0, count + 1)
                .Select(i =>
                {
                    double degree = i switch
                    {
                        0 => 0,               // 第一个元素，角度0
                        1 => startDegree,     // 第二个元素，角度startDegree
                        _ => startDegree + (i - 1) * rotationStep // 后续元素
                    };
                    // Angles are kept in degrees until here, then converted to radians for
                    // Transform.Rotation, which turns about a Z-direction axis through origin.
                    return Transform.Rotation(RhinoMath.ToRadians(degree), origin);
                })
                .ToList();

                boltHoleField?.SetValue(parts, boltTransforms);

            }
            private static void SetRadius(Parts parts, Interval interval)
            {
                ValidateRadiusInput(interval);

                var innerRadiusProperty = typeof(Parts).GetProperty("InnerRadiusOfGasket");
                // Interval.Min and Interval.Max return the smaller and larger ends, so a reversed
                // interval such as (50, 23) still gives an inner radius of 23 and an outer radius
                // of 50.
                innerRadiusProperty?.SetValue(parts, interval.Min);

                // The string must match the Parts property name exactly, including its spelling.
                // Otherwise GetProperty returns null and ?. skips the write, leaving the radius at
                // 0.
                var outerRadiusProperty = typeof(Parts).GetProperty("OutterRadiusOfGasket");
                outerRadiusProperty?.SetValue(parts, interval.Max);
            }
            private static void SetThickness(Parts parts, double thickness)
            {
                ValidateThicknessInput(thickness);
                var thickProperty = typeof(Parts).GetProperty("ThicknessOfGasket");
                thickProperty?.SetValue(parts, thickness);
            }
            private static void SetFillet(Parts parts, double fillet)
            {
                var filletProperty = typeof(Parts).GetProperty("FilletOfGasket");
                filletProperty?.SetValue(parts, fillet);
            }
            private static void ValidateCountInput(int count)
            {
                // Accepts 3 to 40 holes inclusive.
                if (count < 3 || count > 40)
                    throw new ArgumentException("栓孔数量应≥3且≤40！");
            }
            private static void ValidateRadiusInput(Interval interval)
            {
                // Only the smaller end is tested. Because Max is never below Min, a positive Min
                // keeps both radii above zero.
                if (interval.Min <= 0)
                    throw new ArgumentException("半径应大于0！");
            }
            private static void ValidateThicknessInput(double thickness)
            {
                // Accepts thickness in the range (1, 20]: exactly 1 is rejected and exactly 20 is
                // accepted.
                if (thickness > 20 || thickness <= 1)
                    throw new ArgumentException("厚度应＞1且≤20！");
            }
        }
    }
    /// <summary>
    /// Its values are fixed once PartsFactory has written them through reflection. BoltHoleDegrees
    /// holds Transform rotations rather than angle numbers: count + 1 of them, with a 0° rotation
    /// first.
    /// </summary>
    public class Parts
    {
        public double StartDegree { get; private set; }
        public int Count { get; private set; }
        public double InnerRadiusOfGasket { get; private set; }
        public double OutterRadiusOfGasket { get; private set; }
        public double ThicknessOfGasket { get; private set; }
        public double FilletOfGasket { get; private set; }
        public IReadOnlyList<Transform> BoltHoleDegrees => _boltHoleDegrees.AsReadOnly();
        private List<Transform> _boltHoleDegrees = new List<Transform>();
        internal Parts() { }
    }
}
