namespace MyGeometry
{
    /// <summary>An origin and three axes; converts points between world and local coordinates.</summary>
    public class CoordinateFrame
    {
        public Vector3d o, x, y, z;

        public CoordinateFrame(Vector3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            this.o = o; this.x = x; this.y = y; this.z = z;
        }

        /// <summary>The coordinates of p along the frame's axes, measured from its origin.</summary>
        public Vector3d GetPointLocalCoord(Vector3d p)
        {
            Vector3d d = p - o;
            return new Vector3d(d.Dot(x), d.Dot(y), d.Dot(z));
        }
    }
}
