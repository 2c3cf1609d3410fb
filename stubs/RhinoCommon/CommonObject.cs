// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. CommonObject: IsValid throws NotImplementedException unless a subclass
// overrides it (Curve and Mesh do).
using System;

namespace Rhino.Runtime
{
    public abstract class CommonObject
    {
        public virtual bool IsValid => throw new NotImplementedException();
    }
}
