using System;

namespace FunctionalSubstructure{
    public class LineSegment: IComparable<LineSegment>{
        public Point2 u;
        public Point2 v;

        public Point3 u3 = null; //3d endpoint of the line, if not null, it means it has been on a symmetry plane
        public Point3 v3 = null;

        public int vanishingindex = -1; //-1: not grouped, 0, 1, 2: related with which vanishing point 
        /// <summary>
        /// Computed only in the constructors; after endpoints move, call GetLength to refresh it.
        /// </summary>
        public double length = 0; //line length in image space
        public double fiterror = 0; //distance error in image space
        public LineSegment(Point2 _u, Point2 _v) {
            u = _u;
            v = _v;
            vanishingindex = -1;
            length = GetLength();
        }
        public LineSegment(Point2 _u, Point2 _v, int _i) {
            u = _u;
            v = _v;
            vanishingindex = _i;
            length = GetLength();
        }
        public void Translate(MyGeometry.Vector2d off) {
            u.Translate(off);
            v.Translate(off);
        }
        public double GetLength() {
            return (v.pos - u.pos).Length();
        }
        /// <summary>
        /// Ascending by cached length; equal lengths compare as 0. other must not be null.
        /// </summary>
        public int CompareTo(LineSegment other) {
            return Math.Sign(length - other.length);
        }
    }
}
