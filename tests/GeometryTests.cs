/*
 * Checks the geometry library on small fixture meshes: OBJ and OFF loading with normalization,
 * normals and adjacency, geodesic distances with and without subdivision, the per-face shape
 * diameter, trackball rotation and the matrix conventions its callers depend on. Load reads a file
 * from the data folder beside the test binaries and names the format by the file's extension.
 */
using System;
using System.IO;
using MyGeometry;
using Xunit;

namespace Tests
{
    public class GeometryTests
    {
        internal static Mesh Load(string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
            // Substring(1) drops the dot, so cube.obj is read with the format obj.
            using (StreamReader sr = new StreamReader(path))
                return new Mesh(sr, Path.GetExtension(name).Substring(1));
        }

        [Fact]
        public void ObjQuadsAreSplitIntoTrianglesWithOutwardNormalsAndEdgeAdjacency()
        {
            Mesh cube = Load("cube.obj");
            Assert.Equal(8, cube.VertexCount);
            Assert.Equal(12, cube.FaceCount);
            // normalized into the unit box around the origin
            Assert.Equal(0.5, cube.maxCoord.x, 9);
            Assert.Equal(-0.5, cube.minCoord.z, 9);
            for (int f = 0; f < cube.FaceCount; f++)
            {
                // Vector3d(array, offset) takes the three doubles starting at offset, so f * 3
                // picks face f.
                Vector3d n = new Vector3d(cube.FaceNormal, f * 3);
                Vector3d c = new Vector3d(cube.DualVertexPos, f * 3);
                Assert.Equal(1.0, n.Length(), 9);
                // The cube is centred on the origin, so a face centre's position points outward
                // and an outward normal has a positive dot product with it.
                Assert.True(n.Dot(c) > 0, "face normal points outward");
                // The cube is closed, so each triangle shares an edge with exactly three others.
                Assert.Equal(3, cube.AdjFF[f].Length);
                // Each triangle is half of a 1 by 1 square face, giving area 0.5.
                Assert.Equal(0.5, cube.ComputeFaceArea(f), 9);
            }
            for (int v = 0; v < cube.VertexCount; v++)
            {
                Vector3d n = new Vector3d(cube.VertexNormal, v * 3);
                Assert.True(n.Dot(new Vector3d(cube.VertexPos, v * 3)) > 0);
                // On a closed triangle mesh a vertex has as many surrounding faces as neighbours.
                Assert.Equal(cube.AdjVF[v].Length, cube.AdjVV[v].Length);
            }
        }

