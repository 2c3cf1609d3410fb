// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. PointCloud keeps its points and RTree its points with their ids; both search
// by scanning them all. Every member declared here works (the GeometryBase members PointCloud
// inherits throw NotImplementedException); RTreeEventArgs is plain data.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public class PointCloud : GeometryBase
    {
        public PointCloud(IEnumerable<Point3d> points)
        {
            Points = new List<Point3d>(points);
        }

        internal List<Point3d> Points { get; }

        // Returns the index of the closest point (the first of equals), or -1 for an empty cloud.
        public int ClosestPoint(Point3d testPoint)
        {
            int closest = -1;
            double closestSquared = double.PositiveInfinity;
            for (int i = 0; i < Points.Count; i++)
            {
                double distanceSquared = Points[i].DistanceToSquared(testPoint);
                if (distanceSquared < closestSquared)
                {
                    closest = i;
                    closestSquared = distanceSquared;
                }
            }
            return closest;
        }
    }

    // A spatial index of points, each stored with an id.
    public class RTree
    {
        private readonly List<(Point3d Point, int Id)> elements = new List<(Point3d, int)>();

        public RTree()
        {
        }

        public bool Insert(Point3d point, int elementId)
        {
            elements.Add((point, elementId));
            return true;
        }

        // Calls callback once for each element within the sphere (on it included), in the order
        // they were inserted; returns false only when the sphere is not valid.
        public bool Search(Sphere sphere, EventHandler<RTreeEventArgs> callback)
        {
            if (!sphere.Center.IsValid || !(sphere.Radius >= 0)) return false;
            double radiusSquared = sphere.Radius * sphere.Radius;
            foreach (var (point, id) in elements)
            {
                if (point.DistanceToSquared(sphere.Center) <= radiusSquared) callback(this, new RTreeEventArgs(id));
            }
            return true;
        }
    }

    public class RTreeEventArgs : EventArgs
    {
        internal RTreeEventArgs(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
