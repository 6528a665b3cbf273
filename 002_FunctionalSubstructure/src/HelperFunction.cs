/*
 * Static 2D/3D geometry helpers. They convert between PointF and Vector2d, measure point-to-line
 * and point-to-segment distances, and intersect two LineSegment lines in homogeneous coordinates.
 * They also build a reflection matrix from a plane normal, which the mirror-point and
 * mirror-vector helpers both call. None of them keep state.
 */
using System;

namespace FunctionalSubstructure{
    public class HelperFunction{
        /// <summary>
        /// Casting to float drops precision beyond single precision.
        /// </summary>
        public static System.Drawing.PointF Vector2PointF(MyGeometry.Vector2d v){
            return new System.Drawing.PointF((float)v.x, (float)v.y);
        }
        public static MyGeometry.Vector2d PointF2Vecter2d(System.Drawing.PointF p){
            return new MyGeometry.Vector2d((double)p.X, (double)p.Y);
        }
        /// <summary>
        /// Gives the perpendicular distance to the infinite line through u and v: it removes the
        /// part of p-u along the unit direction, and the length of what is left is the distance.
        /// </summary>
        public static double Distance2Line(MyGeometry.Vector2d p, MyGeometry.Vector2d u, MyGeometry.Vector2d v){
            MyGeometry.Vector2d dir = (v - u).Normalize();
            MyGeometry.Vector2d vec = p - u;
            MyGeometry.Vector2d ap = vec - vec.Dot(dir) * dir;
            return ap.Length();
        }

        public static double Distance2LineSegment(MyGeometry.Vector2d p, MyGeometry.Vector2d u, MyGeometry.Vector2d v){
            // This is true only when the foot of the perpendicular lies between u and v. Example:
            // u=(0,0), v=(2,0), p=(3,1) gives (1,1)·(-2,0)=-2, so the result is the nearer
            // endpoint distance, sqrt 2.
            bool proj = (p - u).Dot(v - u) >= 0 && (p - v).Dot(u - v) >= 0;
            if (!proj)
                return Math.Min((p - u).Length(), (p - v).Length());

            MyGeometry.Vector2d dir = (v - u).Normalize();
            MyGeometry.Vector2d vec = p - u;
            MyGeometry.Vector2d ap = vec - vec.Dot(dir) * dir;
            return ap.Length();
        }

        public static double Distance2LineSegment(MyGeometry.Vector3d p, MyGeometry.Vector3d u, MyGeometry.Vector3d v, out double r){
            bool proj = (p - u).Dot(v - u) >= 0 && (p - v).Dot(u - v) >= 0;
            MyGeometry.Vector3d dir = (v - u).Normalize();
            MyGeometry.Vector3d vec = p - u;
            double dot = vec.Dot(dir);
            // r is the projection parameter, 0 at u and 1 at v, and is set even when the foot
            // falls outside the segment.
            r = dot / (v - u).Length();
            if (!proj)
                return Math.Min(vec.Length(), (p - v).Length());

            MyGeometry.Vector3d ap = vec - dot * dir;
            return ap.Length();
        }

        /// <summary>
        /// There is no endpoint test here, so this returns the infinite-line distance, and
        /// projectionRatio may be below 0 or above 1.
        /// </summary>
        public static double Distance2LineSegment(MyGeometry.Vector2d p, MyGeometry.Vector2d u, MyGeometry.Vector2d v, out double projectionRatio){
            MyGeometry.Vector2d dir = (v - u).Normalize();
            MyGeometry.Vector2d vec = p - u;
            double dot = vec.Dot(dir);
            projectionRatio = dot / (v - u).Length();
            MyGeometry.Vector2d ap = vec - dot * dir;
            return ap.Length();
        }

        public static MyGeometry.Vector2d FindLinesIntersectPoint(LineSegment l1, LineSegment l2){
            MyGeometry.Vector3d u1 = new MyGeometry.Vector3d(l1.u.pos, 1);
            MyGeometry.Vector3d v1 = new MyGeometry.Vector3d(l1.v.pos, 1);
            MyGeometry.Vector3d u2 = new MyGeometry.Vector3d(l2.u.pos, 1);
            MyGeometry.Vector3d v2 = new MyGeometry.Vector3d(l2.v.pos, 1);
            MyGeometry.Vector3d pt;
            // With w=1, the cross product of two points is their line, and the cross product of
            // two lines is their intersection. Parallel lines give a zero third component.
            MyGeometry.Vector3d tmp = u1.Cross(v1);
            tmp = tmp.Cross(u2.Cross(v2));
            pt = tmp.HomogenousNormalize();
            return pt.ToVector2d();
        }

        public static MyGeometry.Matrix4d ReflectionalMatrix(MyGeometry.Vector3d plane_normal){
            MyGeometry.Vector3d n1 = plane_normal;
            //the perpendicular to z is y, so we randomly pick one vector on the z=0 plane
            MyGeometry.Vector3d n2;
            // A normal along z has no x/y part to rotate, so the x axis stands in as the second
            // frame axis.
            if (n1.x == 0 && n1.y == 0)
                n2 = new MyGeometry.Vector3d(1, 0, 0);
            else
                n2 = new MyGeometry.Vector3d(-n1.y, n1.x, 0).Normalize();
            MyGeometry.Vector3d n3 = n1.Cross(n2).Normalize();
            MyGeometry.Matrix3d R = new MyGeometry.Matrix3d(n1, n2, n3).Transpose();
            MyGeometry.Matrix3d Rinv = R.Inverse();
            MyGeometry.Matrix4d T = new MyGeometry.Matrix4d(R); //the input rotation is row major
            MyGeometry.Matrix4d Tinv = new MyGeometry.Matrix4d(Rinv);
            MyGeometry.Matrix4d S = MyGeometry.Matrix4d.IdentityMatrix();
            S[0, 0] = -1; //scale the n1 axis by -1
            // This rotates into the frame whose first axis is n1, negates that axis and rotates
            // back, reflecting across the plane through the origin.
            return Tinv * S * T;
        }

        public static MyGeometry.Vector3d GetMirrorSymmetryPoint(MyGeometry.Vector3d pt, MyGeometry.Vector3d normal, MyGeometry.Vector3d center){
            MyGeometry.Matrix4d T = ReflectionalMatrix(normal);
            // w=0 discards any translation in T. Subtracting and re-adding center makes the mirror
            // plane pass through center.
            return center + (T * new MyGeometry.Vector4d(pt - center, 0)).XYZ();
        }
        public static MyGeometry.Vector3d GetMirrorSymmetryVector(MyGeometry.Vector3d vec, MyGeometry.Vector3d normal){
            MyGeometry.Matrix4d T = ReflectionalMatrix(normal);
            return (T * new MyGeometry.Vector4d(vec, 0)).XYZ();
        }
    }
}
