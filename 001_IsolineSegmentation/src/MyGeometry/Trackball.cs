/*
 * Handles one drag at a time. Click records the motion type, the start point and its place on a
 * virtual sphere. Drag updates only the end point, and GetMatrix turns the start-to-end pair into
 * a rotation, translation or uniform scale according to the type. End sets the type back to None,
 * after which GetMatrix returns the identity. Points are mapped with the factors from the latest
 * SetBounds.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// Turns a mouse drag into a transformation: rotation on a virtual sphere, pan, or scale.
    /// GetMatrix gives the transformation of the drag under way (the identity when there is none).
    /// </summary>
    public class Trackball
    {
        public enum MotionType { None, Rotation, Pan, Scale }

        private MotionType type = MotionType.None;
        private Vector2d stPt, edPt;
        private Vector3d stVec, edVec;
        private double w, h, adjustWidth, adjustHeight;

        public Trackball(double w, double h)
        {
            SetBounds(w, h);
        }

        public void SetBounds(double w, double h)
        {
            double b = 0.5 * Math.Min(w, h);
            this.w = w;
            this.h = h;
            adjustWidth = 1.0 / ((w - 1.0) * 0.5);
            adjustHeight = 1.0 / ((h - 1.0) * 0.5);
            // Each factor first maps pixels 0..w-1 to -1..1. Scaling by (w/2)/b, where b is half
            // the shorter side, gives both axes one scale, so the sphere is a circle of radius
            // min(w,h)/2. For w=401, h=201: adjustHeight=0.01 and adjustWidth≈0.00998, so pixel
            // x=0 maps to about -2.
            if (b > 0)
            {
                adjustWidth *= w * 0.5 / b;
                adjustHeight *= h * 0.5 / b;
            }
        }

        public void Click(Vector2d pt, MotionType type)
        {
            this.type = type;
            stPt = edPt = pt;
            stVec = edVec = MapToSphere(pt);
        }

        public void Drag(Vector2d pt)
        {
            edPt = pt;
            edVec = MapToSphere(pt);
        }

        public void End()
        {
            type = MotionType.None;
        }

        public Matrix4d GetMatrix()
        {
            switch (type)
            {
                case MotionType.Rotation:
                    {
                        Vector3d axis = stVec.Cross(edVec);
                        double len = axis.Length();
                        // Equal or opposite sphere points give no usable axis, so no rotation is
                        // applied.
                        if (len < 1e-10) return Matrix4d.IdentityMatrix();
                        // Atan2 of the cross length and the dot gives the angle between the two
                        // points, well conditioned even near 0.
                        double angle = Math.Atan2(len, stVec.Dot(edVec));
                        return Matrix4d.RotationMatrix(axis, angle);
                    }
                case MotionType.Pan:
                    {
                        Vector2d d = edPt - stPt;
                        // The pan uses the raw pixel offset with no scaling.
                        return Matrix4d.TranslationMatrix(new Vector3d(d.x, d.y, 0));
                    }
                case MotionType.Scale:
                    {
                        // Dragging up by the full window height scales by e² (about 7.39), the
                        // same distance down divides by it, and no vertical movement gives 1.
                        double s = Math.Exp((edPt.y - stPt.y) / Math.Max(h, 1) * 2);
                        Matrix4d m = Matrix4d.IdentityMatrix();
                        m[0, 0] = m[1, 1] = m[2, 2] = s;
                        return m;
                    }
                default:
                    return Matrix4d.IdentityMatrix();
            }
        }

        /// <summary>Window point (y up) onto the unit sphere centred on the view, or its rim outside it.</summary>
        private Vector3d MapToSphere(Vector2d pt)
        {
            double x = (pt.x - (w - 1.0) * 0.5) * adjustWidth;
            double y = (pt.y - (h - 1.0) * 0.5) * adjustHeight;
            double len2 = x * x + y * y;
            if (len2 > 1.0)
            {
                double norm = 1.0 / Math.Sqrt(len2);
                return new Vector3d(x * norm, y * norm, 0);
            }
            return new Vector3d(x, y, Math.Sqrt(1.0 - len2));
        }
    }
}
