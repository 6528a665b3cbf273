/*
 * Holds helpers for the isoline segmenter that score 1-D descriptor profiles, compute mesh
 * statistics, Laplacian matrices and angle-defect curvature, and draw fronts and face lists with
 * OpenGL. Two routines turn results into per-face segment labels in segFaceIndex and segRegionNum.
 * FindFinalSegmentation does this from the faces crossed by the final isolines, and SegFace does
 * it from per-vertex labels in segVertexIndex. LoadSegmentation fills the same two fields from a
 * file that SaveSegmentation writes. Whenever faces, vertices or normals are read, index v starts
 * at v*3 in the flat arrays, written as (v << 1) + v.
 */
using System;
using Tao.OpenGl;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using MyGeometry;

namespace IsolineSegmentation
{
    public partial class IsolineSegmenter : MeshView.IMeshDisplay
    {
        /// <summary>
        /// Scores how far the profile u is from mirror symmetry by pairing u[i] with u[len-1-i]
        /// over the first half. Each pair adds its relative difference |a-b|/(a+b), and the weights
        /// shrink geometrically from the ends inward. The result is the weighted mean, so a
        /// perfectly mirrored profile gives 0. If a pair sums to 0, its term is NaN.
        /// </summary>
        public double ComputeSelfSymmetry(double[] u)
        {
            int len = u.Length;
            // t pairs are compared, and for an odd length the middle element is never used.
            int t = len >> 1;

            double res = 0;
            // The decay factor depends on t. For len 6, t is 3 and scale is 0.5, so the weights
            // for i = 0, 1, 2 are 1, 0.5 and 0.25.
            double scale = 1 - 1.0 / (t - 1);
            double cv_sum = 0;
            for (int i = 0; i < t; i++)
            {
                int b = len - i - 1;
                double value = Math.Abs(u[i] - u[b]);
                double sum = u[i] + u[b];
                double cur_w = Math.Pow(scale, i);
                res += cur_w * (value / sum);
                cv_sum += cur_w;
            }
            // Dividing by the sum of the weights makes this a weighted average rather than a
            // weighted sum, so profiles of different lengths give scores in the same range.
            res /= cv_sum;
            return res;
        }
        /// <summary>
        /// Measures the spread of u as the root of the summed squared deviations from the mean,
        /// divided by the length. For [1, 3] the mean is 2, the squared deviations sum to 2, and
        /// the result is sqrt(2)/2, about 0.707.
        /// </summary>
        public double ComputeVariation(double[] u)
        {
            int len = u.Length;
            int t = len >> 1;

            double avg_dv = 0;
            int c;
            for (c = 0; c < len; c++)
            {
                avg_dv += u[c];
            }
            avg_dv /= len;

            double res = 0;
            for (c = 0; c < len; c++)
            {
                double dv = u[c] - avg_dv;
                res += dv * dv;
            }
            // This divides the root of the sum by len, not by sqrt(len), so it is not the usual
            // standard deviation.
            return Math.Sqrt(res) / len;
        }
        /// <summary>
        /// Turns per-face votes into per-vertex votes by averaging faceVotes over the faces around
        /// each vertex in AdjVF. It does nothing when there are no face votes. A vertex with no
        /// incident faces would divide 0 by 0 and get NaN.
        /// </summary>
        private void GetVertexVotes()
        {
            if (faceVotes == null) return;
            vertexVotes = new double[mesh.VertexCount];
            for (int i = 0; i < mesh.VertexCount; i++)
            {
                double s = 0;
                foreach (int c in mesh.AdjVF[i])
                    s += faceVotes[c];
                vertexVotes[i] = s / mesh.AdjVF[i].Length;
            }
        }
        public bool ShowFacesOnStroke
        {
            get { return ai; }
            set { ai = value; }
        }
        public bool ShowFronts
        {
            get { return aj; }
            set { aj = value; }
        }

