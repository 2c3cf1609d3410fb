// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. A NurbsSurface holds the grid of points it was made from and is modelled as
// degree 1 whatever the degrees asked for: bilinear across each grid cell, with the domain
// [0, uCount - 1] x [0, vCount - 1] (grid point (i, j) at u = i, v = j).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class NurbsSurface : Surface
    {
        internal NurbsSurface(Point3d[] points, int uCount, int vCount)
        {
            GridPoints = points;
            UCount = uCount;
            VCount = vCount;
        }

        // The grid, u-major: all v for the first u, then the next.
        internal Point3d[] GridPoints { get; }
        internal int UCount { get; }
        internal int VCount { get; }

        // points is a grid of uCount x vCount points, u-major; null when the count does not match.
        public static NurbsSurface CreateFromPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree)
        {
            var grid = points.ToArray();
            return uCount < 2 || vCount < 2 || grid.Length != uCount * vCount ? null : new NurbsSurface(grid, uCount, vCount);
        }

        public override Interval Domain(int direction) => new Interval(0, (direction == 0 ? UCount : VCount) - 1);

        // Bilinear in the cell holding (u, v); u and v are clamped to the domain.
        public override Point3d PointAt(double u, double v)
        {
            u = Math.Max(0, Math.Min(UCount - 1, u));
            v = Math.Max(0, Math.Min(VCount - 1, v));
            int i = Math.Min(UCount - 2, (int)Math.Floor(u)), j = Math.Min(VCount - 2, (int)Math.Floor(v));
            double s = u - i, t = v - j;
            Point3d a = Grid(i, j), b = Grid(i + 1, j), c = Grid(i, j + 1), d = Grid(i + 1, j + 1);
            return a + (b - a) * s + (c - a) * t + ((d - c) + (a - b)) * (s * t);
        }

        internal override IEnumerable<IList<Point3d>> Polygons()
        {
            for (int i = 0; i + 1 < UCount; i++)
                for (int j = 0; j + 1 < VCount; j++)
                    yield return new[] { Grid(i, j), Grid(i + 1, j), Grid(i + 1, j + 1), Grid(i, j + 1) };
        }

        private Point3d Grid(int i, int j) => GridPoints[i * VCount + j];
    }
}
