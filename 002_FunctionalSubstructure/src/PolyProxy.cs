/*
 * Holds a proxy shape (a box, a planar quad or a polygonal prism) as matching lists of 2D image
 * points and 3D points; for prisms the first half of each list forms the bottom face and the
 * second half the top. Make and the constructors turn the points into faces: bottom, top, then one
 * quad per side. Compute3DInfo then derives centers and outward face and vertex normals. For six
 * faces it also sets the frame and edge lengths that Contains and Intersect rely on. Clone relinks
 * copied faces to copied vertices through Point3.index, so every index must equal its list
 * position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using MyGeometry;

namespace FunctionalSubstructure
{
    /// <summary>
    /// a planar polygon wrapper 
    /// </summary>
    public class PolyProxy:ICloneable, IComparable<PolyProxy>
    {
        #region Attribute fields

        /// <summary>
        /// mesh Model
        /// </summary>
        public Mesh mesh = null;
        /// <summary>
        /// the type of proxy
        /// </summary>
        public ProxyType type = ProxyType.BOX;
        /// <summary>
        /// whether it is fixed and cannot be changed
        /// </summary>
        public bool isfixed = false;
        /// <summary>
        /// whether it is deleted
        /// </summary>
        public bool deleted = false;
        public bool occuluded = false;
        public PolyProxy jointproxy = null;
        public List<PolyProxy> mirrorsymmetry = new List<PolyProxy>();
        public List<Symmetry> symmelement = new List<Symmetry>();
        public List<Symmetry> symmplanes = null;
        public bool isjointhoster = false;
        public LineSegment jointline = null;
        /// <summary>
        /// whether it is excluded for transform propagation to kid
        /// </summary>
        public bool excluedforpropagation = false;
        public int maxlevel = 0;
        public List<PolyProxy> kids = null;
        public int groupindex = -1;
        public int index = -1;
        public int segindex = -1;
        public int refindex = -1;
        public int tmpindex = -1;
        public int level = 0;
        public double fittingcost = 0.0;
        /// <summary>
        /// coordinate frame
        /// </summary>
        public CoordinateFrame frame = null;
        /// <summary>
        /// xlen, ylen and zlen are distances between opposite face centers, set only when the proxy
        /// has six faces; scale holds the same three values.
        /// </summary>
        public double xlen;
        public double ylen;
        public double zlen;
        public Vector3d scale;
        public List<TranslationMetaphor> transmetaphors = new List<TranslationMetaphor>();
        public RotationMetaphor rotationmetaphor = null;
        public List<Polygon> bendingslices = null;
        public List<PolyProxy> slicingboxes = null;
        public List<int> enclosingindex = null;
        /// <summary>
        /// Three image vanishing points, filled by FindVanishingPoints for four- or eight-point
        /// proxies.
        /// </summary>
        public Vector2d[] vps = null;
        public Hull convexhull = null;
        #region textureattributes
        public int attachindex = 0;
        public int prevattachindex = 0;
        public bool visited = false;
        public double volume = -1.0;
        /// <summary>
        /// Sort key for CompareTo; sorting a list of proxies puts the larger depth first.
        /// </summary>
        public double depth = 0.0;
        public List<int> hexagonindice = null;
        public List<Polygon> txtquads = null;
        public List<LineSegment> enclosingimglines = null;
        public Quad srcenclosingtxtquad = null;
        public Quad tarenclosingtxtquad = null;
        #endregion
        #endregion

        #region propertities
        /// <summary>
        /// Faces in build order: bottom, top, then the side quads, each added through AddPolygon so
        /// its hostproxy points back here.
        /// </summary>
        public List<Polygon> polygons = new List<Polygon>();
        public List<MyGeometry.Vector2d> srctxtpos = null;
        /// <summary>
        /// After AssignIndex, each point's index equals its position here; Clone depends on that
        /// for points3.
        /// </summary>
        public List<Point2> points = new List<Point2>();
        public List<Point3> points3 = new List<Point3>();
        public List<Point[]> objprofile = null;
        public PolyProxy onproxy = null;
        public Point2 center2;
        public Point3 center;
        public Polygon attachingFace = null;
        public List<PolyProxy> onobjects = null;
        #endregion

        #region constructor 
        public PolyProxy()
        { }

        public PolyProxy(Point2[] pts, Point3[] pts3)
        {
            Create(pts, pts3);
        }

        public PolyProxy(List<Point2> pts, List<Point3> pts3)
        {
            Create(pts, pts3);
        }

        /// <summary>
        /// Builds a prism from two faces; top needs at least as many vertices as bot. The combined
        /// vertices are renumbered in place, so the Point3 objects bot and top hold get new
        /// indices, and points stays empty.
        /// </summary>
        public PolyProxy(Polygon bot, Polygon top)
        {
            List<Point3> germ3 = new List<Point3>();
            germ3.AddRange(bot.points3);
            germ3.AddRange(top.points3);
            this.points3 = germ3;

            int ix = 0;
            foreach (Point3 pnt in points3)
                pnt.index = ix++;

            AddPolygon(bot);
            AddPolygon(top);

            int num = bot.points3.Count;
            for (int i = 0; i < num; i++)
            {
                // For four vertices the sides are 0-1, 1-2, 3-2 and 0-3, so faces 2 and 4, and
                // faces 3 and 5, lie across from each other: the pairing Compute3DInfo and
                // EstablishOpposite expect.
                int indx = i, indy = (i + 1) % num;
                if (i > 1) 
                {
                    indx = (i + 1) % num;
                    indy = i;
                }

                Point3[] qpts3 = new Point3[4] { bot.points3[indx], bot.points3[indy], top.points3[indy], top.points3[indx] };
                Polygon bar = new Polygon(qpts3);
                AddPolygon(bar);
            }

            type = ProxyType.POLY;
            Compute3DInfo();
        }

        /// <summary>
        /// Appends the arrays to the existing lists, whereas the list overload below adopts the
        /// caller's lists themselves, so later edits to those lists reach this proxy.
        /// </summary>
        protected void Create(Point2[] pts, Point3[] pts3)
        {
            this.points.AddRange(pts);
            this.points3.AddRange(pts3);
            Make();
            AssignIndex();
        }

        protected void Create(List<Point2> pts, List<Point3> pts3)
        {
            this.points = pts;
            this.points3 = pts3;
            Make();
            AssignIndex();
        }

        /// <summary>
        /// Needs exactly eight points. Make leaves type POLY, so type is set to BOX before
        /// EstablishOpposite, which skips any other type, and Compute3DInfo runs once more after
        /// the change.
        /// </summary>
        public bool MakeBox()
        {
            int nPts = points.Count;
            if (nPts != 8)
                return false;
            Make();
            FindVanishingPoints();
            type = ProxyType.BOX;
            Compute3DInfo();

            EstablishOpposite();
            EstablishHexagonIndices();
            return true;
        }

        /// <summary>
        /// Needs exactly four points; the single face takes this proxy's points3 list itself, and
        /// with one face Compute3DInfo sets no frame or edge lengths.
        /// </summary>
        public bool MakePlanarQuad()
        {
            int nPts = points.Count;
            if (nPts != 4)
                    return false;
            polygons.Clear();
            Polygon polygon = new Polygon(points);
            polygon.points3 = this.points3;
            AddPolygon(polygon);
            type = ProxyType.QUAD;
            Compute3DInfo();
            FindVanishingPoints();
            return true;
        }
        
        #endregion

        #region query services
        public void Make()
        {
            // Splits the points in half, first half bottom and second half top: eight points give
            // faces from points 0–3 and 4–7 plus four sides, six in all. An odd last point is
            // ignored. The sides follow the same order as in the two-face constructor.
            int num = points.Count;
            int halfNum = num / 2;
            polygons.Clear();

            Point2[] germ2 = new Point2[halfNum];
            for (int i = 0; i < halfNum; i++)
            {
                germ2[i] = points[i];
            }

            Point3[] germ3 = new Point3[halfNum];
            for (int i = 0; i < halfNum; i++)
            {
                germ3[i] = points3[i];
            }

            Polygon bottom = new Polygon(germ2);
            bottom.points3.AddRange(germ3);


            for (int i = 0; i < halfNum; i++)
            {
                germ2[i] = points[halfNum + i];
            }

            for (int i = 0; i < halfNum; i++)
            {
                germ3[i] = points3[halfNum + i];
            }

            Polygon top = new Polygon(germ2);
            top.points3.AddRange(germ3);
            AddPolygon(bottom);
            AddPolygon(top);


            for (int i = 0; i < halfNum; i++)
            {
                int indx = i, indy = (i + 1) % halfNum;
                if (i > 1)
                {
                    indx = (i + 1) % halfNum;
                    indy = i;
                }

                Point2[] pts = new Point2[4] { bottom.points[indx], bottom.points[indy], top.points[indy], top.points[indx] };
                Point3[] pts3 = new Point3[] { bottom.points3[indx], bottom.points3[indy], top.points3[indy], top.points3[indx] };
                List<Point2> germ = new List<Point2>();
                germ.AddRange(pts);
                Polygon bar = new Polygon(germ);
                bar.points3.AddRange(pts3);
                AddPolygon(bar);
            }

            type = ProxyType.POLY;
            Compute3DInfo();
        }

        /// <summary>
        /// Numbers both lists by position, which Clone later uses to map face vertices to copied
        /// points.
        /// </summary>
        public void AssignIndex()
        {
            int i = 0;
            foreach (Point2 pts in points)
            {
                pts.index = i++;
            }
            i = 0;
            foreach (Point3 pts in points3)
            {
                pts.index = i++;
            }
        }

       
        public void ComputeVolume()
        {
            // Fewer than two faces, as for a planar quad, gives zero volume.
            if (polygons.Count < 2)
            {
                volume =  0.0 ;
                return;
            }

            Polygon top = polygons[0];
            Polygon bot = polygons[1];

            // The height is the distance between the first vertices of polygons[1] and
            // polygons[0], which equals the prism height when that side edge is perpendicular to
            // the faces.
            double height = (bot.points3[0].pos - top.points3[0].pos).Length();
            int n = top.points3.Count;
            Vector3d p0 = top.points3[0].pos;
            double areatop = 0;
            // Fan triangulation from the first vertex: for a unit square, triangles 0-1-2 and
            // 0-2-3 each add 0.5, for a total area of 1.
            for (int i = 1; i < n - 1; i++)
            {
                Vector3d p1 = top.points3[i].pos;
                Vector3d p2 = top.points3[i + 1].pos;
                areatop += (p1 - p0).Cross(p2 - p0).Length() / 2;
            }
            volume = areatop * height;
        }

        /// <summary>
        /// compute the 3d center of this proxy
        /// </summary>
        public void ComputeCenter()
        {
            Vector3d c = new Vector3d();
            foreach (Point3 p in points3)
            {
                c += p.pos;
            }

            // Reuses the existing center object when there is one, so anything holding it sees the
            // new position.
            if (center == null)
                center = new Point3(c / (double)points3.Count);
            else
                center.pos = c / (double)points3.Count;
        }

        public void AddPolygon(Polygon plg)
        {
            polygons.Add(plg);
            plg.hostproxy = this;
        }

        public void Compute3DInfo()
        {
            ComputeCenter();
            Vector2d cc = new Vector2d();
            foreach (Point2 p in points)
            {
                cc += p.pos;
            }
            if (center2 != null)
                center2.pos = cc / (double)points.Count;
            else
                center2 = new Point2(cc / (double)points.Count);
          
            foreach (Polygon plg in polygons)
            {
                plg.ComputeCenter3();
                plg.ComputeNormal();

                // Flips any normal pointing toward the proxy center so the normals face outward.
                // For a unit cube, the bottom face at z=0 has a center offset of (0,0,-0.5) from
                // the proxy center, so a normal of (0,0,1) gives -0.5 and becomes (0,0,-1).
                if (plg.normal.Dot(plg.center.pos - center.pos) < 0)
                     plg.normal = new Vector3d() - plg.normal;

                plg.ComputeLocalFrame();
                plg.ComputeLinesegmentsP3();
            }

            // With six faces, faces 2 and 4, 3 and 5, and 1 and 0 are opposite pairs, so their
            // center differences give the box axes and full edge lengths.
            if (polygons.Count == 6)
            {
                Vector3d xdir = polygons[2].center.pos - polygons[4].center.pos;
                Vector3d ydir = polygons[3].center.pos - polygons[5].center.pos;
                Vector3d zdir = polygons[1].center.pos - polygons[0].center.pos;
                xlen = xdir.Length();
                ylen = ydir.Length();
                zlen = zdir.Length();

                xdir=xdir.Normalize();
                zdir = zdir.Normalize();
                ydir = ydir.Normalize();

                scale=new Vector3d(xlen, ylen, zlen);
                frame = new CoordinateFrame(center.pos, xdir, ydir, zdir);
            }

            // Rejects a NaN center or a NaN scale x with a plain Exception before vertex normals
            // are computed.
            if ( double.IsNaN(center.pos.x) || double.IsNaN(scale.x))
                throw new Exception();
            ComputePointNormals();
        }

        /// <summary>
        /// Each vertex normal is the normalized sum of the normals of the faces containing it; at a
        /// corner of an axis-aligned cube, three unit normals sum to (1,1,1), normalized to about
        /// (0.577,0.577,0.577).
        /// </summary>
        private void ComputePointNormals() {
            foreach (Point3 p in points3) {
                Vector3d pnormal = new Vector3d();
                foreach (Polygon plg in polygons) {
                    if (plg.points3.Contains(p))
                    {
                        pnormal += plg.normal;
                    }
                }
                p.normal = pnormal.Normalize();
            }
        }

        /// <summary>
        /// compute the 2d vanishing points for each direction: only applied to quad or box shape.
        /// </summary>
        private void FindVanishingPoints()
        {
            vps = new Vector2d[3];
            if (points.Count == 4)
            {
                // Each image line is the cross product of two points lifted to homogeneous
                // coordinates, and crossing two lines gives their intersection. For a quad, edges
                // 1-0 and 3-2 meet at the first vanishing point, and edges 0-3 and 1-2 meet at the
                // second.
                Vector3d l1 = new Vector3d(points[1].pos, 1.0).Cross(new Vector3d(points[0].pos,1));
                Vector3d l2 = new Vector3d(points[3].pos, 1.0).Cross(new Vector3d(points[2].pos,1));
                vps[0] = (l1.Cross(l2)).HomogenousNormalize().ToVector2d();
                Vector3d l3 = new Vector3d(points[0].pos, 1.0).Cross(new Vector3d(points[3].pos,1));
                Vector3d l4 = new Vector3d(points[1].pos, 1.0).Cross(new Vector3d(points[2].pos,1));
                vps[1] = (l3.Cross(l4)).HomogenousNormalize().ToVector2d();
                vps[2] = new Vector2d(200, 1000000);
            }

            if (points.Count == 8)
            {
                // For a box the line pairs are the bottom and top edges 1-0 and 5-4, then 2-1 and
                // 6-5, then the edges 0-4 and 1-5 joining bottom to top.
                Vector3d l1 = new Vector3d(points[1].pos, 1.0).Cross(new Vector3d(points[0].pos,1.0));
                Vector3d l1p = new Vector3d(points[5].pos, 1.0).Cross(new Vector3d(points[4].pos, 1.0));
                vps[0] = (l1.Cross(l1p)).HomogenousNormalize().ToVector2d();

                Vector3d l2 = new Vector3d(points[2].pos, 1.0).Cross(new Vector3d(points[1].pos, 1.0));
                Vector3d l2p = new Vector3d(points[6].pos, 1.0).Cross(new Vector3d(points[5].pos, 1.0));
                vps[1] = (l2.Cross(l2p)).HomogenousNormalize().ToVector2d();
                Vector3d l3 = new Vector3d(points[0].pos,1.0).Cross(new Vector3d(points[4].pos,1.0));
                Vector3d l3p = new Vector3d(points[1].pos, 1.0).Cross(new Vector3d(points[5].pos, 1.0));
                vps[2] = (l3.Cross(l3p)).HomogenousNormalize().ToVector2d();
            }

        }

        /// <summary>
        /// Pairs each face with the one across the box, matching the face order Make produces.
        /// </summary>
        private void EstablishOpposite()
        {
            if (this.type != ProxyType.BOX)
                return;

            this.polygons[0].opposite = this.polygons[1];
            this.polygons[1].opposite = this.polygons[0];
            this.polygons[2].opposite = this.polygons[4];
            this.polygons[4].opposite = this.polygons[2];
            this.polygons[3].opposite = this.polygons[5];
            this.polygons[5].opposite = this.polygons[3];
        }

        public void ComputeSymmetryPlanes()
        {
            symmplanes = new List<Symmetry>();
            // Uses the first face's vertex count n; an odd count leaves symmplanes as an empty
            // list.
            Polygon s = polygons[0];
            int numpoints = s.points3.Count;
            if (numpoints % 2 != 0)
            {
                Console.WriteLine("no mirror symmetry palnes for this proxy!");
                return;
            }
            int halfnumpoints=numpoints/2;
            for (int i = 0; i < halfnumpoints; i++)
            {
                // Side faces i+2 and i+2+n/2 are treated as opposite: for a box, faces 2 and 4,
                // then 3 and 5, giving two planes through the midpoint of each pair's centers,
                // with the first face's normal.
                int indx = i + 2;
                int indy = indx + halfnumpoints;
                Polygon p1 = polygons[indx];
                Polygon p2 = polygons[indy];
                Symmetry ss=new Symmetry((p1.center.pos+p2.center.pos)/2,p1.normal);
                symmplanes.Add(ss);
            }
        }


        public void Transform(Matrix4d tran)
        {
            for (int i = 0; i < points3.Count; i++)
            {
                // Only the top three rows of tran affect x, y and z, because the resulting w is
                // dropped. Coordinates are written into the existing Point3 objects, so faces
                // sharing them move too, while the 2D points stay unchanged.
                Vector3d pold = points3[i].pos;
                Vector4d p4d = new Vector4d(pold, 1);
                p4d = tran * p4d;
                points3[i].pos[0] = p4d.x;
                points3[i].pos[1] = p4d.y;
                points3[i].pos[2] = p4d.z;
            }

            Compute3DInfo();
        }

        private void EstablishHexagonIndices()
        {

            // A fixed list of six vertex indices, set only for boxes through MakeBox.
            hexagonindice = new List<int>();
            hexagonindice.Add(4); hexagonindice.Add(0); hexagonindice.Add(1); hexagonindice.Add(2);
            hexagonindice.Add(6); hexagonindice.Add(7);
        }

        #endregion
   
        public void AddOnObject(PolyProxy px)
        {
            // Both lists are created lazily, so they stay null until the first add.
            if (onobjects == null)
                onobjects = new List<PolyProxy>();

            onobjects.Add(px);
        }

        public void AddKid(PolyProxy px)
        {
            if (kids == null)
                kids = new List<PolyProxy>();

            kids.Add(px);
        }

        /// <summary>
        /// Reads the room's extents from vertices 0, 2 and 4, which in OptimizeBox's layout
        /// centered at the origin hold the +x, +y and +z half lengths. A vertex counts as outside
        /// when a coordinate has the opposite sign or exceeds the extent by more than 0.0001: with
        /// maxx = 3, x = -0.5 or 3.001 is outside, but 3.00005 is not. One outside vertex returns
        /// true.
        /// </summary>
        public bool IntersectRoom(PolyProxy room)
        {
            double maxx = room.points3[0].pos.x;
            double maxy = room.points3[2].pos.y;
            double maxz = room.points3[4].pos.z;
            foreach (Point3 p in points3)
            {
                if (p.pos.x * maxx < 0||Math.Abs(p.pos.x)>Math.Abs(maxx)+0.0001||p.pos.y*maxy<0||Math.Abs(p.pos.y)>Math.Abs(maxy)+0.0001
                    ||p.pos.z*maxz<0||Math.Abs(p.pos.z)>Math.Abs(maxz)+0.0001)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reports overlap only when some vertex of one proxy lies strictly inside the other; both
        /// proxies need the frame and lengths that Compute3DInfo sets for six faces.
        /// </summary>
        public bool Intersect(PolyProxy another)
        {
            foreach (Point3 p in this.points3)
            {
                Point3 p0 = p;
                if (another.Contains(p0.pos))
                    return true; 
            }
            foreach (Point3 p in another.points3)
            {
                Point3 p0 = p;
                if (this.Contains(p0.pos))
                    return true;
            }
            return false;
        }
        public bool Contains(Vector3d p)
        {
            // Compares local coordinates with half edge lengths minus a 0.0001 margin: with xlen =
            // 2, local x = 0.9995 is inside but 0.99995 is not, so points on a face count as
            // outside.
            Vector3d nc = frame.GetPointLocalCoord(p);
            double distx = Math.Abs(nc.x) - xlen / 2;
            double disty = Math.Abs(nc.y) - ylen / 2;
            double distz = Math.Abs(nc.z) - zlen / 2;
            return (distx < -0.0001 &&disty < -0.0001 && distz < -0.0001);
        }
        public object Clone_old()
        {
            // Builds the copy from cloned bottom and top faces through MakePolyProxy, or from the
            // cloned face alone when there is only one, then carries texture ids over by face
            // position.
            PolyProxy germ = new PolyProxy();
            Polygon bottom = this.polygons[0].Clone() as Polygon;
            Polygon top;
            if (this.polygons.Count == 1){
                germ.AddPolygon(bottom);
                germ.points = bottom.points;
                germ.points3 = bottom.points3;
            }
            else
            {
                top = this.polygons[1].Clone() as Polygon;
                germ = MakePolyProxy(bottom, top);
            }
            int i = 0;
            foreach (Polygon plg in germ.polygons)
            {
                plg.textid = this.polygons[i++].textid;
            }
            germ.prevattachindex=germ.attachindex = this.attachindex;
            germ.center = new Point3(this.center.pos);
            germ.txtquads = new List<Polygon>();
            germ.index = this.index;
            germ.type = this.type;
            foreach (Polygon plg in germ.polygons)
            {
                plg.CreatePropagatingPoints();
            }

            if (txtquads != null)
            {
                foreach (Polygon plg in this.txtquads)
                {
                    // Each texture quad must be one of this.polygons, since its position there
                    // picks the matching copied face.
                    int indx = this.polygons.IndexOf(plg);
                    Polygon trslt = germ.polygons[indx];
                    trslt.textureindex = plg.textureindex;
                    germ.txtquads.Add(trslt);
                }
            }

            germ.Compute3DInfo();
            return germ;
        }
        public object Clone()
        {
            // Copies every point and face through their Clone methods, then points each copied
            // face at the copied vertices, so the faces share vertices with each other as the
            // original faces do.
            PolyProxy germ = new PolyProxy();
            List<Point2> germ2 = new List<Point2>();
            List<Point3> germ3 = new List<Point3>();
            foreach (Point2 p in this.points)
            {
                germ2.Add(p.Clone() as Point2);
            }

            foreach (Point3 p in this.points3)
            {
                germ3.Add(p.Clone() as Point3);
            }

            germ.points = germ2;
            germ.points3 = germ3;
            List<Polygon> newpolygons = new List<Polygon>();
            foreach (Polygon p in this.polygons)
            {
                newpolygons.Add(p.Clone() as Polygon);
            }

            int i = 0;
            foreach (Polygon p0 in this.polygons)
            {
                Polygon newp = newpolygons[i];
                for (int j = 0; j < p0.points3.Count; j++)
                {
                    // The original vertex's index selects the copied point: if vertex j of a face
                    // has index 5, the copy's vertex j becomes germ3[5], which needs indices equal
                    // to positions in points3.
                    int indxp0 = p0.points3[j].index;
                    newp.points3[j] = germ3[indxp0];
                }
                i++;
            }

            // Only the 3D vertex lists are relinked; each copied face is then attached to the new
            // proxy.
            germ.polygons = newpolygons;
            foreach (Polygon p in newpolygons)
            {
                p.hostproxy = germ;
            }
            germ.prevattachindex = germ.attachindex = this.attachindex;
            germ.center = new Point3(this.center.pos);
            germ.index = this.index;
            germ.type = this.type;

            // The copy always gets a new txtquads list, filled with the copies of the faces marked
            // here and their texture indices.
            germ.txtquads = new List<Polygon>();
            if (txtquads != null)
            {
                foreach (Polygon plg in this.txtquads)
                {
                    int indx = this.polygons.IndexOf(plg);
                    Polygon trslt = germ.polygons[indx];
                    trslt.textureindex = plg.textureindex;
                    germ.txtquads.Add(trslt);
                }
            }

            germ.Compute3DInfo();
            return germ;
        }
        #region features for texturing

        /// <summary>
        /// Returns null when the faces have different vertex counts; otherwise the new proxy adopts
        /// the combined lists, and bot and top themselves become its faces 0 and 1.
        /// </summary>
        public static PolyProxy MakePolyProxy(Polygon bot, Polygon top)
        {
            if (top.points.Count != bot.points.Count)
                return null;

            int num = bot.points.Count;
            List<Point2> germ = new List<Point2>();
            germ.AddRange(bot.points);
            germ.AddRange(top.points);

            List<Point3> germ3 = new List<Point3>();
            germ3.AddRange(bot.points3);
            germ3.AddRange(top.points3);


            // Only the 2D points are numbered here; the constructor's AssignIndex then numbers
            // both lists by position.
            int i = 0;
            foreach (Point2 p in germ)
            {
                p.index = i++;
            }

            PolyProxy pxrst = new PolyProxy(germ, germ3);
            // The constructor's faces are replaced by the ones below.
            pxrst.polygons.Clear();
            pxrst.AddPolygon(bot);
            pxrst.AddPolygon(top);


            for (i = 0; i < num; i++)
            {
                // Sides run from vertex i to i+1 without the swap Make uses; for four vertices
                // that is 0-1, 1-2, 2-3 and 3-0, so faces 2 and 4 are still opposite.
                Point2[] newpts = new Point2[4] { bot.points[i], bot.points[(i + 1) % num],
                    top.points[(i + 1) % num], top.points[i]};

                Point3[] newpts3 = new Point3[4] { bot.points3[i], bot.points3[(i + 1) % num],
                    top.points3[(i + 1) % num], top.points3[i]};

                List<Point2> germ2 = new List<Point2>();
                germ2.AddRange(newpts);
                Polygon bar = new Polygon(germ2);
                bar.points3.AddRange(newpts3);
                pxrst.AddPolygon(bar);
            }

            pxrst.Compute3DInfo();
            return pxrst;
        }

        public static void OptimizeBox(PolyProxy box, Vector3d c, double xlen, double ylen, double zlen)
        {

            Vector3d dirx = box.polygons[2].center.pos - box.polygons[4].center.pos;
            Vector3d diry = box.polygons[3].center.pos - box.polygons[5].center.pos;
            Vector3d dirz = box.polygons[1].center.pos - box.polygons[0].center.pos;

            int sign = (box.polygons[2].normal.Dot(box.polygons[4].normal) < 0 ? -1 : 1);
            Vector3d nx = (box.polygons[2].normal + box.polygons[4].normal * sign).Normalize();
            if (nx.Dot(dirx) < 0) nx = new Vector3d() - nx;

            sign = (box.polygons[3].normal.Dot(box.polygons[5].normal) < 0 ? -1 : 1);
            Vector3d ny = (box.polygons[3].normal + box.polygons[5].normal * sign).Normalize();
            if (ny.Dot(diry) < 0) ny = new Vector3d() - ny;

            sign = (box.polygons[1].normal.Dot(box.polygons[0].normal) < 0 ? -1 : 1);
            Vector3d nz = (box.polygons[1].normal + box.polygons[0].normal * sign).Normalize();
            if (nz.Dot(dirz) < 0) nz = new Vector3d() - nz;

            // Halves the lengths and places the eight corners axis-aligned around c, the first
            // four at -z and the last four at +z, each ring in the order (+x,-y), (+x,+y),
            // (-x,+y), (-x,-y). With c at the origin and lengths 2, 4, 6, corner 0 is (1,-2,-3).
            // Nothing is recomputed here, so the box's centers, normals and frame stay as they
            // were until Compute3DInfo runs.
            xlen /= 2; ylen /= 2; zlen /= 2;
            box.points3[0].pos = c+new Vector3d(xlen, -ylen, -zlen);
            box.points3[1].pos = c+new Vector3d(xlen, ylen, -zlen);
            box.points3[2].pos = c+new Vector3d(-xlen, ylen, -zlen);
            box.points3[3].pos = c+new Vector3d(-xlen, -ylen, -zlen);
            box.points3[4].pos = c+new Vector3d(xlen, -ylen, zlen);
            box.points3[5].pos = c+new Vector3d(xlen, ylen, zlen);
            box.points3[6].pos = c+new Vector3d(-xlen, ylen, zlen);
            box.points3[7].pos = c+new Vector3d(-xlen, -ylen, zlen);
        }
        #endregion

        /// <summary>
        /// Orders by descending depth: a depth of 5 against another's 2 gives -1, so List.Sort puts
        /// the deeper proxy first, and equal depths give 0.
        /// </summary>
        public int CompareTo(PolyProxy other)
        {

            return (Math.Sign(other.depth - this.depth));
        }
    }
}
