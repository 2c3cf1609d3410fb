// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The curve members that the Brep model serves: a Brep edge's arcs and lines,
// and a curve moved across a face.
using System;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        public PolyCurve ToArcsAndLines(double tolerance, double angleTolerance, double minimumLength, double maximumLength) => throw new NotImplementedException();

        public Curve[] OffsetOnSurface(BrepFace face, double distance, double fittingTolerance) => throw new NotImplementedException();
    }
}
