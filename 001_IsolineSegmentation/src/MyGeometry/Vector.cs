/*
 * Defines vector value types of two, three and four doubles with component-wise arithmetic, dot
 * products and indexers that let code loop over components by number. Vector2d and Vector3d add
 * cross products, normalization and component-wise Min and Max. Vector3d converts to and from
 * Vector2d and builds a Matrix3d. Only Vector2d defines == and its own hashing; the other two
 * compare only through ValueType's default Equals.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// A 2D vector of doubles; a value type, so default(Vector2d) is the zero vector.
    /// </summary>
    public struct Vector2d
    {
        public double x, y;

        public Vector2d(double x, double y) { this.x = x; this.y = y; }
        /// <summary>
        /// Reads two consecutive entries, so in a flat x,y,x,y array point k starts at index 2k.
        /// </summary>
        public Vector2d(double[] arr, int index) { x = arr[index]; y = arr[index + 1]; }

        public double this[int index]
        {
            // Every index other than 0 reads and writes y, with no range check.
            get { return index == 0 ? x : y; }
            set { if (index == 0) x = value; else y = value; }
        }

        public double Length() { return Math.Sqrt(x * x + y * y); }
        public double Dot(Vector2d v) { return x * v.x + y * v.y; }
        /// <summary>
        /// Gives the z of the 3D cross product, positive when v turns counterclockwise from this:
        /// (1,0)×(0,1)=1.
        /// </summary>
        public double Cross(Vector2d v) { return x * v.y - y * v.x; }
        /// <summary>
        /// A zero vector divides by 0 and yields NaN components.
        /// </summary>
        public Vector2d Normalize() { return this / Length(); }
        public static Vector2d Max(Vector2d a, Vector2d b) { return new Vector2d(Math.Max(a.x, b.x), Math.Max(a.y, b.y)); }
        public static Vector2d Min(Vector2d a, Vector2d b) { return new Vector2d(Math.Min(a.x, b.x), Math.Min(a.y, b.y)); }

        public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.x + b.x, a.y + b.y); }
        public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.x - b.x, a.y - b.y); }
        public static Vector2d operator -(Vector2d a) { return new Vector2d(-a.x, -a.y); }
        public static Vector2d operator *(Vector2d a, double s) { return new Vector2d(a.x * s, a.y * s); }
        public static Vector2d operator *(double s, Vector2d a) { return new Vector2d(a.x * s, a.y * s); }
        public static Vector2d operator /(Vector2d a, double s) { return new Vector2d(a.x / s, a.y / s); }
        /// <summary>
        /// Exact floating-point comparison. A vector with a NaN component is never equal to
        /// anything, itself included.
        /// </summary>
        public static bool operator ==(Vector2d a, Vector2d b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2d a, Vector2d b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector2d && this == (Vector2d)obj; }
        /// <summary>
        /// Multiplying y's hash by 31 makes swapped components usually hash differently, e.g. (1,2)
        /// and (2,1).
        /// </summary>
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() * 31); }
        public override string ToString() { return x + " " + y; }
    }

    /// <summary>
    /// A 3D vector of doubles; a value type, so default(Vector3d) is the zero vector.
    /// </summary>
    public struct Vector3d
    {
        public double x, y, z;

        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        /// <summary>
        /// Places the 2D point in the plane z=0. The (v, z) overload with z=1 gives a homogeneous
        /// point.
        /// </summary>
        public Vector3d(Vector2d v) { x = v.x; y = v.y; z = 0; }
        public Vector3d(Vector2d v, double z) { x = v.x; y = v.y; this.z = z; }
        /// <summary>
        /// Reads three consecutive entries, so point k of a flat xyz array starts at 3k, as
        /// PritaroGeodesic reads VertexPos.
        /// </summary>
        public Vector3d(double[] arr, int index) { x = arr[index]; y = arr[index + 1]; z = arr[index + 2]; }

        public double this[int index]
        {
            // Indices other than 0 and 1 all map to z.
            get { return index == 0 ? x : (index == 1 ? y : z); }
            set { if (index == 0) x = value; else if (index == 1) y = value; else z = value; }
        }

        public double Length() { return Math.Sqrt(x * x + y * y + z * z); }
        public double Dot(Vector3d v) { return x * v.x + y * v.y + z * v.z; }
        /// <summary>
        /// Right-handed: (1,0,0)×(0,1,0)=(0,0,1).
        /// </summary>
        public Vector3d Cross(Vector3d v) { return new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x); }
        public Vector3d Normalize() { return this / Length(); }
        /// <summary>The outer product this * v^T: entry [i, j] is this[i] * v[j].</summary>
        public Matrix3d OuterCross(Vector3d v)
        {
            // Example: (1,2,3) with (1,0,0) gives a matrix whose first column is 1,2,3 and whose
            // other entries are 0.
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = this[i] * v[j];
            return m;
        }
        /// <summary>Divides by z, taking a homogeneous 2D point to z = 1.</summary>
        public Vector3d HomogenousNormalize() { return new Vector3d(x / z, y / z, 1); }
        /// <summary>
        /// Drops z without dividing by it, so homogeneous points should go through
        /// HomogenousNormalize first.
        /// </summary>
        public Vector2d ToVector2d() { return new Vector2d(x, y); }
        /// <summary>
        /// Max((1,5,2),(3,0,2)) is (3,5,2). Min and Max together give the corners of a bounding
        /// box.
        /// </summary>
        public static Vector3d Max(Vector3d a, Vector3d b) { return new Vector3d(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
        public static Vector3d Min(Vector3d a, Vector3d b) { return new Vector3d(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.x, -a.y, -a.z); }
        public static Vector3d operator *(Vector3d a, double s) { return new Vector3d(a.x * s, a.y * s, a.z * s); }
        public static Vector3d operator *(double s, Vector3d a) { return new Vector3d(a.x * s, a.y * s, a.z * s); }
        public static Vector3d operator /(Vector3d a, double s) { return new Vector3d(a.x / s, a.y / s, a.z / s); }
        public override string ToString() { return x + " " + y + " " + z; }
    }

    /// <summary>
    /// A homogeneous 4D vector of doubles.
    /// </summary>
    public struct Vector4d
    {
        public double x, y, z, w;

        public Vector4d(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public Vector4d(Vector3d v, double w) { x = v.x; y = v.y; z = v.z; this.w = w; }

        public double this[int index]
        {
            // Indices beyond 2 all map to w.
            get { return index == 0 ? x : (index == 1 ? y : (index == 2 ? z : w)); }
            set { if (index == 0) x = value; else if (index == 1) y = value; else if (index == 2) z = value; else w = value; }
        }

        /// <summary>
        /// Drops w without dividing by it.
        /// </summary>
        public Vector3d XYZ() { return new Vector3d(x, y, z); }
        /// <summary>
        /// The length includes w, so for a point (x,y,z,1) it is sqrt(|xyz|²+1), not the 3D length.
        /// </summary>
        public double Length() { return Math.Sqrt(x * x + y * y + z * z + w * w); }
        public double Dot(Vector4d v) { return x * v.x + y * v.y + z * v.z + w * v.w; }

        public static Vector4d operator +(Vector4d a, Vector4d b) { return new Vector4d(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
        public static Vector4d operator -(Vector4d a, Vector4d b) { return new Vector4d(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
        public static Vector4d operator *(Vector4d a, double s) { return new Vector4d(a.x * s, a.y * s, a.z * s, a.w * s); }
        public override string ToString() { return x + " " + y + " " + z + " " + w; }
    }
}
