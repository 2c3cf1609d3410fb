using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrireMex.Tunnel_Shield
{
    /// <summary>
    /// Builds each segment as a closed quad mesh lofted from the inner face through the joint
    /// levels to the outer face, turned into a Brep. Angles run counter-clockwise from the base
    /// plane's Y axis (the crown).
    /// </summary>
    public static class ToJoints
    {
        private static readonly double Step = RhinoMath.ToRadians(2);

        public static GH_Structure<GH_Brep> CreateSegments(Basic basic, Segment segment, Joint joint)
        {
            ShieldSegments.TestData(joint.RadialOffset.Sum(), basic.Thickness);
            SegmentsData.TestData(segment.Degrees.ToList());

            var breps = new GH_Structure<GH_Brep>();
            int key = segment.IDs[0][0];
            for (int g = 0; g < 3; g++)
                for (int k = 0; k < segment.IDs[g].Count; k++)
                {
                    int id = segment.IDs[g][k];
                    double end = segment.SplitRadians[g][k];
                    double start = end - RhinoMath.ToRadians(segment.Degrees[id]);
                    // The joints meeting K move towards its centre: K's start and L2's end counter-clockwise, K's end and L1's start clockwise.
                    int startTilt = id == key ? 1 : g == 1 && k == 0 ? -1 : 0;
                    int endTilt = id == key ? -1 : g == 1 && k == 1 ? 1 : 0;
                    breps.Append(new GH_Brep(Brep.CreateFromMesh(SegmentMesh(basic, segment, joint, start, end, startTilt, endTilt), true)), new GH_Path(g));
                }
            return breps;
        }

        /// <summary>The point at radius r, angle and height z of the ring, on the base plane.</summary>
        internal static Point3d At(Basic basic, double r, double angle, double z) =>
            basic.BasePlane.PointAt(-r * Math.Sin(angle), r * Math.Cos(angle), z);

        /// <summary>
        /// Each level is a grid of 3 heights (front face, Segment.Width or mid-width, back face)
        /// by columns along the ring; inner and outer grids are the caps, the grid borders are lofted.
        /// </summary>
        private static Mesh SegmentMesh(Basic basic, Segment segment, Joint joint, double start, double end, int startTilt, int endTilt)
        {
            int levels = joint.RadialOffset.Count, last = levels - 1;
            int columns = Math.Max(2, (int)Math.Ceiling((end - start) / Step));
            double width = basic.Width, keyWidth = segment.Width, tan = Math.Tan(segment.KeyJointRadians);
            double radius = basic.InnerRadius;
            var mesh = new Mesh();
            var index = new int[levels, 3, columns + 1];
            for (int i = 0; i < levels; i++)
            {
                radius += joint.RadialOffset[i];
                double a = joint.AxialOffset[i], c = joint.CircOffset[i] / radius;
                double[] zs = { a, keyWidth > a && keyWidth < width - a ? keyWidth : width / 2, width - a };
                for (int s = 0; s < 3; s++)
                {
                    double shift = Math.Max(0, keyWidth - zs[s]) * tan / radius;
                    double t0 = start + c + startTilt * shift, t1 = end - c + endTilt * shift;
                    for (int j = 0; j <= columns; j++)
                        if (s != 1 || j == 0 || j == columns || i == 0 || i == last)
                            index[i, s, j] = mesh.Vertices.Add(At(basic, radius, t0 + (t1 - t0) * j / columns, zs[s]));
                }
            }
            for (int s = 0; s < 2; s++)
                for (int j = 0; j < columns; j++)
                {
                    mesh.Faces.AddFace(index[0, s, j], index[0, s + 1, j], index[0, s + 1, j + 1], index[0, s, j + 1]);
                    mesh.Faces.AddFace(index[last, s, j], index[last, s, j + 1], index[last, s + 1, j + 1], index[last, s + 1, j]);
                }
            // The border of a grid, walked so the lofted faces face outwards: front, end joint, back, start joint.
            var border = new List<(int s, int j)>();
            for (int j = 0; j < columns; j++) border.Add((0, j));
            border.Add((0, columns));
            border.Add((1, columns));
            for (int j = columns; j > 0; j--) border.Add((2, j));
            border.Add((2, 0));
            border.Add((1, 0));
            for (int i = 0; i < last; i++)
                for (int n = 0; n < border.Count; n++)
                {
                    var p = border[n];
                    var q = border[(n + 1) % border.Count];
                    mesh.Faces.AddFace(index[i, p.s, p.j], index[i, q.s, q.j], index[i + 1, q.s, q.j], index[i + 1, p.s, p.j]);
                }
            return mesh;
        }
    }
}
