// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Rhino's subdivision kernel is not rebuilt: a SubD only holds a copy of the mesh
// it was made from as its control net, and is never subdivided or smoothed. CreateFromMesh and
// GetBoundingBox (the control net's box) work; the other GeometryBase members SubD inherits throw
// NotImplementedException. SubDCreationOptions holds nothing.
namespace Rhino.Geometry
{
    public class SubD : GeometryBase
    {
        private SubD(Mesh controlNet)
        {
            ControlNet = controlNet;
        }

        internal Mesh ControlNet { get; }

        // Null for a missing or invalid mesh.
        public static SubD CreateFromMesh(Mesh mesh, SubDCreationOptions options)
        {
            return mesh != null && mesh.IsValid ? new SubD(mesh.DuplicateMesh()) : null;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => ControlNet.GetBoundingBox(accurate);
    }

    public class SubDCreationOptions
    {
    }
}
