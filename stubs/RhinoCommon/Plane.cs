// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Plane: every member is plain, working math.
using System;

namespace Rhino.Geometry
{
    public struct Plane
    {
        // X is xDirection made unit; Y is yDirection made perpendicular to X and unit; Z = X x Y.
        // Parallel or zero directions give zero axes, and so an invalid plane.
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            var x = xDirection;
            x.Unitize();
            var z = Vector3d.CrossProduct(x, yDirection);
            if (!z.Unitize()) z = Vector3d.Zero;
            var y = Vector3d.CrossProduct(z, x);
            y.Unitize();
            Origin = origin;
            XAxis = z.IsTiny() ? Vector3d.Zero : x;
            YAxis = y;
            ZAxis = z;
        }

        // Z is the unit normal; X is perpendicular to it, built from the world axis least aligned
        // with the normal, so a normal along world Z gives the world XY axes.
        public Plane(Point3d origin, Vector3d normal)
        {
            var z = normal;
            if (!z.Unitize())
            {
                this = new Plane(origin, Vector3d.Zero, Vector3d.Zero);
                return;
            }
            double ax = Math.Abs(z.X), ay = Math.Abs(z.Y), az = Math.Abs(z.Z);
            Vector3d helper = ax < ay && ax <= az ? Vector3d.XAxis : (ay <= az ? Vector3d.YAxis : Vector3d.ZAxis);
            var x = Vector3d.CrossProduct(helper, z);
            x.Unitize();
            var y = Vector3d.CrossProduct(z, x);
            y.Unitize();
            Origin = origin;
            XAxis = x;
            YAxis = y;
            ZAxis = z;
        }

        public Plane(Plane other)
        {
            this = other;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; private set; }
        public Vector3d YAxis { get; private set; }
        public Vector3d ZAxis { get; private set; }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        public static Plane Unset
        {
            get
            {
                var unset = new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
                return new Plane { Origin = Point3d.Unset, XAxis = unset, YAxis = unset, ZAxis = unset };
            }
        }

        // Valid when the origin and axes are set, the axes are unit, mutually perpendicular and
        // right-handed.
        public bool IsValid
        {
            get
            {
                if (!Origin.IsValid || !XAxis.IsValid || !YAxis.IsValid || !ZAxis.IsValid) return false;
                const double tolerance = RhinoMath.SqrtEpsilon;
                if (Math.Abs(XAxis.Length - 1) > tolerance || Math.Abs(YAxis.Length - 1) > tolerance || Math.Abs(ZAxis.Length - 1) > tolerance) return false;
                if (Math.Abs(XAxis * YAxis) > tolerance || Math.Abs(YAxis * ZAxis) > tolerance || Math.Abs(ZAxis * XAxis) > tolerance) return false;
                return Vector3d.CrossProduct(XAxis, YAxis) * ZAxis > 0;
            }
        }

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var offset = testPoint - Origin;
            s = offset * XAxis;
            t = offset * YAxis;
            return true;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            ClosestParameter(testPoint, out double s, out double t);
            return PointAt(s, t);
        }

        // Signed: positive on the side the Z axis points to.
        public double DistanceTo(Point3d testPoint) => (testPoint - Origin) * ZAxis;

        // The point's coordinates in this plane's frame (X, Y along the axes, Z above the plane).
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            var offset = ptSample - Origin;
            ptPlane = new Point3d(offset * XAxis, offset * YAxis, offset * ZAxis);
            return true;
        }

        public bool Translate(Vector3d delta)
        {
            if (!delta.IsValid) return false;
            Origin += delta;
            return true;
        }

        public override string ToString() => $"Origin={Origin} XAxis={XAxis}, YAxis={YAxis}, ZAxis={ZAxis}";
    }
}
