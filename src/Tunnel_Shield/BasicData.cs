using Rhino.Geometry;

namespace BrireMex.Tunnel_Shield
{
    /// <summary>
    /// The ring's basic data. Width is the ring's width along its axis, in mm.
    /// </summary>
    public class Basic
    {
        public Plane BasePlane { get; private set; } = Plane.WorldXY;
        public int Width { get; private set; } = 1500;
        internal Basic() { }
    }
}
