// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The mesh part of Intersection.
using System;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        // The section polylines where the plane cuts the mesh; null when it misses.
        public static Polyline[] MeshPlane(Mesh mesh, Plane plane) => throw new NotImplementedException();

        // The ray parameter of the first hit, or a negative number when the ray misses.
        public static double MeshRay(Mesh mesh, Ray3d ray) => throw new NotImplementedException();
    }
}