        /// <summary>
        /// Draws front1 in yellow, front2 in cyan and vertexOnStrokes in red as enlarged points,
        /// all inside one GL_POINTS batch. It returns early unless both fronts are present.
        /// </summary>
        private void DrawFronts()
        {
            Mesh mesh = this.mesh;
            if ((front1 == null) || (front2 == null))
                return;
            double[] x = mesh.VertexPos;
            // draw the vertices on strokes
            Gl.glPointSize(featurePointSize);
            Gl.glBegin(Gl.GL_POINTS);
            int vIdx; int p;
            Gl.glColor3ub(255, 255, 0);
            foreach (int v in front1)
            {
                vIdx = v;
                // Computes 3*vIdx, the offset of the vertex's x coordinate in the flat position
                // array. For vertex 5 this is offset 15.
                p = (vIdx << 1) + vIdx;
                Gl.glVertex3d(x[p], x[p + 1], x[p + 2]);
            }

            Gl.glColor3ub(0, 255, 255);
            foreach (int v in front2)
            {
                vIdx = v;
                p = (vIdx << 1) + vIdx;
                Gl.glVertex3d(x[p], x[p + 1], x[p + 2]);
            }

            Gl.glColor3ub(255, 0, 0);
            foreach (int v in vertexOnStrokes)
            {
                vIdx = v;
                p = (vIdx << 1) + vIdx;
                Gl.glVertex3d(x[p], x[p + 1], x[p + 2]);
            }
            Gl.glEnd();
            // Point size is put back to 1 so that later point drawing is not enlarged.
            Gl.glPointSize(1);
        }
        /// <summary>
        /// Draws the given faces as lit, smooth-shaded red triangles. The per-vertex normal and
        /// position are read straight from the mesh arrays through raw pointers.
        /// </summary>
        unsafe private void DrawFaces(List<int> faces)
        {
            if (faces == null)
                return;

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            // fixed pins both arrays, so the garbage collector cannot move them while OpenGL holds
            // pointers into them. Pointer arithmetic such as v + v1 * 3 addresses vertex v1 inside
            // the pinned block.
            fixed (double* v = &mesh.VertexPos[0])
            fixed (double* n = &mesh.VertexNormal[0])
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (System.IntPtr)v);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (System.IntPtr)n);
                Gl.glColor3ub(255, 0, 0);
                Gl.glBegin(Gl.GL_TRIANGLES);
                int fIdx;
                int p, v1, v2, v3;
                foreach (int f in faces)
                {
                    fIdx = f;
                    // Each face owns three consecutive entries in FaceIndex, starting at 3*fIdx.
                    p = (fIdx << 1) + fIdx;
                    v1 = mesh.FaceIndex[p];
                    v2 = mesh.FaceIndex[p + 1];
                    v3 = mesh.FaceIndex[p + 2];
                    // Each normal is issued before its vertex, because in immediate mode a vertex
                    // takes whatever normal is current.
                    Gl.glNormal3dv((System.IntPtr)(n + v1 * 3));
                    Gl.glVertex3dv((System.IntPtr)(v + v1 * 3));
                    Gl.glNormal3dv((System.IntPtr)(n + v2 * 3));
                    Gl.glVertex3dv((System.IntPtr)(v + v2 * 3));
                    Gl.glNormal3dv((System.IntPtr)(n + v3 * 3));
                    Gl.glVertex3dv((System.IntPtr)(v + v3 * 3));
                }
                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }
            // Lighting is switched back off so that drawing after this call is unlit.
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Sends ringsScores to the program's data display for this view. It does nothing while no
        /// scores exist. The overload below does the same for any score array.
        /// </summary>
        public void SetData()
        {
            if (ringsScores != null)
                Program.DisplayData(ringsScores, ViewIndex);
        }
        public void SetData(double[] score)
        {
            if (score != null)
                Program.DisplayData(score, ViewIndex);
        }
        /// <summary>
        /// When the harmonic field is the chosen scalar field, the same value is assigned again
        /// through the ShowScalarField property. The radius distribution display is then refreshed
        /// for the current feature point or pair.
        /// </summary>
        void UpdateData()
        {
            if (scalarField == ScalarField.Harmonic)
            {
                ShowScalarField = ScalarField.Harmonic;
            }
            UpdateDisplayRadiusDistribution();
        }
        /// <summary>
        /// Steps cyclically to the next feature pair when pairwise descriptors are shown, and to
        /// the next feature point otherwise. Stepping past the last one wraps to 0.
        /// </summary>
        public void NextFP()
        {
            if (showPairwiseDescriptors)
            {
                crtPairNumber++;
                // The modulo wraps the index, so with 4 pairs index 3 becomes 0.
                crtPairNumber %= featurePairs.Length;
                UpdateData();
            }
            else
            {
                if (featurePoints.Length > 0)
                {
                    crtFPNumber++;
                    crtFPNumber %= featurePoints.Length;
                    UpdateData();
                }
            }
        }
        public void PrevFP()
        {
            if (showPairwiseDescriptors)
            {
                // Adding Length-1 and then taking the modulo steps back by one without going
                // negative. With 5 entries, index 0 becomes 4 and index 3 becomes 2.
                crtPairNumber += featurePairs.Length - 1;
                crtPairNumber %= featurePairs.Length;
                UpdateData();
            }
            else
            {
                if (featurePoints.Length > 0)
                {
                    crtFPNumber += featurePoints.Length - 1;
                    crtFPNumber %= featurePoints.Length;
                    UpdateData();
                }
            }
        }

        /// <summary>
        /// These three methods pass segmentation progress, start and end straight to the main form.
        /// </summary>
        public void UpdateProcess(int step)
        {
            Program.GetFormMain().UpdataSegProcess(step);
        }
        public void EndProcess()
        {
            Program.GetFormMain().EndSegProcess();
        }
        public void BeginProcess()
        {
            Program.GetFormMain().BeginProcess();
        }
        /// <summary>
        /// Writes one segment label per line in face order, in the format LoadSegmentation reads
        /// back.
        /// </summary>
        public void SaveSegmentation(System.IO.StreamWriter sw)
        {
            for (int i = 0; i < mesh.FaceCount; i++)
                sw.WriteLine(segFaceIndex[i]);
            // The writer is closed here, so the caller cannot write to it after this call.
            sw.Close();
        }
        /// <summary>
        /// Reads exactly FaceCount lines, one integer label per face. It then sets the region
        /// count, rebuilds the segment colours and switches the display to per-face colouring.
        /// int.Parse throws on a malformed line, and also on the null that ReadLine returns when
        /// the stream ends early.
        /// </summary>
        public void LoadSegmentation(System.IO.StreamReader sr)
        {
            segFaceIndex = new int[mesh.FaceCount];
            int maxSegIdx = -1;
            string str;
            for (int i = 0; i < mesh.FaceCount; i++)
            {
                str = sr.ReadLine();
                segFaceIndex[i] = int.Parse(str);
                if (maxSegIdx < segFaceIndex[i])
                    maxSegIdx = segFaceIndex[i];
            }
            // The region count is taken as the largest label plus one. This assumes the labels run
            // from 0 upward; for labels {0, 2} it gives 3.
            segRegionNum = maxSegIdx + 1;
            GetSegColor();
            SegmentationStyle = ShowSegmentationStyle.By_Face;
        }
        /// <summary>
        /// Returns the area of each face and, as a side effect, stores their sum in totalFaceArea.
        /// It returns null and leaves the total untouched when no mesh is loaded.
        /// </summary>
        double[] GetFaceAreas()
        {
            if (mesh == null)
            {
                return null;
            }
            double[] array = new double[mesh.FaceCount];
            double num = 0.0;
            for (int i = 0; i < mesh.FaceCount; i++)
            {
                array[i] = mesh.ComputeFaceArea(i);
                num += array[i];
            }
            totalFaceArea = num;
            return array;
        }
        /// <summary>
        /// Rescales arr in place to the range [0, 1] by min-max normalisation; for example [2, 4,
        /// 6] becomes [0, 0.5, 1]. A constant array is left unchanged, which avoids dividing by
        /// zero. An empty array is also left unchanged, because neither loop runs.
        /// </summary>
        public void NormalizeData(double[] arr)
        {
            int num = arr.Length;
            double num2 = double.MaxValue;
            double num3 = double.MinValue;
            for (int i = 0; i < num; i++)
            {
                if (arr[i] < num2)
                    num2 = arr[i];
                if (arr[i] > num3)
                    num3 = arr[i];
            }
            if (num3 != num2)
            {
                for (int i = 0; i < num; i++)
                {
                    arr[i] = (arr[i] - num2) / (num3 - num2);
                }
            }
        }
        /// <summary>
        /// Averages the length of every vertex-to-neighbour link listed in AdjVV, so an edge listed
        /// from both of its ends counts twice. cnt is a double, so a mesh with no links gives 0/0,
        /// which is NaN.
        /// </summary>
        double GetAvgEdgeDist()
        {
            double res = 0, cnt = 0;
            int vCount = mesh.VertexCount;
            Vector3d v1 = new Vector3d(); Vector3d v2 = new Vector3d();
            for (int v = 0; v < vCount; v++)
            {
                v1.x = mesh.VertexPos[(v << 1) + v]; v1.y = mesh.VertexPos[(v << 1) + v + 1]; v1.z = mesh.VertexPos[(v << 1) + v + 2];
                foreach (int adjV in mesh.AdjVV[v])
                {
                    v2.x = mesh.VertexPos[(adjV << 1) + adjV]; v2.y = mesh.VertexPos[(adjV << 1) + adjV + 1]; v2.z = mesh.VertexPos[(adjV << 1) + adjV + 2];
                    res += (v1 - v2).Length();
                    cnt++;
                }
            }
            // With no adjacency entries this is 0/0, which is NaN rather than an exception.
            return res / cnt;
        }
        /// <summary>
        /// Averages 1 minus the dot product of the normals at neighbouring vertices over all AdjVV
        /// links.
        /// </summary>
        double GetAvgAngleDist()
        {
            double res = 0, cnt = 0;
            int vCount = mesh.VertexCount;
            Vector3d v1 = new Vector3d(); Vector3d v2 = new Vector3d();
            for (int v = 0; v < vCount; v++)
            {
                v1.x = mesh.VertexNormal[(v << 1) + v]; v1.y = mesh.VertexNormal[(v << 1) + v + 1]; v1.z = mesh.VertexNormal[(v << 1) + v + 2];
                foreach (int adjV in mesh.AdjVV[v])
                {
                    v2.x = mesh.VertexNormal[(adjV << 1) + adjV]; v2.y = mesh.VertexNormal[(adjV << 1) + adjV + 1]; v2.z = mesh.VertexNormal[(adjV << 1) + adjV + 2];
                    // For unit normals, d is 0 when the normals are parallel, 1 when they are
                    // perpendicular and 2 when they are opposite.
                    double d = 1 - v1.Dot(v2);
                    res += d;
                    cnt++;
                }
            }
            return res / cnt;
        }
        /// <summary>
        /// Builds the cotangent-weighted Laplacian, summing each triangle's contribution edge by
        /// edge. The off-diagonal entries are positive and the diagonal entries are negative. Each
        /// row sums to 0, because every weight added off the diagonal is also subtracted on the
        /// diagonal, and the matrix is symmetric.
        /// </summary>
        SparseMatrix CotLaplacianMatrix()
        {
            int vertexCount = mesh.VertexCount;
            int faceCount = mesh.FaceCount;
            SparseMatrix lm = new SparseMatrix(vertexCount, vertexCount);             //laplacian matrix
            for (int i = 0, t = 0; i < faceCount; i++, t += 3)
            {
                int v0 = mesh.FaceIndex[t];
                int v1 = mesh.FaceIndex[t + 1];
                int v2 = mesh.FaceIndex[t + 2];
                MyGeometry.Vector3d p0 = new MyGeometry.Vector3d(mesh.VertexPos, v0 * 3);
                MyGeometry.Vector3d p1 = new MyGeometry.Vector3d(mesh.VertexPos, v1 * 3);
                MyGeometry.Vector3d p2 = new MyGeometry.Vector3d(mesh.VertexPos, v2 * 3);

                // dot/|cross| is cos/sin, so A is the cotangent of the angle at p0, B of the angle
                // at p1 and C of the angle at p2. Each cotangent weights the edge opposite its
                // corner, so A goes to edge v1-v2. An edge shared by two triangles ends up with
                // the sum of both opposite cotangents.
                double A = (p1 - p0).Dot(p2 - p0) / (p1 - p0).Cross(p2 - p0).Length();
                double B = (p2 - p1).Dot(p0 - p1) / (p2 - p1).Cross(p0 - p1).Length();
                double C = (p0 - p2).Dot(p1 - p2) / (p0 - p2).Cross(p1 - p2).Length();
                // A degenerate triangle has a zero-length cross product and gives an infinite or
                // NaN weight here.
                lm.AddValueTo(v1, v1, -A);
                lm.AddValueTo(v1, v2, A);
                lm.AddValueTo(v2, v2, -A);
                lm.AddValueTo(v2, v1, A);

                lm.AddValueTo(v2, v2, -B);
                lm.AddValueTo(v2, v0, B);
                lm.AddValueTo(v0, v0, -B);
                lm.AddValueTo(v0, v2, B);

                lm.AddValueTo(v0, v0, -C);
                lm.AddValueTo(v0, v1, C);
                lm.AddValueTo(v1, v1, -C);
                lm.AddValueTo(v1, v0, C);
            }
            return lm;
        }
        /// <summary>
        /// Builds the same structure as CotLaplacianMatrix but with every per-triangle edge weight
        /// set to 1. An edge shared by two faces therefore gets 2 and a boundary edge gets 1. The
        /// diagonal is the negated sum of its row.
        /// </summary>
        SparseMatrix UniformLaplacianMatrix()
        {
            int vertexCount = mesh.VertexCount;
            int faceCount = mesh.FaceCount;
            SparseMatrix lm = new SparseMatrix(vertexCount, vertexCount);             //laplacian matrix
            for (int i = 0, t = 0; i < faceCount; i++, t += 3)
            {
                int v0 = mesh.FaceIndex[t];
                int v1 = mesh.FaceIndex[t + 1];
                int v2 = mesh.FaceIndex[t + 2];

                double A = 1;
                double B = 1;
                double C = 1;

                lm.AddValueTo(v1, v1, -A);
                lm.AddValueTo(v1, v2, A);
                lm.AddValueTo(v2, v2, -A);
                lm.AddValueTo(v2, v1, A);

                lm.AddValueTo(v2, v2, -B);
                lm.AddValueTo(v2, v0, B);
                lm.AddValueTo(v0, v0, -B);
                lm.AddValueTo(v0, v2, B);

                lm.AddValueTo(v0, v0, -C);
                lm.AddValueTo(v0, v1, C);
                lm.AddValueTo(v1, v1, -C);
                lm.AddValueTo(v1, v0, C);
            }
            return lm;
        }

        /// <summary>
        /// Collects the faces around f in two rings. It first gathers the vertices of the faces
        /// listed in AdjFF for f, then every face incident to any of those vertices.
        /// </summary>
        Set<int> GetNeighborhood_III(int f)
        {
            Set<int> res = new Set<int>();

            Set<int> v = new Set<int>();
            int fIdx, p;
            foreach (int fAdj in mesh.AdjFF[f])
            {
                fIdx = fAdj;
                p = (fIdx << 1) + fIdx;
                for (int i = 0; i < 3; i++)
                {
                    v.Add(mesh.FaceIndex[p + i]);
                }
            }
            // Going through a set of vertices means a vertex shared by several neighbour faces has
            // its fan added once.
            foreach (int _v in v)
            {
                foreach (int _f in mesh.AdjVF[_v])
                {
                    fIdx = _f;
                    res.Add(fIdx);
                }
            }
            return res;
        }

        /// <summary>
        /// Marks a face when any of its three vertices is in concaveVertices. It returns null when
        /// no concave vertices have been computed.
        /// </summary>
        bool[] GetConcaveFace()
        {
            if (concaveVertices == null)
                return null;
            int faceCount = mesh.FaceCount;
            int vertexCount = mesh.VertexCount;
            bool[] concaveFaces = new bool[faceCount];
            for (int i = 0; i < faceCount; i++)
            {
                concaveFaces[i] = false;
                for (int j = 0; j < 3; j++)
                {
                    // (i << 1) + i is 3*i, the start of face i in FaceIndex. The break stops
                    // checking once one corner matches.
                    if (concaveVertices.Contains(mesh.FaceIndex[(i << 1) + i + j]))
                    {
                        concaveFaces[i] = true;
                        break;
                    }
                }
            }
            return concaveFaces;
        }
        /// <summary>
        /// Approximates curvature at each vertex as the absolute angle defect |sum of corner angles
        /// - 2*pi|. Each corner angle comes from the law of cosines on the three edge lengths. A
        /// flat interior vertex with six equilateral triangles sums 6 * pi/3 = 2*pi and gives 0.
        /// Boundary vertices get a large value, because their angles do not go round the full
        /// circle.
        /// </summary>
        double[] GetGaussianCurvature2()
        {
            int vc = mesh.VertexCount;
            int fc = mesh.FaceCount;
            double[] curvatures = new double[vc];
            Vector3d p0 = new Vector3d();
            Vector3d p1 = new Vector3d();
            Vector3d p2 = new Vector3d();
            for (int i = 0; i < vc; i++)
                curvatures[i] = 0;
            for (int i = 0; i < fc; i++)
            {
                int pi = i * 3;
                int v0 = mesh.FaceIndex[pi]; int v1 = mesh.FaceIndex[pi + 1]; int v2 = mesh.FaceIndex[pi + 2];
                p0.x = mesh.VertexPos[(v0 << 1) + v0]; p0.y = mesh.VertexPos[(v0 << 1) + v0 + 1]; p0.z = mesh.VertexPos[(v0 << 1) + v0 + 2];
                p1.x = mesh.VertexPos[(v1 << 1) + v1]; p1.y = mesh.VertexPos[(v1 << 1) + v1 + 1]; p1.z = mesh.VertexPos[(v1 << 1) + v1 + 2];
                p2.x = mesh.VertexPos[(v2 << 1) + v2]; p2.y = mesh.VertexPos[(v2 << 1) + v2 + 1]; p2.z = mesh.VertexPos[(v2 << 1) + v2 + 2];

                double dist0 = (p1 - p2).Length();
                double dist1 = (p2 - p0).Length();
                double dist2 = (p0 - p1).Length();
                double d0 = dist0 * dist0;
                double d1 = dist1 * dist1;
                double d2 = dist2 * dist2;
                double a0 = Math.Acos((d1 + d2 - d0) / (2 * dist1 * dist2));
                double a1 = Math.Acos((d2 + d0 - d1) / (2 * dist2 * dist0));
                double a2 = Math.Acos((d0 + d1 - d2) / (2 * dist0 * dist1));
                // A degenerate triangle, or rounding that pushes the cosine just outside [-1, 1],
                // makes Acos return NaN. This variant throws instead of continuing.
                if (Double.IsNaN(a0) || Double.IsNaN(a1) || Double.IsNaN(a2))
                    throw new Exception();
                curvatures[v0] += a0;
                curvatures[v1] += a1;
                curvatures[v2] += a2;
            }
            // 2*pi is the angle sum around a flat interior vertex, so the result measures the
            // departure from flatness in either direction.
            double avgPI = Math.PI * 2;
            for (int i = 0; i < vc; i++)
                curvatures[i] = Math.Abs(curvatures[i] - avgPI);
            return curvatures;
        }
        /// <summary>
        /// Computes the same absolute angle defect as GetGaussianCurvature2. This variant tolerates
        /// bad triangles instead of throwing.
        /// </summary>
        double[] GetGaussianCurvature()
        {
            int vc = mesh.VertexCount;
            int fc = mesh.FaceCount;
            double[] curvatures_orig = new double[vc];
            Vector3d p0 = new Vector3d();
            Vector3d p1 = new Vector3d();
            Vector3d p2 = new Vector3d();
            for (int i = 0; i < vc; i++)
                curvatures_orig[i] = 0;
            for (int i = 0; i < fc; i++)
            {
                int pi = i * 3;
                int v0 = mesh.FaceIndex[pi]; int v1 = mesh.FaceIndex[pi + 1]; int v2 = mesh.FaceIndex[pi + 2];
                p0.x = mesh.VertexPos[(v0 << 1) + v0]; p0.y = mesh.VertexPos[(v0 << 1) + v0 + 1]; p0.z = mesh.VertexPos[(v0 << 1) + v0 + 2];
                p1.x = mesh.VertexPos[(v1 << 1) + v1]; p1.y = mesh.VertexPos[(v1 << 1) + v1 + 1]; p1.z = mesh.VertexPos[(v1 << 1) + v1 + 2];
                p2.x = mesh.VertexPos[(v2 << 1) + v2]; p2.y = mesh.VertexPos[(v2 << 1) + v2 + 1]; p2.z = mesh.VertexPos[(v2 << 1) + v2 + 2];

                double dist0 = (p1 - p2).Length();
                double dist1 = (p2 - p0).Length();
                double dist2 = (p0 - p1).Length();
                double d0 = dist0 * dist0;
                double d1 = dist1 * dist1;
                double d2 = dist2 * dist2;

                // angle 0, 1, 2
                double a0 = Math.Acos((d1 + d2 - d0) / (2 * dist1 * dist2));
                double a1 = Math.Acos((d2 + d0 - d1) / (2 * dist2 * dist0));
                double a2 = Math.Acos((d0 + d1 - d2) / (2 * dist0 * dist1));

                // The corner angles used for accumulation come from the dot product of the two
                // edge vectors at each corner, divided by the product of their lengths.
                double cosA0 = (p1 - p0).Dot(p2 - p0) / (dist1 * dist2);
                double cosA1 = (p2 - p1).Dot(p0 - p1) / (dist2 * dist0);
                double cosA2 = (p0 - p2).Dot(p1 - p2) / (dist0 * dist1);
                a0 = Math.Acos(cosA0);
                a1 = Math.Acos(cosA1);
                a2 = Math.Acos(cosA2);

                // When any angle is NaN, each corner gets pi/3, the angle of an equilateral
                // triangle, so a degenerate face still adds a plausible share instead of poisoning
                // the sums.
                if (Double.IsNaN(a0) || Double.IsNaN(a1) || Double.IsNaN(a2))
                {
                    curvatures_orig[v0] += Math.PI / 3;
                    curvatures_orig[v1] += Math.PI / 3;
                    curvatures_orig[v2] += Math.PI / 3;
                }
                else
                {
                    curvatures_orig[v0] += a0;
                    curvatures_orig[v1] += a1;
                    curvatures_orig[v2] += a2;
                }
            }
            // This is the same 2*pi flat reference as in the variant above, and the absolute value
            // makes convex and saddle-like vertices both positive.
            double avgPI = Math.PI * 2;
            for (int i = 0; i < vc; i++)
                curvatures_orig[i] = Math.Abs(curvatures_orig[i] - avgPI);
            return curvatures_orig;
        }
        /// <summary>
        /// Maps curvature values to per-vertex colours in vertexCurvatureColors using
        /// colorMapParaCurvature as the colour-map parameter.
        /// </summary>
        private void SetCurvatureColor(double[] curvatures)
        {
            int vertexCount = mesh.VertexCount;
            // The values are copied first because NormalizeData rescales in place, so the caller's
            // curvature array is left untouched.
            double[] meanCurvature = new double[vertexCount];
            Color[] colors = new Color[vertexCount];
            double scale = this.colorMapParaCurvature;
            for (int i = 0; i < vertexCount; i++)
            {
                meanCurvature[i] = curvatures[i];
            }
            NormalizeData(meanCurvature);
            for (int i = 0; i < vertexCount; i++)
            {
                SetColor(meanCurvature[i], scale, ref colors[i]);

            }
            vertexCurvatureColors = colors;
        }

        /// <summary>
        /// Turns the final isolines into face labels. Faces crossed by an isoline segment act as
        /// walls; a flood fill labels the regions between them. Regions of 20 faces or fewer are
        /// then dissolved and their faces relabelled from their neighbours. Finally the labels are
        /// renumbered to be consecutive, and segFaceIndex, segRegionNum and the segment colours are
        /// set.
        /// </summary>
        private void FindFinalSegmentation()
        {
            if (allFinalRings == null)
                return;
            MyGeometry.Mesh mesh = this.mesh;
            int vertexCount = mesh.VertexCount;
            int faceCount = mesh.FaceCount;
            int cntColor, idx;
            bool[] ringFace = new bool[faceCount];
            int[] color = new int[faceCount];
            for (int i = 0; i < faceCount; i++)
            {
                ringFace[i] = false;
                color[i] = -1;
            }
            // Every face that holds a segment of a final ring is marked as a wall face.
            foreach (Isoline ring in allFinalRings)
            {
                foreach (IsolineSegment seg in ring.segments)
                {
                    ringFace[seg.FaceIndex] = true;
                }
            }
            cntColor = 0;
            Stack<int> floodStack = new Stack<int>();
            // Depth-first fill from each unlabelled non-wall face through AdjFF. A wall face that
            // the fill reaches takes the current label but is not expanded, so fills cannot cross
            // an isoline. A wall face never reached stays at -1.
            for (int i = 0; i < faceCount; i++)
            {
                if (color[i] == -1 && !ringFace[i])
                {
                    floodStack.Push(i);
                    while (floodStack.Count > 0)
                    {
                        idx = floodStack.Pop();
                        if (color[idx] == -1)
                        {
                            // The label is checked again after popping, because a face can be
                            // pushed several times before it is visited.
                            color[idx] = cntColor;
                            if (!ringFace[idx])
                                for (int j = 0; j < mesh.AdjFF[idx].Length; j++)
                                {
                                    if (color[mesh.AdjFF[idx][j]] == -1)
                                    {
                                        floodStack.Push(mesh.AdjFF[idx][j]);
                                    }
                                }
                        }
                    }
                    cntColor++;
                }
            }
            // remove small faces
            int thresFaceSize = 20;
            // Faces are grouped by label so that small regions can be found. Labels of dissolved
            // regions are not reused, which leaves gaps that the renumbering at the end removes.
            List<int>[] allColorInd = new List<int>[cntColor];
            for (int i = 0; i < cntColor; i++)
            {
                allColorInd[i] = new List<int>();
            }
            for (int i = 0; i < faceCount; i++)
            {
                if (color[i] < 0)
                    continue;
                allColorInd[color[i]].Add(i);
            }
            for (int i = 0; i < cntColor; i++)
            {
                // Regions with 20 faces or fewer are dissolved, putting their faces back to -1 so
                // the queue below can absorb them into neighbouring regions.
                if (allColorInd[i].Count <= thresFaceSize)
                {
                    for (int j = 0; j < allColorInd[i].Count; j++)
                    {
                        color[allColorInd[i][j]] = -1;
                    }
                }
            }
            // Every unlabelled face is queued, including dissolved faces and wall faces that no
            // fill reached.
            Queue<int> floodQueue = new Queue<int>();
            for (int i = 0; i < faceCount; i++)
            {
                if (color[i] == -1)
                {
                    floodQueue.Enqueue(i);
                }
            }
            int forwardAdj, backwardAdj, stalled = 0;
            while (floodQueue.Count > 0)
            {
                idx = floodQueue.Dequeue();
                forwardAdj = 0;
                backwardAdj = 0;
                for (int j = 0; j < mesh.AdjFF[idx].Length; j++)
                {
                    forwardAdj += Math.Abs(color[mesh.AdjFF[idx][j]]);
                    backwardAdj += color[mesh.AdjFF[idx][j]];
                }
                // The only negative label is -1, so forwardAdj - backwardAdj is twice the number
                // of unlabelled neighbours. If the two are equal, all neighbours are labelled. If
                // the difference is 2*Length, all neighbours are unlabelled. Otherwise the
                // neighbours are mixed. For neighbours (-1, 3, 3) the sums are 7 and 5, so the
                // difference is 2: this is the mixed case.
                if (forwardAdj == backwardAdj)
                {
                    // With three labelled neighbours the face takes the majority label; for (4, 4,
                    // 7) it takes 4. When all three differ, or on a boundary face with fewer
                    // neighbours, it takes the first neighbour's label.
                    if (mesh.AdjFF[idx].Length == 3)
                    {
                        if (color[mesh.AdjFF[idx][0]] == color[mesh.AdjFF[idx][1]])
                            color[idx] = color[mesh.AdjFF[idx][0]];
                        else if (color[mesh.AdjFF[idx][0]] == color[mesh.AdjFF[idx][2]])
                            color[idx] = color[mesh.AdjFF[idx][0]];
                        else if (color[mesh.AdjFF[idx][2]] == color[mesh.AdjFF[idx][1]])
                            color[idx] = color[mesh.AdjFF[idx][1]];
                        else
                            color[idx] = color[mesh.AdjFF[idx][0]];
                    }
                    else
                    {
                        color[idx] = color[mesh.AdjFF[idx][0]];
                    }
                }
                else if (forwardAdj - backwardAdj == mesh.AdjFF[idx].Length * 2)
                {
                    // After a whole round of the queue in which no face took a label, the faces
                    // left form pieces with no labelled face: this one starts a label of its own.
                    if (stalled++ < floodQueue.Count)
                        floodQueue.Enqueue(idx);
                    else
                        color[idx] = cntColor++;
                }
                else
                {
                    // In the mixed case the face takes the label of its first labelled neighbour
                    // in AdjFF order.
                    for (int j = 0; j < mesh.AdjFF[idx].Length; j++)
                        if (color[mesh.AdjFF[idx][j]] != -1)
                        {
                            color[idx] = color[mesh.AdjFF[idx][j]];
                            break;
                        }
                }
                // Any progress resets the stall counter, so a face is only given a new label after
                // a full pass of the queue has labelled nothing.
                if (color[idx] != -1)
                    stalled = 0;
            }

            // Counts the faces per label, then replaces each non-empty label with the next
            // consecutive number in ascending label order. For example, labels {0, 2, 5} become
            // {0, 1, 2}. This relies on the queue having labelled every face, so that no -1 is
            // used as an index.
            int[] ren = new int[cntColor];
            for (int i = 0; i < ren.Length; i++)
                ren[i] = 0;
            for (int i = 0; i < faceCount; i++)
                ren[color[i]]++;
            int newColor = 0;
            for (int i = 0; i < ren.Length; i++)
            {
                if (ren[i] != 0)
                {
                    ren[i] = newColor;
                    newColor++;
                }
            }
            for (int i = 0; i < faceCount; i++)
                color[i] = ren[color[i]];

            // GetSegColor runs after the new labels and region count are stored.
            segRegionNum = newColor;
            segFaceIndex = color;
            GetSegColor();
        }
        /// <summary>
        /// Converts per-vertex labels in segVertexIndex into per-face labels in segFaceIndex, then
        /// renumbers them consecutively and sets segRegionNum. It does not rebuild the segment
        /// colours. Labels are assumed to be non-negative, because they index the counting array at
        /// the end.
        /// </summary>
        private void SegFace()
        {
            if (segVertexIndex == null)
                return;
            MyGeometry.Mesh mesh = this.mesh;
            int vertexCount = mesh.VertexCount;
            int faceCount = mesh.FaceCount;
            bool[] remainFaces = new bool[faceCount];
            for (int i = 0; i < faceCount; i++)
            {
                remainFaces[i] = false;
            }
            int[] segFaceIdx = new int[faceCount];
            int pp;
            // A face whose three corners share one label takes that label directly. Every other
            // face goes to the lists below.
            for (int i = 0; i < faceCount; i++)
            {
                pp = i * 3;
                if (segVertexIndex[mesh.FaceIndex[pp]] == segVertexIndex[mesh.FaceIndex[pp + 1]] && segVertexIndex[mesh.FaceIndex[pp]] == segVertexIndex[mesh.FaceIndex[pp + 2]])
                {
                    segFaceIdx[i] = segVertexIndex[mesh.FaceIndex[pp]];
                    remainFaces[i] = true;
                }
            }
            List<int> remainFaceIdx = new List<int>();
            List<int> cutFaceIdx = new List<int>();
            for (int i = 0; i < faceCount; i++)
            {
                if (!remainFaces[i])
                {
                    remainFaceIdx.Add(i);
                }
            }
            int idx;
            // The mixed faces are consumed from the front of the list. A face whose three corners
            // all have different labels is deferred as a cut face. Any other mixed face defines a
            // pair of labels, seg0 and seg1.
            while (remainFaceIdx.Count > 0)
            {
                idx = remainFaceIdx[0];
                if (segVertexIndex[mesh.FaceIndex[idx * 3]] != segVertexIndex[mesh.FaceIndex[idx * 3 + 1]] && segVertexIndex[mesh.FaceIndex[idx * 3]] != segVertexIndex[mesh.FaceIndex[idx * 3 + 2]] && segVertexIndex[mesh.FaceIndex[idx * 3 + 1]] != segVertexIndex[mesh.FaceIndex[idx * 3 + 2]])
                {
                    cutFaceIdx.Add(idx);
                    remainFaceIdx.RemoveAt(0);
                }
                else
                {
                    remainFaceIdx.RemoveAt(0);
                    // find a band
                    List<int> thisStrip = new List<int>();
                    thisStrip.Add(idx);
                    List<int> rmFaceIdx = new List<int>();
                    int remainCnt = remainFaceIdx.Count;
                    // seg0 is the label of the face's first corner, and seg1 is the other label
                    // among its corners.
                    int seg0 = segVertexIndex[mesh.FaceIndex[idx * 3]];
                    int seg1;
                    if (segVertexIndex[mesh.FaceIndex[idx * 3 + 1]] != seg0)
                    {
                        seg1 = segVertexIndex[mesh.FaceIndex[idx * 3 + 1]];
                    }
                    else
                    {
                        seg1 = segVertexIndex[mesh.FaceIndex[idx * 3 + 2]];
                    }
                    int t;
                    // Scans the mixed faces that are left. Any three-label face found is moved to
                    // the cut list. Every face touching both seg0 and seg1 joins the strip,
                    // wherever it lies on the mesh, so the strip gathers the whole border between
                    // those two labels.
                    for (int j = 0; j < remainCnt; j++)
                    {
                        t = remainFaceIdx[j] * 3;
                        if (segVertexIndex[mesh.FaceIndex[t]] != segVertexIndex[mesh.FaceIndex[t + 1]] && segVertexIndex[mesh.FaceIndex[t]] != segVertexIndex[mesh.FaceIndex[t + 2]] && segVertexIndex[mesh.FaceIndex[t + 1]] != segVertexIndex[mesh.FaceIndex[t + 2]])
                        {
                            cutFaceIdx.Add(remainFaceIdx[j]);
                            rmFaceIdx.Add(remainFaceIdx[j]);
                        }
                        else if ((segVertexIndex[mesh.FaceIndex[t]] == seg0 || segVertexIndex[mesh.FaceIndex[t + 1]] == seg0 || segVertexIndex[mesh.FaceIndex[t + 2]] == seg0))
                        {
                            if ((segVertexIndex[mesh.FaceIndex[t]] == seg1 || segVertexIndex[mesh.FaceIndex[t + 1]] == seg1 || segVertexIndex[mesh.FaceIndex[t + 2]] == seg1))
                            {
                                thisStrip.Add(remainFaceIdx[j]);
                                rmFaceIdx.Add(remainFaceIdx[j]);
                            }
                        }
                    }
                    // The collected faces are removed from the work list so that they are not
                    // processed again by the outer loop.
                    while (rmFaceIdx.Count > 0)
                    {
                        remainFaceIdx.Remove(rmFaceIdx[0]);
                        rmFaceIdx.RemoveAt(0);
                    }
                    // A strip of one face is decided by a vote: it takes the label that appears
                    // most often among the corners of its AdjFF neighbours. A shared corner is
                    // counted once per neighbour face that has it.
                    if (thisStrip.Count == 1)
                    {
                        Dictionary<int, int> vCnt = new Dictionary<int, int>();
                        foreach (int v in mesh.AdjFF[thisStrip[0]])
                        {
                            idx = v;
                            if (vCnt.ContainsKey(segVertexIndex[mesh.FaceIndex[idx * 3]]))
                                vCnt[segVertexIndex[mesh.FaceIndex[idx * 3]]] += 1;
                            else
                                vCnt.Add(segVertexIndex[mesh.FaceIndex[idx * 3]], 1);
                            if (vCnt.ContainsKey(segVertexIndex[mesh.FaceIndex[idx * 3 + 1]]))
                                vCnt[segVertexIndex[mesh.FaceIndex[idx * 3 + 1]]] += 1;
                            else
                                vCnt.Add(segVertexIndex[mesh.FaceIndex[idx * 3 + 1]], 1);
                            if (vCnt.ContainsKey(segVertexIndex[mesh.FaceIndex[idx * 3 + 2]]))
                                vCnt[segVertexIndex[mesh.FaceIndex[idx * 3 + 2]]] += 1;
                            else
                                vCnt.Add(segVertexIndex[mesh.FaceIndex[idx * 3 + 2]], 1);
                        }
                        int maxCnt = int.MinValue;
                        int maxIdx = 0;
                        foreach (KeyValuePair<int, int> maxC in vCnt)
                        {
                            if (maxCnt < maxC.Value)
                            {
                                maxCnt = maxC.Value;
                                maxIdx = maxC.Key;
                            }
                        }
                        segFaceIdx[thisStrip[0]] = maxIdx;
                    }
                    else
                    {
                        // For a longer strip, the corners of all strip faces are counted. Corners
                        // labelled seg0 add to s1 and all others to s2. The whole strip gets seg0
                        // only if s1 > s2. For two faces (seg0, seg0, seg1) and (seg0, seg1,
                        // seg1), s1 = s2 = 3, so the strip takes seg1.
                        int s1 = 0, s2 = 0;
                        for (int j = 0; j < thisStrip.Count; j++)
                        {
                            t = thisStrip[j] * 3;
                            for (int k = 0; k < 3; k++)
                            {
                                if (segVertexIndex[mesh.FaceIndex[t + k]] == seg0)
                                    s1++;
                                else
                                    s2++;
                            }
                        }
                        if (s1 > s2)
                        {
                            for (int j = 0; j < thisStrip.Count; j++)
                            {
                                segFaceIdx[thisStrip[j]] = seg0;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < thisStrip.Count; j++)
                            {
                                segFaceIdx[thisStrip[j]] = seg1;
                            }
                        }
                    }
                    thisStrip.Clear();
                    rmFaceIdx.Clear();
                }
            }
            // Each three-label cut face takes the most frequent corner label among its AdjFF
            // neighbours, using the same vote as for single-face strips.
            while (cutFaceIdx.Count > 0)
            {
                idx = cutFaceIdx[0];
                cutFaceIdx.RemoveAt(0);
                Dictionary<int, int> vCnt = new Dictionary<int, int>();
                foreach (int v in mesh.AdjFF[idx])
                {
                    pp = v;
                    if (vCnt.ContainsKey(segVertexIndex[mesh.FaceIndex[pp * 3]]))
                        vCnt[segVertexIndex[mesh.FaceIndex[pp * 3]]] += 1;
                    else
                        vCnt.Add(segVertexIndex[mesh.FaceIndex[pp * 3]], 1);
                    if (vCnt.ContainsKey(segVertexIndex[mesh.FaceIndex[pp * 3 + 1]]))
                        vCnt[segVertexIndex[mesh.FaceIndex[pp * 3 + 1]]] += 1;
                    else
                        vCnt.Add(segVertexIndex[mesh.FaceIndex[pp * 3 + 1]], 1);
                    if (vCnt.ContainsKey(segVertexIndex[mesh.FaceIndex[pp * 3 + 2]]))
                        vCnt[segVertexIndex[mesh.FaceIndex[pp * 3 + 2]]] += 1;
                    else
                        vCnt.Add(segVertexIndex[mesh.FaceIndex[pp * 3 + 2]], 1);
                }
                int maxCnt = int.MinValue;
                int maxIdx = 0;
                foreach (KeyValuePair<int, int> maxC in vCnt)
                {
                    if (maxCnt < maxC.Value)
                    {
                        maxCnt = maxC.Value;
                        maxIdx = maxC.Key;
                    }
                }
                segFaceIdx[idx] = maxIdx;
            }
            // The largest label plus one sizes the count array. The labels in use are then
            // renumbered consecutively, in the same way as at the end of FindFinalSegmentation.
            segRegionNum = -1;
            for (int i = 0; i < segFaceIdx.Length; i++)
            {
                if (segRegionNum < segFaceIdx[i])
                    segRegionNum = segFaceIdx[i];
            }
            segRegionNum++;
            int[] ss = new int[segRegionNum];
            for (int i = 0; i < ss.Length; i++)
            {
                ss[i] = 0;
            }
            for (int i = 0; i < faceCount; i++)
            {
                ss[segFaceIdx[i]]++;
            }
            int cc = 0;
            for (int i = 0; i < ss.Length; i++)
            {
                if (ss[i] != 0)
                {
                    ss[i] = cc;
                    cc++;
                }
            }
            for (int i = 0; i < faceCount; i++)
                segFaceIdx[i] = ss[segFaceIdx[i]];
            segRegionNum = cc;
            segFaceIndex = segFaceIdx;
        }
        private void FindFinalSegmentationSmooth()
        {

        }
        /// <summary>
        /// Recursive flood fill that gives crt_seg_idx to every face reachable from this_face_idx.
        /// It stops at faces already labelled, so the caller must first set seg_face_idx to -1 for
        /// the faces to be filled.
        /// </summary>
        private void GetFaceSeg(int this_face_idx, int crt_seg_idx, ref int[] seg_face_idx, ref bool[] is_face_cut)
        {
            if (seg_face_idx[this_face_idx] != -1)
                return;
            seg_face_idx[this_face_idx] = crt_seg_idx;

            // An uncut face spreads the label to all of its neighbours. A cut face spreads it only
            // to other cut faces, so a band of cut faces joins the first region that reaches it
            // without leaking the label into the region beyond.
            if (!is_face_cut[this_face_idx])
            {
                for (int i = 0; i < mesh.AdjFF[this_face_idx].Length; i++)
                    GetFaceSeg(mesh.AdjFF[this_face_idx][i], crt_seg_idx, ref seg_face_idx, ref is_face_cut);
            }
            else
            {
                for (int i = 0; i < mesh.AdjFF[this_face_idx].Length; i++)
                    if (is_face_cut[mesh.AdjFF[this_face_idx][i]])
                        GetFaceSeg(mesh.AdjFF[this_face_idx][i], crt_seg_idx, ref seg_face_idx, ref is_face_cut);
            }
        }
    }
}
