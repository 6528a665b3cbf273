using System;

namespace FunctionalSubstructure{
    /// <summary>
    /// A node of Graph
    /// </summary>
    public class Point2 : System.ICloneable{
        public MyGeometry.Vector2d 
            pos, //in image space, origin at top-left
            oldpos, //mainly for illustration when realtime moving
            texcoord; //for texture map transform, orgin at left-bottom
        public bool occluded = false;
        public int index = -1; //index to the array in Undo_Chunk

        public Point2(MyGeometry.Vector2d pt) {
            oldpos = pos = pt;
            texcoord = pos;
        }

        public Point2() {
            oldpos = pos = new MyGeometry.Vector2d();
            texcoord = pos;
        }

        /// <summary>
        /// Offsets from oldpos rather than pos, so repeated drag updates don't accumulate. Call
        /// UpdateOldPos when the move ends.
        /// </summary>
        public void Translate(MyGeometry.Vector2d off) {
            pos = oldpos + off;
        }

        public void UpdateOldPos() {
            oldpos = pos;
        }

        public object Clone(){
            // The constructor sets oldpos to the current pos, so the copy drops any drag in
            // progress.
            Point2 rst = new Point2(pos);
            rst.index = index;
            rst.texcoord = texcoord;
            rst.occluded = occluded;
            return rst;
        }
    }
}