        [Fact]
        public void OffIsReadWithAdjacencyAndPartMeshesKeepTheirCoordinates()
        {
            Mesh tetra = Load("tetra.off");
            Assert.Equal(4, tetra.VertexCount);
            Assert.Equal(4, tetra.FaceCount);
            for (int v = 0; v < 4; v++)
            {
                Assert.Equal(3, tetra.AdjVV[v].Length);
                Assert.Equal(3, tetra.AdjVF[v].Length);
            }
            using (StreamReader sr = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "cube.obj")))
            {
                // With false the coordinates stay as written, so x reaches 1.0 rather than 0.5;
                // translating by 2 along x then gives a maximum x of 3.0 and moves vertex 0's x
                // from 0 to 2.0.
                Mesh raw = new Mesh(sr, false);
                Assert.Equal(1.0, raw.maxCoord.x);
                raw.Transform(Matrix4d.TranslationMatrix(new Vector3d(2, 0, 0)));
                Assert.Equal(3.0, raw.maxCoord.x, 9);
                Assert.Equal(2.0, raw.VertexPos[0], 9);
            }
        }

        [Fact]
        public void GeodesicDistancesFollowTheSurfaceAndSubdivisionShortensThem()
        {
            Mesh cube = Load("cube.obj");
            // vertex 0 is (-.5,-.5,-.5), vertex 7 the opposite corner
            double[] edges = new PritaroGeodesic(cube, 0).GetGeodesicDistance(0);
            // With no subdivision paths follow edges: vertex 1 is one edge away, 1.0, and vertex 7
            // needs a face diagonal plus an edge, √2 + 1 ≈ 2.414; four subdivisions let paths
            // cross faces.
            double[] fine = new PritaroGeodesic(cube, 4).GetGeodesicDistance(0);
            Assert.Equal(0, edges[0]);
            Assert.Equal(1.0, edges[1], 9);
            Assert.Equal(Math.Sqrt(2) + 1, edges[7], 9);
            // the true geodesic across two faces is sqrt(5)
            Assert.True(fine[7] < edges[7]);
            Assert.True(fine[7] >= Math.Sqrt(5) - 1e-9);
            Assert.True(fine[7] < Math.Sqrt(5) + 0.05);
            // With both 0 and 7 as sources, vertex 7 is itself a source and so is at distance 0.
            double[] both = new PritaroGeodesic(cube, 0).GetGeodesicDistance(new int[] { 0, 7 });
            Assert.Equal(0, both[7]);
        }

        [Fact]
        public void ShapeDiameterOfCubeFacesIsAboutTheCubeWidth()
        {
            Mesh cube = Load("cube.obj");
            double[] sdf = cube.faceSDF;
            // One value per face; each must lie between 0.4 and √3, the cube's space diagonal,
            // with the mean near the width 1.
            Assert.Equal(cube.FaceCount, sdf.Length);
            double mean = 0;
            foreach (double d in sdf)
            {
                // rays inside the cone reach the opposite side or the side walls
                Assert.True(d > 0.4 && d < Math.Sqrt(3));
                mean += d / sdf.Length;
            }
            Assert.InRange(mean, 0.8, 1.2);
        }

        [Fact]
        public void TrackballDragsThroughTheViewCentreTurnAboutTheViewAxes()
        {
            // a wide view: the sphere is centred on the view, its radius half the shorter side
            Trackball ball = new Trackball(993, 487);
            // The centre pixel of a 993 by 487 view, rounded down; a 100 pixel drag is about 0.41
            // of the 243.5 pixel radius.
            Vector2d centre = new Vector2d(496, 243);
            Matrix4d[] drags = { Drag(ball, centre, new Vector2d(596, 243)), Drag(ball, centre, new Vector2d(496, 343)) };
            Vector4d[] fixedAxes = { new Vector4d(0, 1, 0, 0), new Vector4d(1, 0, 0, 0) };
            for (int i = 0; i < 2; i++)
            {
                // A drag leaves its turning axis fixed: the horizontal drag keeps y, the vertical
                // drag keeps x.
                Vector4d a = drags[i] * fixedAxes[i];
                Assert.Equal(fixedAxes[i].x, a.x, 9);
                Assert.Equal(fixedAxes[i].y, a.y, 9);
                Assert.Equal(0, a.z, 9);
                // a quarter of the radius turns by about a quarter radian
                Vector4d z = drags[i] * new Vector4d(0, 0, 1, 0);
                // The turned z axis's z component is the cosine of the turn angle, so Acos gives
                // the angle itself.
                Assert.InRange(Math.Acos(z.z), 0.3, 0.5);
            }
        }

        private static Matrix4d Drag(Trackball ball, Vector2d from, Vector2d to)
        {
            ball.Click(from, Trackball.MotionType.Rotation);
            ball.Drag(to);
            // The matrix is read before End, while the drag is still in progress.
            Matrix4d m = ball.GetMatrix();
            ball.End();
            return m;
        }

        [Fact]
        public void MatrixRulesTheCallersRelyOn()
        {
            // RotationMatrix turns counter-clockwise about its axis; ToArray is row by row.
            Matrix4d r = Matrix4d.RotationMatrix(new Vector3d(0, 0, 1), Math.PI / 2);
            // A quarter turn about z takes (1,0,0) to (0,1,0).
            Vector4d x = r * new Vector4d(1, 0, 0, 1);
            Assert.Equal(0, x.x, 9);
            Assert.Equal(1, x.y, 9);
            Matrix4d t = Matrix4d.TranslationMatrix(new Vector3d(1, 2, 3));
            // Row by row, the translation sits in column 3 at entries 3, 7 and 11; transposed, the
            // z offset 3 moves to row 3, entry 14.
            double[] a = t.ToArray();
            Assert.Equal(1, a[3]);
            Assert.Equal(2, a[7]);
            Assert.Equal(3, t.Transpose().ToArray()[14]);

            // OrthogonalFactor of a scaled rotation is the rotation; Determinate tells reflections.
            Matrix3d rot = r.ToMatrix3d();
            // Scaling by 2 leaves the rotation as the orthogonal factor, determinant +1;
            // diag(-3,1,1) contains a reflection, so its factor's determinant is -1.
            Matrix3d q = (rot * 2.0).OrthogonalFactor(1e-9);
            Assert.True((q - rot).FrobeniusNorm() < 1e-6);
            Assert.Equal(1, q.Determinate(), 6);
            Matrix3d flip = Matrix3d.IdentityMatrix();
            flip[0, 0] = -3;
            Assert.Equal(-1, flip.OrthogonalFactor(1e-9).Determinate(), 6);
            Assert.True((rot * rot.Inverse() - Matrix3d.IdentityMatrix()).FrobeniusNorm() < 1e-9);
            // OuterCross forms u times v transposed: entry [0,2] is 1·6 = 6 and entry [2,0] is 3·4
            // = 12.
            Matrix3d outer = new Vector3d(1, 2, 3).OuterCross(new Vector3d(4, 5, 6));
            Assert.Equal(6, outer[0, 2]);
            Assert.Equal(12, outer[2, 0]);
        }
    }
}
