/*
 * Turns drags on 3D handles into transforms. A translation handle is a segment from its center
 * along an axis, and a rotation handle is a ring of points around an axis. Each handle builds a
 * matrix from its start and end points. RigidTransMetaphor shifts the centers of a group of
 * handles by one offset from their old positions, and TranslateUpdate then moves each handle's
 * start to its new center and rebuilds its points.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace FunctionalSubstructure
{
    public class Metaphor
    {
        public int type=0;//{0: translation, 1: rotation}
        public bool visible = true;
        public Point3 center = null;
        public Vector3d axis;
        public Vector3d[] points = null;
        public Vector2d screendir;
        /// <summary>
        /// While start or end is null, both subclasses return the identity; ReleaseMetaphorPoints
        /// clears both.
        /// </summary>
        public Point3 start;
        public Point3 end;

        public Metaphor() { }

        public void ReleaseMetaphorPoints()
        {
            start = end = null;
        }
        public virtual Transform GetTransformation()
        {
            return default(Transform);
        }
    }

    public class RotationMetaphor:Metaphor
    {
        public double radius = 0;
        public RotationMetaphor(Vector3d c, Vector3d axis, double radius, int num)
	    {
            type = 1;
            this.center = new Point3(c);
            this.axis = axis;
            this.radius = radius;
            points=new Vector3d[num];
            Compute();
	    }

        public override Transform GetTransformation()
        {
            TransformStyle ts = TransformStyle.Rotation;
            if (start == null || end == null)
            {
                return new Transform(Matrix4d.IdentityMatrix(), ts);
            }
            else
            {
                // The rotation axis comes from the two drag directions about the center, not from
                // this handle's axis.
                Vector3d dir0 = (start.pos - center.pos);
                Vector3d dir1 = (end.pos - center.pos);
                Vector3d raxis = dir0.Cross(dir1);
                // Parallel directions give a near-zero cross product and no usable axis, so
                // nothing rotates.
                if (double.IsNaN(raxis.x) || raxis.Length() < 0.00000001)
                {
                    return new Transform(Matrix4d.IdentityMatrix(), ts);
                }
                else
                {
                    raxis = raxis.Normalize();
                    double angle = (dir0.Normalize()).Dot((dir1.Normalize()));
                    // Rounding can push the dot of two unit vectors just past ±1, where Math.Acos
                    // returns NaN.
                    if (angle < -1) angle = -1;
                    else if (angle > 1) angle = 1;
                    Matrix4d tranf = Matrix4d.RotationMatrix(raxis, Math.Acos(angle));
                    return new Transform(tranf, ts);
                }
            }
        }
        public void	Compute()
	    {
		    // Starts from a vector perpendicular to the axis in the xy-plane; for an axis along z
		    // that vector is zero, so the x direction is used instead.
		    Vector3d	dir = new Vector3d (-axis.y, axis.x, 0 );
		    dir = dir.Normalize();

            if (axis.x == 0 && axis.y == 0)
            {
                dir = new Vector3d(1, 0, 0);
            }
		    int	numsegs = points.Length;
		    // Evenly spaced: with four points they sit at 0, 90, 180 and 270 degrees around the
		    // axis, each radius away from the center.
		    double	ang = 2*Math.PI /(double) numsegs;

		    for ( int i = 0; i < numsegs; i++ )
		    {
		        double cur_angle = i*ang;
		        Matrix4d	trans= Matrix4d.RotationMatrix(this.axis, cur_angle);
                Matrix3d rot = trans.ToMatrix3d();

		        Vector3d	dir2 =  rot*dir;
		        points[i] = this.center.pos + dir2*radius ;
		    }
	    }
    }

    public class TranslationMetaphor : Metaphor
    {

        public double length = 0;
        public TranslationMetaphor(Vector3d c, Vector3d axis,double length)
        {
            type = 0; 
            this.length = length;
            this.center = new Point3(c);
            this.axis = axis;
            points = new Vector3d[2];
            points[0] = c;
            // start begins at a copy of c, so the translation is end minus the handle's center.
            points[1] = c + axis * length;
            start = new Point3(c);
        }

        public override Transform GetTransformation()
        {
            TransformStyle ts=TransformStyle.Translation;
           
            if (start == null || end == null)
            {
                return new Transform(Matrix4d.IdentityMatrix(),ts);
            }
            else
                return new Transform(Matrix4d.TranslationMatrix(end.pos-start.pos), ts);
        }
        /// <summary>
        /// Rebuilds the segment from the center's current position after the center has moved.
        /// </summary>
        public void Update()
        {
            points[0] = this.center.pos;
            points[1] = this.center.pos + axis * length;
        }
    }

    public class RigidTransMetaphor
    {
        public Point3 center = null;
        public List<TranslationMetaphor> transmetaphors = new List<TranslationMetaphor>();
        public List<RotationMetaphor> rotatmetaphors = new List<RotationMetaphor>();
        public RigidTransMetaphor(Vector3d center)
        {
            this.center = new Point3(center);
        }

        public void AddMetaphor(TranslationMetaphor mtphor)
        {
            transmetaphors.Add(mtphor);
        }

        public void AddMetaphor(RotationMetaphor mtphor)
        {
            rotatmetaphors.Add(mtphor);
        }

        /// <summary>
        /// t is the whole offset from each oldpos, so repeated calls with a growing t do not add
        /// up.
        /// </summary>
        public void Translate(Vector3d t)
        {
            this.center.pos = this.center.oldpos + t;
            foreach (TranslationMetaphor tm in this.transmetaphors)
            {
                tm.center.pos = tm.center.oldpos + t;
            }
            foreach (RotationMetaphor tm in this.rotatmetaphors)
            {
                tm.center.pos = tm.center.oldpos + t;
            }
        }

        /// <summary>
        /// Calls UpdateOldPos on every center, then gives each handle a new start at its moved
        /// center and rebuilds its points.
        /// </summary>
        public void TranslateUpdate()
        {
            center.UpdateOldPos();
            foreach (TranslationMetaphor tm in this.transmetaphors)
            {
                tm.center.UpdateOldPos();
                tm.start = new Point3(tm.center.pos);
                tm.Update();
            }
            foreach (RotationMetaphor tm in this.rotatmetaphors)
            {
                tm.center.UpdateOldPos();
                tm.start = new Point3(tm.center.pos);
                tm.Compute();
            }
        }
    }

}
