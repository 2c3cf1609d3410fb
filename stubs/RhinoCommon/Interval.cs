// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Interval: every member is plain, working math.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    // A parameter range from T0 to T1; T1 may be smaller than T0 (a decreasing interval).
    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; }
        public double T1 { get; }

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);

        // Signed: negative for a decreasing interval.
        public double Length => T1 - T0;

        // Maps a normalized parameter (0 at T0, 1 at T1) into the interval.
        public double ParameterAt(double normalizedParameter) => (1 - normalizedParameter) * T0 + normalizedParameter * T1;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
    }
}
