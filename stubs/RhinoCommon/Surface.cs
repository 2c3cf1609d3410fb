// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Surface: a surface is held as polygons (a Brep face's loop, a NurbsSurface's grid
// cells), which give its bounding box here and its area in AreaMassProperties. BrepFace overrides
// every member below; NurbsSurface overrides Domain and PointAt, and its NormalAt, ClosestPoint and
// IsoCurve throw NotImplementedException for now, as do the GeometryBase members other than
// GetBoundingBox(bool).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class Surface : GeometryBase
    {
        // The polygons holding the surface's shape.
        internal abstract IEnumerable<IList<Point3d>> Polygons();

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Polygons().SelectMany(polygon => polygon));

        // direction 0 is U, 1 is V.
        public virtual Interval Domain(int direction) => throw new NotImplementedException();

        public virtual Point3d PointAt(double u, double v) => throw new NotImplementedException();

        public virtual Vector3d NormalAt(double u, double v) => throw new NotImplementedException();

        public virtual bool ClosestPoint(Point3d testPoint, out double u, out double v) => throw new NotImplementedException();

        // direction 0 gives the curve along U at v = constantParameter, 1 the curve along V at u.
        public virtual Curve IsoCurve(int direction, double constantParameter) => throw new NotImplementedException();
    }
}
