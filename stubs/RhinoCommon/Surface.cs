// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Surface and NurbsSurface: every member throws NotImplementedException for now,
// as do the GeometryBase members they inherit.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public abstract class Surface : GeometryBase
    {
        // direction 0 is U, 1 is V.
        public Interval Domain(int direction) => throw new NotImplementedException();

        public Point3d PointAt(double u, double v) => throw new NotImplementedException();

        public Vector3d NormalAt(double u, double v) => throw new NotImplementedException();

        public bool ClosestPoint(Point3d testPoint, out double u, out double v) => throw new NotImplementedException();

        // direction 0 gives the curve along U at v = constantParameter, 1 the curve along V at u.
        public Curve IsoCurve(int direction, double constantParameter) => throw new NotImplementedException();
    }

    public class NurbsSurface : Surface
    {
        internal NurbsSurface()
        {
        }

        // points is a grid of uCount x vCount points, u-major (all v for the first u, then the next).
        public static NurbsSurface CreateFromPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree) => throw new NotImplementedException();
    }
}
