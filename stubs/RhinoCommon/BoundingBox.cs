// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. BoundingBox and Box: every member is plain, working math.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    // A box aligned with the world axes.
    public struct BoundingBox
    {
        internal BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        // The smallest box holding all the points; Empty when there are none.
        internal BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            bool first = true;
            foreach (var point in points)
            {
                if (first)
                {
                    Min = point;
                    Max = point;
                    first = false;
                    continue;
                }
                Min = new Point3d(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
                Max = new Point3d(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
            }
        }

        // Min above Max: holds nothing and is not valid.
        internal static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        public Point3d Min { get; }
        public Point3d Max { get; }

        public Point3d Center => (Min + Max) / 2.0;
        public Vector3d Diagonal => Max - Min;

        internal bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
    }

    // A box in a plane's frame: X, Y and Z are the ranges along the plane's axes.
    public struct Box
    {
        // The world-aligned box of bbox.
        public Box(BoundingBox bbox)
        {
            BasePlane = Plane.WorldXY;
            if (bbox.IsValid)
            {
                X = new Interval(bbox.Min.X, bbox.Max.X);
                Y = new Interval(bbox.Min.Y, bbox.Max.Y);
                Z = new Interval(bbox.Min.Z, bbox.Max.Z);
            }
            else
            {
                X = Y = Z = new Interval(1, -1);
            }
        }

        // The smallest box in the plane's frame holding all the points.
        public Box(Plane basePlane, IEnumerable<Point3d> points)
        {
            BasePlane = basePlane;
            var local = new List<Point3d>();
            foreach (var point in points)
            {
                basePlane.RemapToPlaneSpace(point, out Point3d remapped);
                local.Add(remapped);
            }
            var bbox = new BoundingBox(local);
            if (local.Count > 0)
            {
                X = new Interval(bbox.Min.X, bbox.Max.X);
                Y = new Interval(bbox.Min.Y, bbox.Max.Y);
                Z = new Interval(bbox.Min.Z, bbox.Max.Z);
            }
            else
            {
                X = Y = Z = new Interval(1, -1);
            }
        }

        internal Plane BasePlane { get; }
        public Interval X { get; }
        public Interval Y { get; }
        internal Interval Z { get; }

        // Valid when the plane is valid and no range is decreasing; a flat box (zero height) counts.
        public bool IsValid => BasePlane.IsValid && X.T0 <= X.T1 && Y.T0 <= Y.T1 && Z.T0 <= Z.T1;
    }
}
