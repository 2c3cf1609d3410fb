// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. Mesh and its lists: every member throws NotImplementedException for now (the
// Mesh() constructor aside), as do the GeometryBase members Mesh inherits. MeshFace and IndexPair
// are plain data.
using System;
using System.Collections.Generic;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class Mesh : GeometryBase
    {
        public Mesh()
        {
        }

        public MeshVertexList Vertices => throw new NotImplementedException();

        public MeshFaceList Faces => throw new NotImplementedException();

        public MeshVertexNormalList Normals => throw new NotImplementedException();

        public MeshFaceNormalList FaceNormals => throw new NotImplementedException();

        public MeshTopologyVertexList TopologyVertices => throw new NotImplementedException();

        public MeshTopologyEdgeList TopologyEdges => throw new NotImplementedException();

        public Mesh DuplicateMesh() => throw new NotImplementedException();

        // Merges coincident vertices where the faces meet at less than angleToleranceRadians.
        public void Weld(double angleToleranceRadians) => throw new NotImplementedException();

        // Removes unused vertices and degenerate faces.
        public bool Compact() => throw new NotImplementedException();

        // Returns the index of the face holding the closest point, or -1 when none is within
        // maximumDistance.
        public int ClosestPoint(Point3d testPoint, out Point3d pointOnMesh, out Vector3d normalAtPoint, double maximumDistance) => throw new NotImplementedException();

        // Triangulates the points as seen in plane; edges (may be null) are constraint polylines.
        public static Mesh CreateFromTessellation(IEnumerable<Point3d> points, IEnumerable<IEnumerable<Point3d>> edges, Plane plane, bool allowNewVertices) => throw new NotImplementedException();
    }

    // A face's vertex indices; a triangle repeats C as D.
    public struct MeshFace
    {
        internal MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public int A { get; }
        public int B { get; }
        public int C { get; }
        public int D { get; }

        public bool IsQuad => C != D;
    }

    public struct IndexPair
    {
        internal IndexPair(int i, int j)
        {
            I = i;
            J = j;
        }

        public int I { get; }
        public int J { get; }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList
    {
        internal MeshVertexList()
        {
        }

        // Returns the new vertex's index.
        public int Add(Point3d vertex) => throw new NotImplementedException();

        public Point3d Point3dAt(int index) => throw new NotImplementedException();
    }

    public class MeshFaceList
    {
        internal MeshFaceList()
        {
        }

        public MeshFace this[int index] => throw new NotImplementedException();

        // Each returns the new face's index.
        public int AddFace(int vertex1, int vertex2, int vertex3) => throw new NotImplementedException();

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => throw new NotImplementedException();
    }

    public class MeshVertexNormalList
    {
        internal MeshVertexNormalList()
        {
        }

        public bool ComputeNormals() => throw new NotImplementedException();
    }

    public class MeshFaceNormalList
    {
        internal MeshFaceNormalList()
        {
        }

        public Vector3f this[int index] => throw new NotImplementedException();

        public bool ComputeFaceNormals() => throw new NotImplementedException();
    }

    public class MeshTopologyVertexList
    {
        internal MeshTopologyVertexList()
        {
        }

        // The topology vertex that the mesh vertex belongs to (coincident vertices share one).
        public int TopologyVertexIndex(int vertexIndex) => throw new NotImplementedException();
    }

    public class MeshTopologyEdgeList
    {
        internal MeshTopologyEdgeList()
        {
        }

        public int Count => throw new NotImplementedException();

        public int[] GetConnectedFaces(int topologyEdgeIndex) => throw new NotImplementedException();

        public IndexPair GetTopologyVertices(int topologyEdgeIndex) => throw new NotImplementedException();
    }
}
