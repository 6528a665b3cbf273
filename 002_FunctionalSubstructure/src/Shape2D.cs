/*
 * Holds the 2D outline shared by the polygon types: a point list, the edge segments joining
 * consecutive points, a centroid and a mean radius. Outlines can be drawn incrementally. AddPoint
 * adds a segment to the previous point, and Close adds the last-to-first segment and computes the
 * centroid, so Close must follow the final AddPoint. The static tests decide whether a point lies
 * inside a polygon, by even-odd ray crossing for point lists or by fan triangulation for vector
 * arrays.
 */
using System.Collections.Generic;
using MyGeometry;

namespace FunctionalSubstructure
{
    //------------ 2d shapes ------------
    public class Shape2D
    {
        //SHAPE (polygon and rectangle)
        public Vector2d center2;
        public double radius2 = 0;
        public Vector3d normal;
        public int textureindex = -1;
        public bool visible = true;
        public ShapeType2D shaptype = ShapeType2D.NONE;
        public List<Point2> points = null;
        public List<int> boxptindice = null; //4 corners of boundary box
        public List<LineSegment> linesegments = new List<LineSegment>();

        public Shape2D() { }

        #region drawing
        public void AddPoint(Point2 pt)
        {
            // The first point also resets the segment list, so the segments match only the points
            // added from then on.
            if (points == null)
            {
                points = new List<Point2>();
                linesegments = new List<LineSegment>();
            }

            points.Add(pt);

            int n = points.Count;
            if (n < 2)
                return;

            linesegments.Add(new LineSegment(points[n - 2], points[n - 1]));
        }

        public void Close()
        {
            // Joins last to first; calling it again adds a duplicate closing segment.
            linesegments.Add(new LineSegment(points[points.Count - 1], points[0]));
            ComputeCenter();
        }
        #endregion
        public void ComputeCenter()
        {
            Vector2d sum = new Vector2d();
            foreach (Point2 pt in points)
            {
                sum += pt.pos;
            }
            center2 = sum / (double)points.Count;
        }

        public void ComputeRadius()
        {
            Vector2d sum = new Vector2d();
            foreach (Point2 pt in points)
            {
                sum += pt.pos;
            }
            center2 = sum / (double)points.Count;

            double rr = 0;
            foreach (Point2 pt in points)
            {
                // The radius is the mean, not the maximum, distance to the centroid. For the
                // square (0,0), (2,0), (2,2), (0,2) the centroid is (1,1) and each distance is √2,
                // so radius2 = √2.
                rr += (pt.pos - center2).Length();
            }
            radius2 = rr / points.Count;
        }


        public static bool PointInPoly(Vector2d p, Shape2D shape)
        {
            return PointInPoly(p, shape.points);
        }

        public static bool PointInPoly(Vector2d p, List<Point2> points)
        {
            bool c = false;
            int l = points.Count;
            // j trails i by one, starting at the last point, so every edge including last-to-first
            // is tested. Each edge crossed by a rightward ray from p flips c, and an odd count
            // means inside.
            for (int i = 0, j = l - 1; i < l; j = i++)
            {
                // The first test needs the edge to straddle p's horizontal line, which also keeps
                // the denominator below from being zero. The second test checks that the crossing
                // lies to the right of p.
                if ((points[i].pos.y > p.y != points[j].pos.y > p.y) &&
                    (p.x < (points[j].pos.x - points[i].pos.x) * (p.y - points[i].pos.y) / (points[j].pos.y - points[i].pos.y) + points[i].pos.x))
                    c = !c;
            }
            return c;
        }
        public static bool PointInPoly(Vector2d p, Point2[] points)
        {
            bool c = false;
            int l = points.Length;
            for (int i = 0, j = l - 1; i < l; j = i++)
            {
                if ((points[i].pos.y > p.y != points[j].pos.y > p.y) &&
                    (p.x < (points[j].pos.x - points[i].pos.x) * (p.y - points[i].pos.y) / (points[j].pos.y - points[i].pos.y) + points[i].pos.x))
                    c = !c;
            }
            return c;
        }
        public static bool PointInPoly(Vector2d p, Vector2d[] shape)
        {
            int l = shape.Length;
            Vector2d v0 = shape[0];

            // Fans triangles out from vertex 0, and their union is the polygon when it is convex;
            // fewer than three vertices give false.
            for (int i = 1; i < l - 1; i++)
            {
                if (PointInTriangle(p, v0, shape[i], shape[i + 1]))
                    return true;
            }
            return false;
        }

        public static bool PointInTriangle(Vector2d p, Vector2d a, Vector2d b, Vector2d c)
        {
            // A point is inside when, for each edge, it lies on the same side as the opposite
            // vertex.
            if (SameSide(p, a, b, c) && SameSide(p, b, a, c) && SameSide(p, c, a, b))
                return true;
            else
                return false;
        }

        public static bool SameSide(Vector2d p1, Vector2d p2, Vector2d a, Vector2d b)
        {
            Vector3d A = new Vector3d(a);
            Vector3d B = new Vector3d(b);
            Vector3d P1 = new Vector3d(p1);
            Vector3d P2 = new Vector3d(p2);

            Vector3d cp1 = (B - A).Cross(P1 - A);
            Vector3d cp2 = (B - A).Cross(P2 - A);
            // Cross products with the same sign mean the same side. Zero, for a point on the line,
            // also counts as the same side, so boundary points count as inside.
            if (cp1.Dot(cp2) >= 0)
                return true;
            else
                return false;
        }
    }
}
