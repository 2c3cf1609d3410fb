// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. PointCloud keeps its points, and RTreeEventArgs is plain data; PointCloud's
// ClosestPoint and the RTree members throw NotImplementedException for now.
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

        // Returns the index of the closest point, or -1 for an empty cloud.
        public int ClosestPoint(Point3d testPoint) => throw new NotImplementedException();
    }

    // A spatial index of points, each stored with an id.
    public class RTree
    {
        public RTree()
        {
        }

        public bool Insert(Point3d point, int elementId) => throw new NotImplementedException();

        // Calls callback once for each element within the sphere.
        public bool Search(Sphere sphere, EventHandler<RTreeEventArgs> callback) => throw new NotImplementedException();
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
