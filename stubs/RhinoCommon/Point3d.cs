// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Point3d: every member is plain, working math.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        internal bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));

        public double DistanceToSquared(Point3d other)
        {
            double dx = other.X - X, dy = other.Y - Y, dz = other.Z - Z;
            return dx * dx + dy * dy + dz * dz;
        }

        // Applies the full 4x4 matrix, dividing by the homogeneous coordinate when it is not zero.
        public void Transform(Transform xform)
        {
            this = xform.TransformPoint(this);
        }

        // Keeps the first of every group of points lying within tolerance of each other, in input
        // order. Points are bucketed in cubes of the tolerance's size, so each point is compared only
        // with the kept points in its own and the 26 neighbouring cubes.
        public static Point3d[] CullDuplicates(IEnumerable<Point3d> points, double tolerance)
        {
            if (points == null) return null;
            var kept = new List<Point3d>();
            if (tolerance <= 0)
            {
                var seen = new HashSet<Point3d>();
                foreach (var point in points)
                {
                    if (seen.Add(point)) kept.Add(point);
                }
                return kept.ToArray();
            }

            var cells = new Dictionary<(long, long, long), List<Point3d>>();
            double toleranceSquared = tolerance * tolerance;
            foreach (var point in points)
            {
                long cx = (long)Math.Floor(point.X / tolerance);
                long cy = (long)Math.Floor(point.Y / tolerance);
                long cz = (long)Math.Floor(point.Z / tolerance);
                bool duplicate = false;
                for (long i = cx - 1; i <= cx + 1 && !duplicate; i++)
                    for (long j = cy - 1; j <= cy + 1 && !duplicate; j++)
                        for (long k = cz - 1; k <= cz + 1 && !duplicate; k++)
                        {
                            if (!cells.TryGetValue((i, j, k), out var cell)) continue;
                            foreach (var other in cell)
                            {
                                if (point.DistanceToSquared(other) <= toleranceSquared)
                                {
                                    duplicate = true;
                                    break;
                                }
                            }
                        }
                if (duplicate) continue;
                if (!cells.TryGetValue((cx, cy, cz), out var home))
                {
                    home = new List<Point3d>();
                    cells[(cx, cy, cz)] = home;
                }
                home.Add(point);
                kept.Add(point);
            }
            return kept.ToArray();
        }

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public static Point3d operator -(Point3d point, Vector3d vector) => new Point3d(point.X - vector.X, point.Y - vector.Y, point.Z - vector.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator /(Point3d point, double t) => new Point3d(point.X / t, point.Y / t, point.Z / t);

        public override bool Equals(object obj) => obj is Point3d other && X == other.X && Y == other.Y && Z == other.Z;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}
