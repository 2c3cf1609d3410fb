// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Transform: every member is plain, working math.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    // A 4x4 matrix acting on column vectors: p' = M * (x, y, z, 1).
    public struct Transform
    {
        private double m00, m01, m02, m03;
        private double m10, m11, m12, m13;
        private double m20, m21, m22, m23;
        private double m30, m31, m32, m33;

        // An affine matrix: the 3x3 linear part r and the translation t; the last row is 0, 0, 0, 1.
        private Transform(double[,] r, Vector3d t)
        {
            m00 = r[0, 0]; m01 = r[0, 1]; m02 = r[0, 2]; m03 = t.X;
            m10 = r[1, 0]; m11 = r[1, 1]; m12 = r[1, 2]; m13 = t.Y;
            m20 = r[2, 0]; m21 = r[2, 1]; m22 = r[2, 2]; m23 = t.Z;
            m30 = 0; m31 = 0; m32 = 0; m33 = 1;
        }

        // Linear part r applied about a fixed point: p' = r * (p - center) + center.
        private static Transform AboutPoint(double[,] r, Point3d center)
        {
            return new Transform(r, TranslationTaking(r, center, center));
        }

        // The translation t for which r * source + t = target.
        private static Vector3d TranslationTaking(double[,] r, Point3d source, Point3d target)
        {
            return new Vector3d(
                target.X - (r[0, 0] * source.X + r[0, 1] * source.Y + r[0, 2] * source.Z),
                target.Y - (r[1, 0] * source.X + r[1, 1] * source.Y + r[1, 2] * source.Z),
                target.Z - (r[2, 0] * source.X + r[2, 1] * source.Y + r[2, 2] * source.Z));
        }

        public static Transform Translation(Vector3d motion)
        {
            return new Transform(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, motion);
        }

        // Rotation by angleRadians about the world Z direction through rotationCenter.
        public static Transform Rotation(double angleRadians, Point3d rotationCenter)
        {
            return Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);
        }

        // Right-handed rotation by angleRadians about rotationAxis through rotationCenter
        // (Rodrigues' formula). Sines and cosines within Rhino's zero tolerance of 0 are snapped, so
        // quarter turns are exact.
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var axis = rotationAxis;
            axis.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
            if (Math.Abs(s) <= RhinoMath.ZeroTolerance) { s = 0; c = Math.Sign(c); }
            if (Math.Abs(c) <= RhinoMath.ZeroTolerance) { c = 0; s = Math.Sign(s); }
            double t = 1 - c, x = axis.X, y = axis.Y, z = axis.Z;
            var r = new double[,]
            {
                { t * x * x + c, t * x * y - s * z, t * x * z + s * y },
                { t * x * y + s * z, t * y * y + c, t * y * z - s * x },
                { t * x * z - s * y, t * y * z + s * x, t * z * z + c },
            };
            return AboutPoint(r, rotationCenter);
        }

        // Uniform scaling by scaleFactor about anchor.
        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var r = new double[,] { { scaleFactor, 0, 0 }, { 0, scaleFactor, 0 }, { 0, 0, scaleFactor } };
            return AboutPoint(r, anchor);
        }

        // Maps plane0's frame onto plane1's: the point at (u, v, w) in plane0's coordinates goes to
        // the point at (u, v, w) in plane1's.
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            Vector3d[] from = { plane0.XAxis, plane0.YAxis, plane0.ZAxis };
            Vector3d[] to = { plane1.XAxis, plane1.YAxis, plane1.ZAxis };
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        r[i, j] += Component(to[k], i) * Component(from[k], j);
            var t = TranslationTaking(r, plane0.Origin, plane1.Origin);
            return new Transform(r, t);
        }

        // a * b applies b first, then a. Every transform here is affine, so the product is read off
        // where the two together take the origin and the unit points.
        public static Transform operator *(Transform a, Transform b)
        {
            Point3d Apply(Point3d point) => a.TransformPoint(b.TransformPoint(point));
            var origin = Apply(Point3d.Origin);
            Vector3d[] columns = { Apply(new Point3d(1, 0, 0)) - origin, Apply(new Point3d(0, 1, 0)) - origin, Apply(new Point3d(0, 0, 1)) - origin };
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r[i, j] = Component(columns[j], i);
            return new Transform(r, origin - Point3d.Origin);
        }

        private static double Component(Vector3d vector, int index) => index == 0 ? vector.X : index == 1 ? vector.Y : vector.Z;

        internal Point3d TransformPoint(Point3d point)
        {
            double x = m00 * point.X + m01 * point.Y + m02 * point.Z + m03;
            double y = m10 * point.X + m11 * point.Y + m12 * point.Z + m13;
            double z = m20 * point.X + m21 * point.Y + m22 * point.Z + m23;
            double w = m30 * point.X + m31 * point.Y + m32 * point.Z + m33;
            if (w != 0)
            {
                x /= w;
                y /= w;
                z /= w;
            }
            return new Point3d(x, y, z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "R0=({0},{1},{2},{3}), R1=({4},{5},{6},{7}), R2=({8},{9},{10},{11}), R3=({12},{13},{14},{15})",
                m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
        }
    }
}
