using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;

namespace BrireMex.Tunnel_Shield
{
    public class Holes
    {
        internal Holes() { }
    }

    public static class ToJoints
    {
        public static GH_Structure<GH_Brep> CreateSegments(Basic basic, Segment segment, Joint joint) => throw new NotImplementedException();
    }

    public static class MakeHoles
    {
        public static GH_Structure<GH_Curve> GetVectorsAndAxis(Basic basic, Segment segment, Holes holes, Parts parts,
            out GH_Structure<GH_Vector> vectors, out GH_Structure<GH_Curve> axis,
            out GH_Structure<GH_Point> centerEdgePoints, out GH_Structure<GH_Point> endEdgePoints) => throw new NotImplementedException();

        public static GH_Structure<GH_Point> GetEdgePtsOfHandholes(Basic basic, Holes holes, GH_Structure<GH_Curve> circles,
            GH_Structure<GH_Vector> vectors, GH_Structure<GH_Curve> axis, GH_Structure<GH_Point> centerEdgePoints) => throw new NotImplementedException();

        public static GH_Structure<GH_Brep> GetProfileOfHandholes(Holes holes, GH_Structure<GH_Point> handholes,
            GH_Structure<GH_Vector> vectors, GH_Structure<GH_Curve> circles) => throw new NotImplementedException();
    }
}
