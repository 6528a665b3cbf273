/*
 * Stores a polygon in two forms: 2D image points with edge segments, as in the base shape, and a
 * list of 3D points from which it derives a centroid, a normal and a local coordinate frame. A
 * second layer samples each 3D edge into evenly spaced points. CreatePropagatingPoints fixes the
 * sample count per edge from the static spacing and builds the points. UpdatePropagatingPoints or
 * PropagationUpdate later move those same point objects after the 3D vertices change, so creation
 * must come first and the vertex count must stay the same. Cloning deep-copies both point lists
 * and resamples the edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace FunctionalSubstructure
{
    public class Polygon : Shape2D, ICloneable
    {
        /// <summary>
        /// Target spacing between sampled edge points; it is shared by all polygons and read
        /// whenever sampling is created, including in Clone.
        /// </summary>
        public static double propagationpointdensity = 0;

        public Point3 center;
        public Polygon opposite = null;
        public Polygon assignedpolygon = null;
        /// <summary>
        /// Default texture coordinates for four corners, running round the unit square from (0,0)
        /// through (1,0) and (1,1) to (0,1).
        /// </summary>
        public Vector2d[] assignedtextures = new Vector2d[] { new Vector2d(0, 0), new Vector2d(1, 0), new Vector2d(1, 1), new Vector2d(0, 1) };
        public uint[] textid = null;
        public CoordinateFrame localframe = null;
        public Matrix3d H = null;
        public int prevattachindex = -1;
        public int attachindex = -1;
        public double depth = 0;
        public double sliceratio = 0; //depth/maxdepth
        public int sliceindex = -1;
        public int index = -1;
        public int globalindex = -1;
        public int occludcount = 0;//=0, unoccluded
        public PolyProxy hostproxy = null;
        public List<Polygon> hostpolygons = new List<Polygon>(); // used for decorated strip quad; [1]=left, [2]=right, [0]=current opening quad
        public List<Polygon> mirrorsymmetries = null;
        public List<Symmetry> symmelements = null;
        public List<int> groupindex = new List<int>(); // for novel view synthesis
        public bool visited = false; //used in visibility
        public List<Point3> points3 = new List<Point3>();
        public List<Point3> propagatepoints3 = null;
        public List<int> propagateKs = null;

        public Polygon()
        {
            shaptype = ShapeType2D.POLYGON;
        }

        public Polygon(List<Point2> pts)
        {
            shaptype = ShapeType2D.POLYGON;
            // The list is kept by reference, not copied.
            points = pts;
            linesegments = new List<LineSegment>();
            int n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                linesegments.Add(new LineSegment(pts[i], pts[(i + 1) % n]));
            }
            ComputeCenter();
        }

        public Polygon(Point2[] pts)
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


        /// <summary>
        /// Only the 3D points are set; no 2D points or edge segments are built, so linesegments
        /// stays empty.
        /// </summary>
        public Polygon(Point3[] pts)
        {
            shaptype = ShapeType2D.POLYGON;
            points3.AddRange(pts);
        }

        public void Compute()
        {
            ComputeCenter3();
            ComputeNormal();
        }

        public void ComputeCenter3()
        {
            Vector3d center = new Vector3d();
            foreach (Point3 pt in points3)
            {
                center += pt.pos;
            }

            center /= (double)(points3.Count);
            // An existing center object is updated in place, so any code holding that Point3 sees
            // the new position.
            if (this.center == null)
                this.center = new Point3(center);
            else
                this.center.pos = center;
        }

        //assume anticlockwise
        public void ComputeNormal()
        {
            if (points3.Count < 3)
                return;

            // The edges from vertex 1 to vertex 0 and from vertex 1 to vertex 2 are crossed, so
            // only the first three vertices affect the normal.
            normal = (points3[0].pos - points3[1].pos).Cross(points3[2].pos - points3[1].pos).Normalize();
        }

        public void ComputeLocalFrame()
        {
            if (points3 == null)
                return;
            Vector3d p0 = points3[0].pos;
            Vector3d p1 = points3[1].pos;
            // The frame is built from the first vertex and its two neighbours in the loop: the
            // next vertex and the last one.
            Vector3d p2 = points3[points3.Count - 1].pos;
            Vector3d n = (p2 - p0).Cross(p1 - p0).Normalize();
            // If the normalized cross product comes out NaN, the frame falls back to the +z axis
            // as its normal.
            if (double.IsNaN(n.x))
                n = new Vector3d(0, 0, 1);
            // x runs along the first edge, and y is taken perpendicular to both n and x.
            Vector3d x = (p1 - p0).Normalize();
            Vector3d y = n.Cross(x).Normalize();
            localframe = new CoordinateFrame(p0, x, y, n);
        }

        public void ComputeLinesegmentsP3()
        {
            int index = 0;
            int n = points3.Count;
            // Segment i gets 3D points i and i+1, wrapping to 0 for the last, which assumes
            // segments are in vertex order and there are as many segments as 3D points.
            foreach (LineSegment l in linesegments)
            {
                l.u3 = points3[index];
                l.v3 = points3[(index + 1) % n];
                index++;
            }
        }

        #region image completion, font completion, and novel view generation
        public void CreatePropagatingPoints()
        {
            propagatepoints3 = new List<Point3>();
            propagateKs = new List<int>();

            int n = points3.Count;
            for (int i = 0; i < n; i++)
            {
                Vector3d p0 = points3[i].pos;
                Vector3d p1 = points3[(i + 1) % n].pos;

                double dist = (p0 - p1).Length();
                // Samples per edge are the edge length over the spacing, at least 2, so both ends
                // are included and dt stays finite. For example, length 10 with spacing 3 gives k
                // = 3 and t = 0, 0.5, 1.
                int k = (int)(dist / propagationpointdensity);
                if (k < 2)
                {
                    k = 2;
                }
                propagateKs.Add(k);
                double dt = 1.0 / (k - 1);
                for (int j = 0; j < k; j++)
                {
                    double t = dt * j;
                    // t = 0 gives p0 and t = 1 gives p1, so each vertex is stored twice: once as
                    // an edge's end and once as the next edge's start.
                    Vector3d p = p1 * t + p0 * (1 - t);
                    propagatepoints3.Add(new Point3(p));
                }
            }
        }

        public void UpdatePropagatingPoints()
        {
            int n = points3.Count;
            int count = 0;
            for (int i = 0; i < n; i++)
            {
                Vector3d p0 = points3[i].pos;
                Vector3d p1 = points3[(i + 1) % n].pos;

                double dist = (p0 - p1).Length();
                // Counts from CreatePropagatingPoints are reused, so points are only moved, never
                // added or removed, and count walks the list in the same edge-by-edge order.
                int k = propagateKs[i];
                double dt = 1.0 / (k - 1);
                for (int j = 0; j < k; j++)
                {
                    double t = dt * j;
                    Vector3d p = p1 * t + p0 * (1 - t);
                    propagatepoints3[count++].pos = p;
                }
            }
        }

        public void PropagationUpdate()
        {
            // Refreshes the centroid and the sampled points after the 3D vertices have moved.
            ComputeCenter3();
            UpdatePropagatingPoints();
        }
        #endregion

        public object Clone()
        {
            List<Point3> pts = new List<Point3>();
            foreach (Point3 pt in points3)
            {
                pts.Add(pt.Clone() as Point3);
            }
            // 2D points are cloned when present, and that constructor rebuilds the 2D segments and
            // 2D centre.
            Polygon poly = points == null ? new Polygon() : new Polygon(points.Select(pt => pt.Clone() as Point2).ToList());
            poly.points3 = pts;
            poly.normal = normal;
            poly.textureindex = textureindex;
            if (textid != null)
                poly.textid = textid;
            if (center != null)
                poly.center = center.Clone() as Point3;
            // Links the clone's segment ends to its own cloned 3D points. When there were no 2D
            // points, there are no segments and this does nothing.
            if (points3.Count > 0)
                poly.ComputeLinesegmentsP3();

            // Sampling is rebuilt from the clone's 3D points using the current static spacing,
            // rather than copied.
            poly.CreatePropagatingPoints();
            return poly;
        }
    }
}
