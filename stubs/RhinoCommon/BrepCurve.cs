// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. The curve members that the Brep model serves: a Brep edge's arcs and lines,
// and a curve moved across a face. Both work.
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        // The polyline's segments, each a line.
        public PolyCurve ToArcsAndLines(double tolerance, double angleTolerance, double minimumLength, double maximumLength) =>
            new PolyCurve(Vertices.Skip(1).Select((end, i) => new LineCurve(Vertices[i], end)));

        // The curve laid into the face's plane and offset there to its left as seen from the side the
        // face's normal points to (into the face for an edge that runs along the face's loop).
        public Curve[] OffsetOnSurface(BrepFace face, double distance, double fittingTolerance) =>
            ProjectToPlane(this, face.Frame).Offset(face.Frame, -distance, fittingTolerance, CurveOffsetCornerStyle.Round);
    }
}
