using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Linq;

namespace BrireMex.Tunnel_Shield
{
    /// <summary>
    /// The bolt holes and hand holes, one branch a hole: bolt i = 1..Count on path {i - 1}.
    /// </summary>
    public static class MakeHoles
    {
        /// <summary>
        /// The bolt hole circles on the front face; gives out each hole's radial direction, its axis
        /// through the ring's width and the inner face's points on the front and back faces.
        /// </summary>
        public static GH_Structure<GH_Curve> GetVectorsAndAxis(Basic basic, Segment segment, Holes holes, Parts parts,
            out GH_Structure<GH_Vector> vectors, out GH_Structure<GH_Curve> axis,
            out GH_Structure<GH_Point> centerEdgePoints, out GH_Structure<GH_Point> endEdgePoints)
        {
            var circles = new GH_Structure<GH_Curve>();
            vectors = new GH_Structure<GH_Vector>();
            axis = new GH_Structure<GH_Curve>();
            centerEdgePoints = new GH_Structure<GH_Point>();
            endEdgePoints = new GH_Structure<GH_Point>();
            Plane plane = basic.BasePlane;
            double radius = basic.InnerRadius + holes.BoltDistance, r = holes.BoltDiameter / 2;
            for (int i = 1; i <= parts.Count; i++)
            {
                // The turns are about world Z, so the crown point is turned in world XY and its angle carried onto the plane.
                var place = new Point3d(0, radius, 0);
                place.Transform(parts.BoltHoleDegrees[i]);
                double angle = Math.Atan2(-place.X, place.Y);
                var path = new GH_Path(i - 1);
                Point3d centre = ToJoints.At(basic, radius, angle, 0);
                var circle = new Plane(centre, plane.XAxis, plane.YAxis);
                circles.Append(new GH_Curve(new PolylineCurve(Enumerable.Range(0, 33)
                    .Select(k => circle.PointAt(r * Math.Cos(k % 32 * Math.PI / 16), r * Math.Sin(k % 32 * Math.PI / 16))))), path);
                vectors.Append(new GH_Vector(ToJoints.At(basic, 1, angle, 0) - plane.Origin), path);
                axis.Append(new GH_Curve(new LineCurve(centre, ToJoints.At(basic, radius, angle, basic.Width))), path);
                centerEdgePoints.Append(new GH_Point(ToJoints.At(basic, basic.InnerRadius, angle, 0)), path);
                endEdgePoints.Append(new GH_Point(ToJoints.At(basic, basic.InnerRadius, angle, basic.Width)), path);
            }
            return circles;
        }

        /// <summary>
        /// The four corners of each hand hole's opening on the inner face, centred on the hole's
        /// angle and running HandholeLength from the front face.
        /// </summary>
        public static GH_Structure<GH_Point> GetEdgePtsOfHandholes(Basic basic, Holes holes, GH_Structure<GH_Curve> circles,
            GH_Structure<GH_Vector> vectors, GH_Structure<GH_Curve> axis, GH_Structure<GH_Point> centerEdgePoints)
        {
            var corners = new GH_Structure<GH_Point>();
            Plane plane = basic.BasePlane;
            double half = holes.HandholeWidth / 2 / basic.InnerRadius;
            Vector3d along = plane.ZAxis * holes.HandholeLength;
            foreach (GH_Path path in centerEdgePoints.Paths)
            {
                Point3d right = centerEdgePoints.get_DataList(path)[0].Value, left = right;
                right.Transform(Transform.Rotation(-half, plane.ZAxis, plane.Origin));
                left.Transform(Transform.Rotation(half, plane.ZAxis, plane.Origin));
                corners.AppendRange(new[] { right, left, left + along, right + along }.Select(p => new GH_Point(p)), path);
            }
            return corners;
        }

        /// <summary>
        /// Each hand hole's pocket: its opening taken HandholeDepth along the hole's radial direction.
        /// </summary>
        public static GH_Structure<GH_Brep> GetProfileOfHandholes(Holes holes, GH_Structure<GH_Point> handholes,
            GH_Structure<GH_Vector> vectors, GH_Structure<GH_Curve> circles)
        {
            var pockets = new GH_Structure<GH_Brep>();
            foreach (GH_Path path in handholes.Paths)
            {
                Vector3d depth = vectors.get_DataList(path)[0].Value * holes.HandholeDepth;
                var corners = handholes.get_DataList(path).Select(p => p.Value).ToList();
                var mesh = new Mesh();
                foreach (Point3d corner in corners) mesh.Vertices.Add(corner);
                foreach (Point3d corner in corners) mesh.Vertices.Add(corner + depth);
                mesh.Faces.AddFace(0, 3, 2, 1);
                mesh.Faces.AddFace(4, 5, 6, 7);
                for (int k = 0; k < 4; k++) mesh.Faces.AddFace(k, (k + 1) % 4, (k + 1) % 4 + 4, k + 4);
                pockets.Append(new GH_Brep(Brep.CreateFromMesh(mesh, true)), path);
            }
            return pockets;
        }
    }
}
