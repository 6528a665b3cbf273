/*
 * Represents a closed polygon outline. Its ordered points become edge segments, consecutive pairs
 * plus last to first, and the 2D centroid is computed at construction. On top of the base shape it
 * carries links to other hulls, a vector array, a depth and occlusion data. Cloning copies the
 * points into new Point2 objects, rebuilds the edges, then carries per-edge vanishing indices
 * across by position.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace FunctionalSubstructure
{
    public class Hull : Shape2D, ICloneable
    {
        public int index = -1;
        public Hull host = null;
        public Hull attachhost = null; // actual host that a hull attaches to
        public Vector2d[] vps = null;
        public int occludcount = 0;//=0, unoccluded
        public double depth = 0;
        public bool[] occluded = null;

        public Hull()
        {
            shaptype = ShapeType2D.POLYGON;
        }

        public Hull(List<Point2> pts)
        {
            shaptype = ShapeType2D.POLYGON;
            // The given list is stored itself, not copied, so later changes to it show in the
            // hull.
            points = pts;
            linesegments = new List<LineSegment>();
            int n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                // The modulo closes the loop: with 4 points, i = 3 pairs pts[3] with pts[0], so
                // there are as many segments as points.
                linesegments.Add(new LineSegment(pts[i], pts[(i + 1) % n]));
            }
            ComputeCenter();
        }

        public Hull(Point2[] pts)
        {
            shaptype = ShapeType2D.POLYGON;
            points = new List<Point2>();
            points.AddRange(pts);
            linesegments = new List<LineSegment>();
            int n = pts.Length;
            for (int i = 0; i < n; i++)
            {
                linesegments.Add(new LineSegment(pts[i], pts[(i + 1) % n]));
            }
            ComputeCenter();
        }

        public object Clone()
        {
            List<Point2> pts = new List<Point2>();
            foreach (Point2 pt in points)
            {
                pts.Add(new Point2(pt.pos));
            }

            Hull hull = new Hull(pts);
            if (vps != null)
                hull.vps = vps.Clone() as Vector2d[];
            hull.depth = depth;
            // Host links are copied as references, so the clone refers to the same host hulls as
            // the original.
            hull.attachhost = attachhost;
            hull.host = host;
            hull.index = index;
            if (boxptindice != null)
            {
                hull.boxptindice = new List<int>();
                hull.boxptindice.AddRange(boxptindice);
            }

            // The clone's segments were rebuilt in the same order from the same number of points,
            // so the i-th clone segment takes the index of the i-th original segment.
            int lidx = 0;
            foreach (LineSegment l in hull.linesegments)
            {
                l.vanishingindex = linesegments[lidx++].vanishingindex;
            }
            return hull;
        }
    }
}
