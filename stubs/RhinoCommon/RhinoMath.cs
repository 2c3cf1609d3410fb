// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. RhinoMath: ToRadians is plain math; the constants are internal helpers.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        // Rhino's marker for "no value".
        internal const double UnsetValue = -1.23432101234321e+308;
        // 2^-32: below this a length or component counts as zero.
        internal const double ZeroTolerance = 2.3283064365386963e-10;
        internal const double SqrtEpsilon = 1.490116119385e-8;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}
