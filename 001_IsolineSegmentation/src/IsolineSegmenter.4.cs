/*
 * Renders the mesh and isoline results with OpenGL, and extracts isolines from per-vertex scalar
 * fields. FindAllIsolnes passes each field in allFieldValues to FindIsolinesFromField. That method
 * bins faces by the levels their value range spans and cuts one segment per binned face at each
 * level. The per-level segment sets are wrapped into Isoline objects in allIsolines.
 * FindAllIsoRings must run after that: it builds allIsolineRings through GetRingsFromIsolines,
 * then fills radius, centroid and entropy on both lists. The draw methods only read these shared
 * fields, returning early when the field they need is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tao.OpenGl;
using MyGeometry;
using System.Windows.Forms;
using System.Drawing;





namespace IsolineSegmentation
{
    /// <summary>
    /// Isoline Segmentation
    /// </summary>
    public partial class IsolineSegmenter : MeshView.IMeshDisplay
    {
        #region draw
        /// <summary>
        /// Draws every segment of every candidate ring as a wireframe in the single isoline color
        /// and width.
        /// </summary>
        void DrawAllCandidateIsolines()
        {
            if (allCandidateRings == null) return;

            // With lighting off, the glColor3ub value is used directly as the line color instead
            // of being shaded.
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glLineWidth(isolineWidth);
            Gl.glColor3ub(isolineColor.R, isolineColor.G, isolineColor.B);

            // Each segment gives GL_LINES its own two endpoints, so segments are drawn as separate
            // pieces and need no particular order within a ring.
            Gl.glBegin(Gl.GL_LINES);
            foreach (var line in allCandidateRings)
            {
                foreach (var segment in line.segments)
                {
                    Gl.glVertex3d(segment.P1.x, segment.P1.y, segment.P1.z);
                    Gl.glVertex3d(segment.P2.x, segment.P2.y, segment.P2.z);
                }
            }
            Gl.glEnd();

            // Culling is turned back on but lighting stays off, so a later filled draw must enable
            // lighting itself, as the fill methods below do.
            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        /// <summary>
        /// Draws only the isoline segments that cross the face currently selected in the mesh view.
        /// </summary>
        void DrawIsoSegmentsOnSelectedFace()
        {
            int fk = Program.GetFormMain().GetMeshView().selectedFace;
            // A selectedFace of -1 means no face is selected, and nothing is drawn.
            if (fk == -1) return;

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glLineWidth(isolineWidth);
            Gl.glColor3ub(isolineColor.R, isolineColor.G, isolineColor.B);

            Gl.glBegin(Gl.GL_LINES);
            // faceIsoSegments is indexed by face number and holds the segments lying on that face.
            var isoSegOnFace = faceIsoSegments[fk];
            foreach (var segment in isoSegOnFace)
            {
                Gl.glVertex3d(segment.P1.x, segment.P1.y, segment.P1.z);
                Gl.glVertex3d(segment.P2.x, segment.P2.y, segment.P2.z);
            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);
        }


        /// <summary>
        /// Like DrawAllCandidateIsolines, but each ring gets its own color taken from
        /// finalRingsColors by its position in allCandidateRings.
        /// </summary>
        void DrawAllCandidateRings()
        {
            if (allCandidateRings == null) return;

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glLineWidth(isolineWidth);

            Gl.glBegin(Gl.GL_LINES);
            // finalRingsColors must hold at least as many entries as allCandidateRings, since ring
            // i reads colors[i].
            var colors = finalRingsColors;
            int i = 0;
            foreach (var line in allCandidateRings)
            {
                // The color is set once per ring, between glBegin and glEnd, and applies to all
                // vertices that follow until the next ring.
                Gl.glColor3ub(colors[i].R, colors[i].G, colors[i].B);
                foreach (var segment in line.segments)
                {
                    Gl.glVertex3d(segment.P1.x, segment.P1.y, segment.P1.z);
                    Gl.glVertex3d(segment.P2.x, segment.P2.y, segment.P2.z);
                }
                ++i;

            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        /// <summary>
        /// Draws the candidate rings stored for the current entry crtFPNumber of
        /// candidateRingsGroup, as thick red smoothed lines.
        /// </summary>
        void DrawCurrentCandidateRings()
        {
            // The group null test runs first so that indexing with crtFPNumber is only reached
            // when the array exists.
            if (candidateRingsGroup == null || candidateRingsGroup[crtFPNumber] == null) return;
            var rings = candidateRingsGroup[crtFPNumber];          
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            // The width of 3 set here is put back to 1 at the end of the method.
            Gl.glLineWidth(3);
            Gl.glColor3ub(255, 0, 0);
            Gl.glBegin(Gl.GL_LINES);
            var colors = finalRingsColors;
            int i = 0;
            foreach (var line in rings)
            {
                foreach (var segment in line.segments)
                {
                    Gl.glVertex3d(segment.P1.x, segment.P1.y, segment.P1.z);
                    Gl.glVertex3d(segment.P2.x, segment.P2.y, segment.P2.z);
                }
                ++i;

            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glLineWidth(1);
        }

        /// <summary>
        /// Draws the final rings, coloring the leading ones magenta and the rest red.
        /// </summary>
        void DrawAllFinalRings()
        {
            if (allFinalRings == null) return;

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glLineWidth(isolineWidth);

            Gl.glBegin(Gl.GL_LINES);
            var lines = allFinalRings;
            int j = 0;
            foreach (var line in lines)
            {
                Color c = Color.Red;
                // The test is inclusive. With numPostSelctedLines = 2, rings 0, 1 and 2 are
                // magenta and ring 3 onward are red.
                if (j <= numPostSelctedLines) c = Color.FromArgb(255, 0, 255);
                Gl.glColor3ub(c.R, c.G, c.B);
                foreach (var segment in line.segments)
                {
                    Gl.glVertex3d(segment.P1.x, segment.P1.y, segment.P1.z);
                    Gl.glVertex3d(segment.P2.x, segment.P2.y, segment.P2.z);
                }
                ++j;
            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        /// <summary>
        /// Draws all possibleCandidates rings as magenta lines in the isoline width.
        /// </summary>
        void DrawPossibleCandidateIsolines()
        {
            if (possibleCandidates == null) return;

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glLineWidth(isolineWidth);
            Gl.glBegin(Gl.GL_LINES);
            var lines = possibleCandidates;
            Gl.glColor3ub(255, 0, 255);

            foreach (var line in lines)
            {
                foreach (var segment in line.segments)
                {
                    Gl.glVertex3d(segment.P1.x, segment.P1.y, segment.P1.z);
                    Gl.glVertex3d(segment.P2.x, segment.P2.y, segment.P2.z);
                }
            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);
        }
        /// <summary>
        /// Fills every mesh triangle with the color of its segment label, using smoothly
        /// interpolated vertex normals under lighting.
        /// </summary>
        unsafe void DrawSegmentation_Face()
        {
            MyGeometry.Mesh mesh = this.mesh;
            if (segFaceIndex == null || segColors == null) return;


            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            // The arrays are pinned so raw pointers into them stay valid. Positions and normals
            // are packed as x, y, z triples, so vertex v starts at offset v * 3.
            fixed (double* pv = mesh.VertexPos, pn = mesh.VertexNormal)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pv);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pn);
                Gl.glBegin(Gl.GL_TRIANGLES);
                for (int i = 0; i < mesh.FaceCount; ++i)
                {
                    int vid1 = this.mesh.FaceIndex[i * 3];
                    int vid2 = this.mesh.FaceIndex[i * 3 + 1];
                    int vid3 = this.mesh.FaceIndex[i * 3 + 2];
                    // segFaceIndex holds one label per face, and that label indexes segColors. All
                    // three vertices of a face therefore share one color.
                    Gl.glColor3ub(segColors[segFaceIndex[i]].R, segColors[segFaceIndex[i]].G, segColors[segFaceIndex[i]].B);
                    // Vertices are sent one at a time through pointers into the pinned arrays,
                    // rather than read from the client arrays set up above.
                    Gl.glNormal3dv(new IntPtr(pn + vid1 * 3));
                    Gl.glVertex3dv(new IntPtr(pv + vid1 * 3));
                    Gl.glNormal3dv(new IntPtr(pn + vid2 * 3));
                    Gl.glVertex3dv(new IntPtr(pv + vid2 * 3));
                    Gl.glNormal3dv(new IntPtr(pn + vid3 * 3));
                    Gl.glVertex3dv(new IntPtr(pv + vid3 * 3));
                }
                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);

            }

            Gl.glDisable(Gl.GL_LIGHTING);
        }
        /// <summary>
        /// Draws the whole mesh in one call with a color per vertex taken from vtxDisplayColor, so
        /// colors blend across each triangle.
        /// </summary>
        unsafe void DrawSegmentation_Vertex()
        {
            if (vtxDisplayColor == null) return;

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            // vtxDisplayColor is read as three doubles (r, g, b) per vertex, in the same order as
            // VertexPos.
            fixed (double* pv = mesh.VertexPos, pc = vtxDisplayColor, pn = mesh.VertexNormal)
            {
                fixed (int* pf = mesh.FaceIndex)
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pv);
                    Gl.glColorPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pc);
                    Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pn);
                    // glDrawElements reads the client arrays during the call, which is why it sits
                    // inside both fixed blocks. The index count is three per face, read from
                    // FaceIndex as unsigned ints.
                    Gl.glDrawElements(Gl.GL_TRIANGLES, mesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)pf);
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            Gl.glDisable(Gl.GL_LIGHTING);

        }

        /// <summary>
        /// Fills in red every triangle crossed by the given isoline, one triangle per segment.
        /// </summary>
        unsafe void DrawIsolineFaces(Isoline line)
        {
            if (line == null) return;

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            fixed (double* pv = mesh.VertexPos, pn = mesh.VertexNormal)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pv);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pn);
                Gl.glBegin(Gl.GL_TRIANGLES);



                foreach (IsolineSegment segment in line.segments)
                {
                    // segment.FaceIndex is the face the segment was cut from. Multiplying by 3
                    // gives the start of its three vertex ids in FaceIndex.
                    int fk = segment.FaceIndex * 3;
                    int vid1 = mesh.FaceIndex[fk];
                    int vid2 = mesh.FaceIndex[fk + 1];
                    int vid3 = mesh.FaceIndex[fk + 2];
                    Gl.glColor3ub(Color.Red.R, Color.Red.G, Color.Red.B);
                    Gl.glNormal3dv(new IntPtr(pn + vid1 * 3));
                    Gl.glVertex3dv(new IntPtr(pv + vid1 * 3));
                    Gl.glNormal3dv(new IntPtr(pn + vid2 * 3));
                    Gl.glVertex3dv(new IntPtr(pv + vid2 * 3));
                    Gl.glNormal3dv(new IntPtr(pn + vid3 * 3));
                    Gl.glVertex3dv(new IntPtr(pv + vid3 * 3));
                }

                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);

            }

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Marks each vertex in concaveVertices with a large red point.
        /// </summary>
        unsafe void DrawConcaveRegion2()
        {
            if (concaveVertices == null) return;

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            Gl.glPointSize(10);
            fixed (double* pv = mesh.VertexPos, pn = mesh.VertexNormal)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pv);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pn);

                Gl.glColor3ub(255, 0, 0);
                Gl.glBegin(Gl.GL_POINTS);
                // concaveVertices holds vertex ids, so each one directly offsets the pinned
                // position and normal arrays.
                foreach (var index in concaveVertices)
                {
                    Gl.glNormal3dv(new IntPtr(pn + index * 3));
                    Gl.glVertex3dv(new IntPtr(pv + index * 3));
                }
                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }

            Gl.glDisable(Gl.GL_LIGHTING);
            // The point size is put back to 1 so later point drawing is not affected by the size
            // 10 used here.
            Gl.glPointSize(1);
        }

        /// <summary>
        /// For each final ring, fills the faces the ring crosses in red, then fills its left and
        /// right strips of faces with graded colors.
        /// </summary>
        unsafe void DrawIsolineStrips()
        {
            if (allFinalRings == null) return;
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            fixed (double* pv = mesh.VertexPos, pn = mesh.VertexNormal)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pv);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pn);
                Gl.glBegin(Gl.GL_TRIANGLES);
                int fk, vid1, vid2, vid3;
                // All rings, and all strips of all rings, go into the single GL_TRIANGLES batch
                // opened above.
                foreach (var line in allFinalRings)
                {
                    foreach (var segment in line.segments)
                    {
                        fk = segment.FaceIndex * 3;
                        vid1 = mesh.FaceIndex[fk];
                        vid2 = mesh.FaceIndex[fk + 1];
                        vid3 = mesh.FaceIndex[fk + 2];
                        Gl.glColor3ub(Color.Red.R, Color.Red.G, Color.Red.B);
                        Gl.glNormal3dv(new IntPtr(pn + vid1 * 3));
                        Gl.glVertex3dv(new IntPtr(pv + vid1 * 3));
                        Gl.glNormal3dv(new IntPtr(pn + vid2 * 3));
                        Gl.glVertex3dv(new IntPtr(pv + vid2 * 3));
                        Gl.glNormal3dv(new IntPtr(pn + vid3 * 3));
                        Gl.glVertex3dv(new IntPtr(pv + vid3 * 3));
                    }
                    int i = 0;
                    if (line.leftStrips != null)
                    foreach (var strip in line.leftStrips)
                    {
                        var contour = strip;

                        // Left strip colors run from blue toward red: strip 0 is (0, 0, 255),
                        // strip 1 is (40, 0, 215), and strip 6 is (240, 0, 15).
                        byte clr = (byte)((i++) * 40);
                        Gl.glColor3ub(clr, 0, (byte)(255 - clr));
                        // Each strip is a sequence of face indices, and every face is drawn as a
                        // whole triangle.
                        foreach (var index in contour)
                        {
                            fk = index * 3;
                            vid1 = mesh.FaceIndex[fk];
                            vid2 = mesh.FaceIndex[fk + 1];
                            vid3 = mesh.FaceIndex[fk + 2];
                            Gl.glNormal3dv(new IntPtr(pn + vid1 * 3));
                            Gl.glVertex3dv(new IntPtr(pv + vid1 * 3));
                            Gl.glNormal3dv(new IntPtr(pn + vid2 * 3));
                            Gl.glVertex3dv(new IntPtr(pv + vid2 * 3));
                            Gl.glNormal3dv(new IntPtr(pn + vid3 * 3));
                            Gl.glVertex3dv(new IntPtr(pv + vid3 * 3));
                        }
                    }

                    // The counter is reset so the right strips start from the same first shade as
                    // the left ones.
                    i = 0;
                    if (line.rightStrips != null)
                        foreach (var strip in line.rightStrips)
                        {
                            var contour = strip;

                            byte clr = (byte)((i++) * 40);
                            // Right strip colors run from green toward red, for example (0, 255,
                            // 0) for strip 0 and (40, 215, 0) for strip 1.
                            Gl.glColor3ub(clr, (byte)(255 - clr), 0);
                            foreach (var index in contour)
                            {
                                fk = index * 3;
                                vid1 = mesh.FaceIndex[fk];
                                vid2 = mesh.FaceIndex[fk + 1];
                                vid3 = mesh.FaceIndex[fk + 2];
                                Gl.glNormal3dv(new IntPtr(pn + vid1 * 3));
                                Gl.glVertex3dv(new IntPtr(pv + vid1 * 3));
                                Gl.glNormal3dv(new IntPtr(pn + vid2 * 3));
                                Gl.glVertex3dv(new IntPtr(pv + vid2 * 3));
                                Gl.glNormal3dv(new IntPtr(pn + vid3 * 3));
                                Gl.glVertex3dv(new IntPtr(pv + vid3 * 3));
                            }
                        }

                }

                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);

            }

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the whole mesh filled and lit in the model color chosen in the main form's mesh
        /// view.
        /// </summary>
        unsafe void DrawSmoothModel()
        {
            Gl.glShadeModel(Gl.GL_SMOOTH);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            var mesh = this.mesh;
            // The color comes from the mesh view's MeshRecord, not from a field of this class.
            var c = Program.GetFormMain().GetMeshView().MeshRecord.ModelColor;
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            fixed (double* pv = mesh.VertexPos, pn = mesh.VertexNormal)
            fixed (int* pf = mesh.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pv);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pn);

                Gl.glDrawElements(Gl.GL_TRIANGLES, mesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)pf);
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        #endregion

        /// <summary>
        /// Cuts the field into NumOfIsolines level sets. It returns, per level, an unordered array
        /// of segments, each lying in one face. Non-uniform mode places levels through
        /// SampleingFunc.
        /// </summary>
        unsafe void FindIsolinesFromField(out IsolineSegment[][] isolines, double[] field_value, bool uniform)
        {
            // The field must give exactly one value per vertex, because it is indexed by the
            // vertex ids in FaceIndex.
            if (field_value == null || field_value.Length != mesh.VertexCount)
            {
                throw new Exception();
            }

            int nLayers = options.NumOfIsolines;
            isolines = new IsolineSegment[options.NumOfIsolines][];

            // Levels sit at (k + 1) * delta in parameter space. With 4 isolines, delta = 0.2 and
            // the levels are 0.2, 0.4, 0.6 and 0.8, leaving 0 and 1 out.
            double delta = 1 / (double)(nLayers + 1);


            int nF = mesh.FaceCount;
            int nV = mesh.VertexCount;

            // face2Isolines[k] collects the faces whose value range reaches level k, so the second
            // pass only visits those faces.
            List<int>[] face2Isolines = new List<int>[options.NumOfIsolines];
            for (int i = 0; i < face2Isolines.Length; ++i) face2Isolines[i] = new List<int>();

            for (int i = 0; i < nF; ++i)
            {
                // list for each lower-bound isolines
                int v0 = mesh.FaceIndex[i * 3];
                int v1 = mesh.FaceIndex[i * 3 + 1];
                int v2 = mesh.FaceIndex[i * 3 + 2];


                double fv0 = field_value[v0];
                double fv1 = field_value[v1];
                double fv2 = field_value[v2];
                
                double minv = 0, maxv = 0;

                // These two steps leave the smallest and largest of the three vertex values in
                // minv and maxv.
                if (fv0 < fv1)
                {
                    minv = fv0;
                    maxv = fv1;
                }
                else
                {
                    minv = fv1;
                    maxv = fv0;
                }

                if (fv2 > maxv)
                    maxv = fv2;
                else
                    if (fv2 < minv)
                        minv = fv2;
                

                // The face range is mapped into the same parameter space as the levels, so it can
                // be compared with multiples of delta.
                double maxv_trans = uniform? maxv : SampleingInverseFunc(maxv);
                double minv_trans = uniform ? minv : SampleingInverseFunc(minv);



                int nMax = (int)(nLayers * maxv_trans) + 1;
                int nMin = (int)(nLayers * minv_trans) + 1;

                // Gives the 0-based levels whose parameter lies in [minT, maxT]. Example with 4
                // levels, delta 0.2 and a range of 0.15 to 0.5: nMax = min(4, floor(2.5)) - 1 = 1
                // and nMin = max(1, ceil(0.75)) - 1 = 0, so levels 0.2 and 0.4 apply.
                nMax = Math.Min(options.NumOfIsolines, (int)Math.Floor( maxv_trans / delta)) - 1;
                nMin = Math.Max(1, (int)Math.Ceiling(minv_trans / delta))-1;

                // When no level falls inside the face's range, nMin exceeds nMax and the face is
                // added nowhere.
                for (int k = nMin; k <= nMax; ++k)
                    face2Isolines[k].Add(i);


            }

            double maxv_crt = 0;
            double minv_crt = 0;
            for (int k = 0; k < options.NumOfIsolines; ++k)
            {

                List<IsolineSegment> fiLines = new List<IsolineSegment>();

                // The running parameter grows by delta per level, so level k uses (k + 1) * delta.
                minv_crt += delta;

                // maxv_crt is the actual field value of this level, after the parameter is mapped
                // back through SampleingFunc.
                maxv_crt = uniform ? minv_crt : SampleingFunc(minv_crt);

                foreach (var fi in face2Isolines[k])
                {
                    int Vi = -1, Vj = -1, etmp;
                    Vector3d pi = default(Vector3d);
                    Vector3d pj = default(Vector3d);

                    double a, b;
                    int li, lj;
                    int v0, v1;
                    for (int i = 0; i < 3; ++i)
                    {
                        v0 = mesh.FaceIndex[fi * 3 + i];
                        v1 = mesh.FaceIndex[fi * 3 + (i + 1) % 3];
                        a = field_value[v0];
                        b = field_value[v1];

                        // An edge is skipped only when both ends lie strictly on the same side of
                        // the level. An end exactly on the level counts as a crossing.
                        if (a < maxv_crt && b < maxv_crt)
                            continue;
                        else
                            if (a > maxv_crt && b > maxv_crt)
                                continue;


                        // The endpoints are swapped so that a <= b, which keeps the ratio below
                        // within 0 to 1 for a crossing edge.
                        if (a > b)
                        {
                            double t = a;
                            a = b;
                            b = t;
                            etmp = v0;
                            v0 = v1;
                            v1 = etmp;
                        }


                        li = v0 * 3;
                        lj = v1 * 3;
                        Vector3d p0 = new Vector3d(mesh.VertexPos, li);
                        Vector3d p1 = new Vector3d(mesh.VertexPos, lj);

                        // Linear interpolation along the edge. With a = 0.2, b = 0.6 and level
                        // 0.3, ratio = 0.25, giving a point a quarter of the way from p0 to p1.
                        double ratio = (maxv_crt - a) / (b - a);

                        // The first crossing edge found gives pi and a later one gives pj; a third
                        // crossing would overwrite pj.
                        if (Vi == -1)
                        {
                            Vi = i;
                            pi = p0 * (1 - ratio) + p1 * ratio;
                        }
                        else
                        {
                            Vj = i;
                            pj = p0 * (1 - ratio) + p1 * ratio;
                        }

                    }


                    // A segment is made only when two crossings were found; faces with a single
                    // touching edge give none.
                    if (Vi != -1 && Vj != -1)
                    {
                        IsolineSegment s = new IsolineSegment(fi, pi, pj);
                        fiLines.Add(s);
                    }



                }



                // Segments of one level are stored in face order, not chained along the curve.
                isolines[k] = fiLines.ToArray();
            }
        }

        /// <summary>
        /// Extracts the isolines of every field in allFieldValues and replaces allIsolines with one
        /// list per field, each holding one Isoline per level.
        /// </summary>
        void FindAllIsolnes()
        {
            if (allFieldValues == null) return;

            int Q = allFieldValues.Length;

            IsolineSegment[][][] segs = new IsolineSegment[Q][][];

            for (int q = 0; q < Q; ++q)
            {
                // Passing false selects the logarithmic level placement of SampleingFunc instead
                // of even spacing.
                FindIsolinesFromField(out segs[q], allFieldValues[q], false);
            }

            allIsolines = new List<List<Isoline>>();
            int isoFId = 0;
            int cmpLineId = 0;


            IsolineSegment[][] seg;
            List<Isoline> lines;
            IsolineSegment[] segsInLine;
            Isoline line3d;

            foreach (var segn in segs)
            {
                seg = segn;
                lines = new List<Isoline>();
                foreach (var segline in seg)
                {
                    segsInLine = segline;
                    // cmpLineId keeps counting across fields while isoFId names the field. With 2
                    // fields of 5 levels, ids run 0 to 9 and field ids are 0 and 1.
                    line3d = new Isoline(segsInLine, cmpLineId++, isoFId);
                    lines.Add(line3d);
                }

                allIsolines.Add(lines);
                ++isoFId;
            }
        }
        /// <summary>
        /// Builds rings for each field's isolines, then computes radius, centroid and entropy for
        /// both the isolines and the rings.
        /// </summary>
        void FindAllIsoRings()
        {
            // allIsolines must already be filled by FindAllIsolnes, since its Count is read
            // without a null check.
            int fileCount = allIsolines.Count;

            allIsolineRings = new List<List<Isoline>>();

            int i;

            for (i = 0; i < fileCount; ++i)
            {
                allIsolineRings.Add(GetRingsFromIsolines(allIsolines[i]));
            }
            List<Isoline> lineList;
            // Properties are computed after ring building, for the plain isolines and the rings
            // alike.
            foreach (var lps in allIsolines)
            {
                lineList = lps;
                ComputeIsolinesProperties(lineList);
            }
            foreach (var lps in allIsolineRings)
            {
                lineList = lps;
                ComputeIsolinesProperties(lineList);
            }
        }

        /// <summary>
        /// Maps a field value y into level parameter space as (NBOT^y - 1) / (NBOT - 1). It sends 0
        /// to 0 and 1 to 1, and undoes SampleingFunc.
        /// </summary>
        double SampleingInverseFunc(double y)
        {

            return (Math.Pow(NBOT, y) - 1) / (NBOT - 1);


        }
        /// <summary>
        /// Maps a level parameter x to a field value as log base NBOT of ((NBOT - 1) * x + 1). If
        /// NBOT were 10, x = 0.5 would give log10(5.5), about 0.74, pushing evenly spaced
        /// parameters toward higher field values.
        /// </summary>
        double SampleingFunc(double x)
        {


            return Math.Log((NBOT - 1) * x + 1, NBOT);
        }




        /// <summary>
        /// Fills radius, centroid and entropy on each line. The three loops must run in this order,
        /// because entropy reads the centroid set in the second loop.
        /// </summary>
        void ComputeIsolinesProperties(List<Isoline> lineList)
        {
            Isoline line3d;
            //radius
            double length;
            foreach (var lp in lineList)
            {
                line3d = lp;
                length = 0;
                foreach (var segp in line3d.segments)
                {
                    var seg = segp;
                    length += (seg.P1 - seg.P2).Length();
                }
                // Radius is that of a circle with the same total length. A length of 6.283 gives a
                // radius of about 1.
                line3d.radius = length / Math.PI / 2;
            }

            //center
            Vector3d centroid;
            foreach (var lp in lineList)
            {
                line3d = lp;
                centroid = default(Vector3d);
                foreach (var segp in line3d.segments)
                {
                    var seg = segp;
                    centroid += (seg.P1 + seg.P2) / 2;
                }
                // The centroid is the plain average of segment midpoints, not weighted by segment
                // length.
                line3d.centroid = centroid / line3d.segments.Length;

            }



            //entropy of the isolines
            foreach (var lp in lineList)
            {
                line3d = lp;

                centroid = line3d.centroid;
                //理论上越接近均匀分布，越是良好的候选环，熵也就越大
                double[] pv = new double[line3d.segments.Length];
                int i = 0;
                double sum = 0;
                foreach (var segp in line3d.segments)
                {
                    var seg = segp;
                    pv[i] = ((seg.P1 + seg.P2) / 2 - centroid).Length();
                    sum += pv[i++];
                }
                for (i = 0; i < pv.Length; ++i)
                {

                    // After dividing by the sum, the distances form a probability distribution
                    // that adds up to 1.
                    pv[i] /= sum;
                }

                double qq = 0;
                for (i = 0; i < pv.Length; ++i)
                {
                    // This is Shannon entropy in natural log. Four midpoints equally far from the
                    // centroid give p = 0.25 each and an entropy of ln 4, about 1.386, the largest
                    // possible for four segments.
                    qq += -(pv[i] * Math.Log(pv[i]));
                }
                line3d.entropy = qq;

            }




        }
    }
}
