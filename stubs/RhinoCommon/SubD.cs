// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. SubD.CreateFromMesh throws NotImplementedException for now, as do the
// GeometryBase members SubD inherits; SubDCreationOptions holds nothing yet.
using System;

namespace Rhino.Geometry
{
    public class SubD : GeometryBase
    {
        internal SubD()
        {
        }

        public static SubD CreateFromMesh(Mesh mesh, SubDCreationOptions options) => throw new NotImplementedException();
    }

    public class SubDCreationOptions
    {
    }
}
