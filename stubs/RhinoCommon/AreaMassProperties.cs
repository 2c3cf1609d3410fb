// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The Compute methods throw NotImplementedException for now; Centroid is plain
// data.
using System;

namespace Rhino.Geometry
{
    public class AreaMassProperties
    {
        internal AreaMassProperties(Point3d centroid)
        {
            Centroid = centroid;
        }

        public Point3d Centroid { get; }

        // For a closed planar curve: the region it bounds. Null when it cannot be computed.
        public static AreaMassProperties Compute(Curve closedPlanarCurve) => throw new NotImplementedException();

        public static AreaMassProperties Compute(Brep brep) => throw new NotImplementedException();

        public static AreaMassProperties Compute(Surface surface) => throw new NotImplementedException();
    }
}
