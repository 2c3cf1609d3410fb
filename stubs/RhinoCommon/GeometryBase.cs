// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. GeometryBase's members are virtual and throw NotImplementedException where a
// subclass does not override them (Curve, Mesh, Brep, Surface, Point and Hatch override the ones
// their callers use).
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
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; private set; }

        public override bool Transform(Transform xform)
        {
            Location = xform.TransformPoint(Location);
            return true;
        }

        public override GeometryBase Duplicate() => new Point(Location);
    }

    // The region inside a closed planar boundary curve; pattern, rotation and scale are not kept.
    public class Hatch : GeometryBase
    {
        private readonly Curve boundary;

        private Hatch(Curve boundary)
        {
            this.boundary = boundary;
        }

        // One hatch for a closed planar curve (within tolerance), none for any other curve.
        public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            if (curve == null || !curve.IsClosed || !AreaMassProperties.IsPlanar(curve.Vertices, tolerance)) return new Hatch[0];
            return new[] { new Hatch((Curve)curve.Duplicate()) };
        }

        public override BoundingBox GetBoundingBox(bool accurate) => boundary.GetBoundingBox(accurate);
    }

    // A block instance: the definition it places and the transform that places it.
    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
        {
            ParentIdefId = instanceDefinitionId;
            Xform = transform;
        }

        public Guid ParentIdefId { get; }
        public Transform Xform { get; private set; }

        // The given transform is applied after the instance's own.
        public override bool Transform(Transform xform)
        {
            Xform = xform * Xform;
            return true;
        }

        public override GeometryBase Duplicate() => new InstanceReferenceGeometry(ParentIdefId, Xform);
    }
}
