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

        // The curve laid into the face's plane and moved by distance to its left as seen from the
        // side the face's normal points to (into the face for an edge that runs along the face's
        // loop): each segment moves sideways, each vertex to where its moved segments meet.
        public Curve[] OffsetOnSurface(BrepFace face, double distance, double fittingTolerance)
        {
            var plane = face.Frame;
            var points = Vertices.Select(plane.ClosestPoint).ToList();
            int last = points.Count - 1;
            if (last < 1) return null;
            var sides = new Vector3d[last];
            for (int i = 0; i < last; i++)
            {
                sides[i] = Vector3d.CrossProduct(plane.ZAxis, points[i + 1] - points[i]);
                sides[i].Unitize();
            }
            var moved = new Point3d[points.Count];
            for (int i = 0; i <= last; i++)
            {
                Vector3d before = sides[i > 0 ? i - 1 : IsClosed ? last - 1 : 0], after = sides[i < last ? i : IsClosed ? 0 : last - 1];
                double turn = 1 + before * after;
                moved[i] = points[i] + (turn > RhinoMath.SqrtEpsilon ? (before + after) * (distance / turn) : before * distance);
            }
            return new Curve[] { new PolylineCurve(moved) };
        }
    }
}
