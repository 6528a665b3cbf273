/*
 * A four-point shape tagged QUAD that keeps its corners as 2D points. It also has a fixed array
 * for four 3D points, which every constructor leaves empty. None of the constructors builds edge
 * segments or computes a center.
 */
using System.Collections.Generic;
using MyGeometry;

namespace FunctionalSubstructure
{
    public class Quad : Shape2D
    {
        //polygon that approximate the overall geometry
        public Vector3d center;
        public Point3[] points3 = new Point3[4];
        public int vanishingindex = -1;

        public Quad()
        {
            shaptype = ShapeType2D.QUAD;
        }

        public Quad(Vector2d a, Vector2d b, Vector2d c, Vector2d d)
        {
            shaptype = ShapeType2D.QUAD;
            points = new List<Point2>();
            points.Add(new Point2(a));
            points.Add(new Point2(b));
            points.Add(new Point2(c));
            points.Add(new Point2(d));
        }

        public Quad(Point2 a, Point2 b, Point2 c, Point2 d)
        {
            shaptype = ShapeType2D.QUAD;
            points = new List<Point2>();
            // The given Point2 objects are stored as they are, unlike the Vector2d overload, which
            // wraps each one in a new Point2.
            points.Add(a);
            points.Add(b);
            points.Add(c);
            points.Add(d);
        }

        public Quad(Point2[] pts)
        {
            shaptype = ShapeType2D.QUAD;
            points = new List<Point2>();
            // The array length is not checked, so the points list takes whatever count is passed.
            points.AddRange(pts);
        }
    }
}
