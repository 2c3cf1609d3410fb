// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. GeometryBase's members are virtual and throw NotImplementedException unless a
// subclass overrides them (Curve does). Point and InstanceReferenceGeometry are plain data holders;
// Hatch has no members of its own.
using System;
using Rhino.Runtime;

namespace Rhino.Geometry
{
    public abstract class GeometryBase : CommonObject
    {
        public virtual BoundingBox GetBoundingBox(bool accurate) => throw new NotImplementedException();

        // The world-aligned box of the geometry after applying xform (the geometry is unchanged).
        public virtual BoundingBox GetBoundingBox(Transform xform) => throw new NotImplementedException();

        // The box of the geometry in plane's coordinates.
        public virtual BoundingBox GetBoundingBox(Plane plane) => throw new NotImplementedException();

        public virtual bool Transform(Transform xform) => throw new NotImplementedException();

        public virtual GeometryBase Duplicate() => throw new NotImplementedException();
    }

    public class Point : GeometryBase
    {
        internal Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; }
    }

    public class Hatch : GeometryBase
    {
        internal Hatch()
        {
        }
    }

    // A block instance: the definition it places and the transform that places it.
    public class InstanceReferenceGeometry : GeometryBase
    {
        internal InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
        {
            ParentIdefId = instanceDefinitionId;
            Xform = transform;
        }

        public Guid ParentIdefId { get; }
        public Transform Xform { get; }
    }
}
