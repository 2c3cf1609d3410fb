// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. AreaMassProperties: Compute works on the polygons that hold a closed planar
// curve, a Brep's faces or a surface; Centroid is plain data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class AreaMassProperties
    {
        internal AreaMassProperties(Point3d centroid)
        {
            Centroid = centroid;
        }

        public Point3d Centroid { get; }

        // For a closed planar curve (within the document's tolerance): the region it bounds. Null
        // when it cannot be computed.
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed) return null;
            var polygon = closedPlanarCurve.Vertices;
            return IsPlanar(polygon, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) ? Compute(new[] { polygon.Take(polygon.Count - 1).ToList() }) : null;
        }

        public static AreaMassProperties Compute(Brep brep) => brep == null ? null : Compute(brep.Faces.Select(face => face.Loop));

        public static AreaMassProperties Compute(Surface surface) => surface == null ? null : Compute(surface.Polygons());

        // Each polygon is cut in a fan of triangles from its first vertex, each triangle's area signed
        // by the polygon's normal; the centroid is the area-weighted mean of the triangles' centroids.
        // Null when the total area is not positive.
        private static AreaMassProperties Compute(IEnumerable<IList<Point3d>> polygons)
        {
            var all = polygons.Where(polygon => polygon.Count >= 3).ToList();
            if (all.Count == 0) return null;
            var origin = all[0][0];
            var sum = Vector3d.Zero;
            double total = 0;
            foreach (var polygon in all)
            {
                var normal = AreaVector(polygon);
                normal.Unitize();
                for (int i = 1; i + 1 < polygon.Count; i++)
                {
                    double area = Vector3d.CrossProduct(polygon[i] - polygon[0], polygon[i + 1] - polygon[0]) * normal / 2;
                    sum += ((polygon[0] - origin) + (polygon[i] - origin) + (polygon[i + 1] - origin)) * (area / 3);
                    total += area;
                }
            }
            return total > 0 ? new AreaMassProperties(origin + sum * (1 / total)) : null;
        }

        // Half the sum of the cross products over a fan from the first vertex: for a planar polygon its
        // length is the area and its direction the normal the polygon turns counter-clockwise about.
        internal static Vector3d AreaVector(IList<Point3d> polygon)
        {
            var sum = Vector3d.Zero;
            for (int i = 1; i + 1 < polygon.Count; i++) sum += Vector3d.CrossProduct(polygon[i] - polygon[0], polygon[i + 1] - polygon[0]);
            return sum * 0.5;
        }

        // Every vertex within tolerance of the plane through the first vertex normal to AreaVector.
        internal static bool IsPlanar(IList<Point3d> polygon, double tolerance)
        {
            var normal = AreaVector(polygon);
            return normal.Unitize() && polygon.All(point => Math.Abs((point - polygon[0]) * normal) <= tolerance);
        }
    }
}
