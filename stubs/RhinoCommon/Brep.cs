// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Brep, its faces and edges, and their lists: every member declared here throws
// NotImplementedException for now, as do the GeometryBase members Brep inherits and the Surface
// members BrepFace inherits. BrepEdge, a Curve, has the working members of the curve model.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class Brep : GeometryBase
    {
        internal Brep()
        {
        }

        public BrepFaceList Faces => throw new NotImplementedException();

        public BrepEdgeList Edges => throw new NotImplementedException();

        public Brep DuplicateBrep() => throw new NotImplementedException();

        public double GetArea() => throw new NotImplementedException();

        public Brep[] Split(IEnumerable<Curve> splitters, double intersectionTolerance) => throw new NotImplementedException();
    }

    // A face is a surface: its members come from Surface.
    public class BrepFace : Surface
    {
        internal BrepFace()
        {
        }
    }

    // An edge is a curve in the plain curve model (see Curve.cs).
    public class BrepEdge : Curve
    {
        internal BrepEdge(IEnumerable<Point3d> vertices) : base(vertices)
        {
        }

        public int[] AdjacentFaces() => throw new NotImplementedException();
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        internal BrepFaceList()
        {
        }

        public int Count => throw new NotImplementedException();

        public BrepFace this[int index] => throw new NotImplementedException();

        public IEnumerator<BrepFace> GetEnumerator() => throw new NotImplementedException();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        internal BrepEdgeList()
        {
        }

        public IEnumerator<BrepEdge> GetEnumerator() => throw new NotImplementedException();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
