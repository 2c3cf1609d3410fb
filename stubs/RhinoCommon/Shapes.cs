// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Rectangle3d and Sphere: every member is plain, working math.
using System;

namespace Rhino.Geometry
{
    // A rectangle in a plane, spanning the X and Y ranges of the plane's coordinates.
    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval width, Interval height)
        {
            Plane = plane;
            X = width;
            Y = height;
        }

        internal Plane Plane { get; }
        public Interval X { get; }
        public Interval Y { get; }

        public double Width => Math.Abs(X.Length);
        public double Height => Math.Abs(Y.Length);
    }

    public struct Sphere
    {
        public Sphere(Point3d center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        internal Point3d Center { get; }
        internal double Radius { get; }
    }
}
