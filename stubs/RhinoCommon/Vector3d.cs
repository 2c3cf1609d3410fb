// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Vector3d and Vector3f: every member is plain, working math.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(Vector3f vector) : this(vector.X, vector.Y, vector.Z)
        {
        }

        /// <summary>
        /// X, Y and Z can be set only from inside this stub; RhinoCommon's Vector3d setters are
        /// public, so outside code can assign them there.
        /// </summary>
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        internal bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double Length => Math.Sqrt(SquareLength);
        public double SquareLength => X * X + Y * Y + Z * Z;

        // Scales to length 1; a zero vector is left alone and false returned.
        public bool Unitize()
        {
            double length = Length;
            if (!(length > 0) || double.IsInfinity(length)) return false;
            X /= length;
            Y /= length;
            Z /= length;
            return true;
        }

        public bool Reverse()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
            return true;
        }

        public bool IsTiny()
        {
            return Math.Abs(X) <= RhinoMath.ZeroTolerance && Math.Abs(Y) <= RhinoMath.ZeroTolerance && Math.Abs(Z) <= RhinoMath.ZeroTolerance;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d vector) => new Vector3d(-vector.X, -vector.Y, -vector.Z);
        public static Vector3d operator *(Vector3d vector, double t) => new Vector3d(vector.X * t, vector.Y * t, vector.Z * t);

        // Dot product.
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public override bool Equals(object obj) => obj is Vector3d other && X == other.X && Y == other.Y && Z == other.Z;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    // Single-precision vector, as Rhino stores mesh normals.
    public struct Vector3f
    {
        /// <summary>
        /// The constructor and X, Y and Z are internal in this stub, so code outside the assembly
        /// can neither make a Vector3f nor read it; in RhinoCommon they are public.
        /// </summary>
        internal Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal float X { get; }
        internal float Y { get; }
        internal float Z { get; }
    }
}
