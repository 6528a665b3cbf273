using System;
using System.Collections.Generic;

namespace FunctionalSubstructure{
    public class Point3 : System.ICloneable{
        public MyGeometry.Vector3d 
            pos, //local coord
            oldpos,
            normal;
        public int index = -1; //index to the array in Undo_Chunk

        //the symmetric point set contains this pt, if not NULL, after symmetrization
        public List<Point3> symmpoints = null;
        //this is the inverse transform the point pixel coordinate to the corrected one by rotating R
        public MyGeometry.Matrix3d R = null; //rotation matrix from camera to the constraint plane

        public Point3(MyGeometry.Vector3d pt) {
            oldpos = pos = pt;
        }
        public Point3() {
            // Only pos is set here; oldpos and normal keep their defaults.
            pos = new MyGeometry.Vector3d();
        }

        public void UpdateOldPos() {
            oldpos = pos;
        }
        public object Clone(){
            // The copy gets oldpos = pos, a new Matrix3d built from R, and no symmpoints, so it
            // belongs to no symmetric set.
            Point3 rst = new Point3(pos);
            if (R != null)
                rst.R = new MyGeometry.Matrix3d(R);
            rst.index = index;
            rst.normal = normal;
            return rst;
        }
    }
}
