// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The mesh part of Intersection: both members work, on the mesh's faces split
// into triangles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        // The section polylines where the plane cuts the mesh, chained end to end across the faces
        // (a closed one repeats its first point); null when it misses. A vertex on the plane counts
        // as above it, so a face that only touches the plane is not cut.
        public static Polyline[] MeshPlane(Mesh mesh, Plane plane)
        {
            var points = mesh.Vertices.Points;
            var height = points.Select(plane.DistanceTo).ToArray();
            // Each crossing edge, low vertex index first, is linked to the crossing edges across its faces.
            var links = new Dictionary<(int, int), List<(int, int)>>();
            foreach (var (_, a, b, c) in mesh.Triangles())
            {
                var crossing = new[] { (a, b), (b, c), (c, a) }
                    .Where(side => height[side.Item1] < 0 != height[side.Item2] < 0)
                    .Select(side => (Math.Min(side.Item1, side.Item2), Math.Max(side.Item1, side.Item2)))
                    .ToArray();
                if (crossing.Length != 2) continue;
                for (int k = 0; k < 2; k++)
                {
                    if (!links.TryGetValue(crossing[k], out var linked)) links[crossing[k]] = linked = new List<(int, int)>();
                    linked.Add(crossing[1 - k]);
                }
            }
            Point3d Crossing((int, int) edge)
            {
                var (i, j) = edge;
                return points[i] + (points[j] - points[i]) * (height[i] / (height[i] - height[j]));
            }

            var polylines = new List<Polyline>();
            var visited = new HashSet<(int, int)>();
            // Chains with open ends (an edge with one link) first, then the loops.
            foreach (var start in links.Keys.OrderBy(edge => links[edge].Count).ToList())
            {
                if (!visited.Add(start)) continue;
                var chain = new List<(int, int)> { start };
                for (bool grown = true; grown;)
                {
                    grown = false;
                    foreach (var next in links[chain[chain.Count - 1]])
                    {
                        if (!visited.Add(next)) continue;
                        chain.Add(next);
                        grown = true;
                        break;
                    }
                }
                if (chain.Count > 2 && links[chain[chain.Count - 1]].Contains(start)) chain.Add(start);
                var polyline = new Polyline(new Point3d[0]);
                foreach (var point in chain.Select(Crossing))
                {
                    if (polyline.Count == 0 || !point.Equals(polyline[polyline.Count - 1])) polyline.Add(point);
                }
                if (polyline.Count > 1) polylines.Add(polyline);
            }
            return polylines.Count > 0 ? polylines.ToArray() : null;
        }

        // The ray parameter of the first hit (Moller-Trumbore on each triangle), or -1 when the ray
        // misses.
        public static double MeshRay(Mesh mesh, Ray3d ray)
        {
            const double edge = 1e-9;
            double first = -1;
            var points = mesh.Vertices.Points;
            foreach (var (_, a, b, c) in mesh.Triangles())
            {
                Vector3d side1 = points[b] - points[a], side2 = points[c] - points[a], offset = ray.Position - points[a];
                var p = Vector3d.CrossProduct(ray.Direction, side2);
                double determinant = side1 * p;
                if (determinant == 0) continue;
                double u = offset * p / determinant;
                if (u < -edge || u > 1 + edge) continue;
                var q = Vector3d.CrossProduct(offset, side1);
                double v = ray.Direction * q / determinant;
                if (v < -edge || u + v > 1 + edge) continue;
                double t = side2 * q / determinant;
                if (t >= 0 && (first < 0 || t < first)) first = t;
            }
            return first;
        }
    }
}
