/*
 * Colors and draws the mesh for the segmenter, and solves the scalar field that the coloring
 * shows. SetColor turns field values into a blue-to-red ramp. GetCrtFieldColor and SetFieldColor
 * store that ramp per vertex in fieldColors, which DrawSegField later reads.
 * ComputeHarmonic_Cholmod builds and factors a sparse least-squares system with soft constraints
 * at source and sink vertices. It stores the solver and the two sets, so that
 * UpdateHarmonic_Cholmod can only run after it and then swaps constraints by updating the
 * factorization. Display is the per-frame entry point, drawing the surface color maps before the
 * lines, points and text labels layered over them.
 */
using MyGeometry;

using Tao.OpenGl;
using Tao.Platform.Windows;

using System;
using System.Collections.Generic;
using System.Drawing;

namespace IsolineSegmentation
{
    //Drawing, Windows etc.
    public partial class IsolineSegmenter
    {
        #region get colors

        /// <summary>
        /// Flood-fills faces across AdjFF with the label crt_seg_idx, where -1 in seg_face_idx
        /// marks an unlabeled face. A cut face is labeled but does not pass the label on, so cut
        /// faces form the border of each region.
        /// </summary>
        private void GetFaceSeg2(int this_face_idx, int crt_seg_idx, ref int[] seg_face_idx, ref bool[] is_face_cut)
        {
            // An already labeled face ends the recursion; this also keeps cycles in the adjacency
            // from looping forever.
            if(seg_face_idx[this_face_idx] != -1)
                return;

            seg_face_idx[this_face_idx] = crt_seg_idx;
            // Writes each newly labeled face index to the program's text output.
            Program.OutputText(this_face_idx.ToString(), true);
            // The cut test comes after the assignment so that border faces still belong to the
            // region that reached them first.
            if (is_face_cut[this_face_idx])
            { return; }

            for (int i = 0; i < mesh.AdjFF[this_face_idx].Length; i++)
            {
                GetFaceSeg2(mesh.AdjFF[this_face_idx][i], crt_seg_idx, ref  seg_face_idx, ref is_face_cut);
            }
        }
        public void GetSegColor()
        {
            // With no regions segColors is left as it was.
            if (segRegionNum > 0)
            {
                segColors = new Color[segRegionNum];
                Random rand = new Random();
                for (int i = 0; i < segColors.Length; i++)
                {
                    // Random.Next excludes its upper bound, so each channel falls in 0..254.
                    segColors[i] = Color.FromArgb(rand.Next(0, 255), rand.Next(0, 255), rand.Next(0, 255));
                }
            }
        }

        /// <summary>
        /// Maps v to a four-stop ramp: blue to cyan on [0, para), cyan to green on [para, 0.5),
        /// green to yellow on [0.5, 1-para), yellow to red on [1-para, 1]. Each part is linear and
        /// matches its neighbor at the joins as long as 0 &lt; para &lt; 0.5. Example with para =
        /// 0.25 and v = 0.125: r = 0, g = 0.5, b = 1, giving (0, 127, 255).
        /// </summary>
        private void SetColor(double v, double para, ref Color c)
        {
            // White is the start value; each branch overwrites only the channels that vary or
            // vanish on its interval.
            double r = 1, g = 1, b = 1;
            // Clamps v so that values outside [0, 1] take the end colors.
            if (v <= 0)
                v = 0.0;
            else if (v >= 1.0)
                v = 1.0;
           
            if (v < para)
            {
                r = 0;
                g = 1.0 / para * v;
            }
            else if (v < 0.5)
            {
                r = 0;
                // Equals (0.5 - v) / (0.5 - para), so blue falls from 1 at v = para to 0 at v =
                // 0.5 while green stays 1.
                b = (1.0 / (para - 0.5)) * v + 0.5 / (0.5 - para);
            }
            else if (v <  1-para )
            {
                // Equals (v - 0.5) / (0.5 - para), so red rises from 0 at v = 0.5 to 1 at v = 1 -
                // para.
                r = (1.0 / (0.5 - para)) * v + 0.5 / (para - 0.5);
                b = 0;
            }
            else
            {
                // Green falls from 1 at v = 1 - para to 0 at v = 1, leaving pure red at the top.
                g = 1 + (1.0 / para) * (1 - para - v);
                b = 0;
            }

            // The cast truncates, so a channel of 0.5 becomes 127.
            c = Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
        }

        /// <summary>
        /// compute colors for current field values
        /// </summary>
        private void GetCrtFieldColor()
        {
            // With no field for the current feature point, fieldColors keeps its previous
            // contents.
            if (allFieldValues == null || allFieldValues[crtFPNumber] == null)
                return;

            int _vertex_count = mesh.VertexCount;
            double _para = colorMapParaField;
            // The array is only reallocated when the vertex count changes, so repeated calls reuse
            // it.
            if (fieldColors == null || fieldColors.Length != _vertex_count)
            {
                fieldColors = new Color[_vertex_count];
            }
            for (int i = 0; i < _vertex_count; i++)
            {
                // Color is a struct, so passing the array element by ref lets SetColor overwrite
                // it in place.
                SetColor(allFieldValues[crtFPNumber][i],_para, ref fieldColors[i]);
            }
        }

        /// <summary>
        /// compute colors for current starting field/ending field values
        /// </summary>
        private void SetFieldColor(double[] field)
        {
            // field must hold at least VertexCount values; only a null array is rejected.
            if (field == null)
                return;

            int _vertex_count = mesh.VertexCount;
            double _para = colorMapParaField;
            if (fieldColors == null || fieldColors.Length != _vertex_count)
            {
                fieldColors = new Color[_vertex_count];
            }
            for (int i = 0; i < _vertex_count; i++)
            {
                SetColor(field[i], _para, ref fieldColors[i]);
            }
        }

        /// <summary>
        /// Builds an overdetermined system whose first VertexCount rows are a cotangent Laplacian
        /// and whose extra rows, one per source then sink vertex, hold the weight B at that vertex.
        /// The right side is nonzero only at sinks, so sources are pulled toward 0 and sinks toward
        /// 1 while the interior stays smooth. The solver and the sets are kept for
        /// UpdateHarmonic_Cholmod.
        /// </summary>
        private double[] ComputeHarmonic_Cholmod(Set<int> source, Set<int> sink)
        {
            int _num_of_vertex = mesh.VertexCount;
            // Rows: one per vertex plus one per constrained vertex; columns stay at the vertex
            // count.
            int _num_of_dim = _num_of_vertex + source.Count + sink.Count;
            double _B_para = options.BoundaryConstraintWeight;

            // Each call builds a new matrix, so any earlier solver is released before it is
            // replaced.
            if (sparseSolver != null)
                sparseSolver.Release();

            sparseSolver = new MyCholmodSolver.CholmodSolver();
            sparseSolver.InitializeMatrixA(_num_of_dim, _num_of_vertex);

            #region A matrix

            int _f_idx = 0, _3k = 0;
            int _i_idx_1, _i_idx_2, _i_idx_3;

            Vector3d _v_1, _v_2, _v_3;

            double _w_01, _w_12, _w_20;

            // FaceIndex stores three vertex indices per face, so _3k walks it in steps of three
            // alongside _f_idx.
            for (; _f_idx < mesh.FaceCount; _f_idx++, _3k += 3)
            {
                _i_idx_1 = mesh.FaceIndex[_3k];
                _i_idx_2 = mesh.FaceIndex[_3k + 1];
                _i_idx_3 = mesh.FaceIndex[_3k + 2];

                _v_1 = new Vector3d(mesh.VertexPos, _i_idx_1 * 3);
                _v_2 = new Vector3d(mesh.VertexPos, _i_idx_2 * 3);
                _v_3 = new Vector3d(mesh.VertexPos, _i_idx_3 * 3);

                // Dot over cross length of the two edges leaving a corner is the cotangent of that
                // corner's angle; a right angle gives 0 and a 45-degree angle gives 1.
                _w_01 = ((_v_2 - _v_1).Dot(_v_3 - _v_1)) / (((_v_2 - _v_1).Cross(_v_3 - _v_1)).Length());
                _w_12 = ((_v_3 - _v_2).Dot(_v_1 - _v_2)) / (((_v_3 - _v_2).Cross(_v_1 - _v_2)).Length());
                _w_20 = ((_v_1 - _v_3).Dot(_v_2 - _v_3)) / (((_v_1 - _v_3).Cross(_v_2 - _v_3)).Length());

                // The cotangent at the first corner weights the opposite edge between the second
                // and third vertices: minus on both diagonals, plus on both off-diagonal entries,
                // so each Laplacian row sums to zero.
                sparseSolver.Add_Coef(_i_idx_2, _i_idx_2, -_w_01);
                sparseSolver.Add_Coef(_i_idx_2, _i_idx_3, _w_01);
                sparseSolver.Add_Coef(_i_idx_3, _i_idx_3, -_w_01);
                sparseSolver.Add_Coef(_i_idx_3, _i_idx_2, _w_01);

                // The cotangent at the second corner goes to the opposite edge between the third
                // and first vertices.
                sparseSolver.Add_Coef(_i_idx_3, _i_idx_3, -_w_12);
                sparseSolver.Add_Coef(_i_idx_3, _i_idx_1, _w_12);
                sparseSolver.Add_Coef(_i_idx_1, _i_idx_1, -_w_12);
                sparseSolver.Add_Coef(_i_idx_1, _i_idx_3, _w_12);

                // The cotangent at the third corner goes to the opposite edge between the first
                // and second vertices.
                sparseSolver.Add_Coef(_i_idx_1, _i_idx_1, -_w_20);
                sparseSolver.Add_Coef(_i_idx_1, _i_idx_2, _w_20);
                sparseSolver.Add_Coef(_i_idx_2, _i_idx_2, -_w_20);
                sparseSolver.Add_Coef(_i_idx_2, _i_idx_1, _w_20);
            }

            // _idx runs on across both loops, so sink rows follow directly after the source rows.
            int _idx = 0, _k;

            foreach (var _p in source)
            {
                _k = _p;
                sparseSolver.Add_Coef(_num_of_vertex + _idx++, _k, 1.0 * _B_para);
            }

            foreach (var _p in sink)
            {
                _k = _p;
                sparseSolver.Add_Coef(_num_of_vertex + _idx++, _k, 1.0 * _B_para);
            }

            #endregion

            #region B matrix

            // The right side has one entry per vertex rather than per row: a constraint row of
            // weight B and target 1 contributes B times B at its vertex. Laplacian rows and source
            // rows target 0 and add nothing.
            double[] _B = new double[_num_of_vertex];
            double[] _U = new double[_num_of_vertex];

            foreach (var _p in sink)
            {
                _k = _p;
                _B[_k] = 1.0 * _B_para * _B_para;
            }

            // The array is pinned only while the solver reads the pointer.
            unsafe
            {
                fixed (double* _p_B = _B)
                {
                    sparseSolver.InitializeMatrixB(_p_B, _num_of_vertex, 1);
                }
            }

            #endregion

            // The factorization is made once here; later constraint changes modify it through
            // UpdateHarmonic_Cholmod instead of rebuilding it.
            sparseSolver.InitializeSolver();
            sparseSolver.SetFinalPack(0);
            sparseSolver.Factorize();	// CHolmod factorize


            unsafe
            {
                fixed (double* _p_U = _U)
                {
                    // The solution is written into _U through the pinned pointer.
                    sparseSolver.Linear_Solve(_p_U, true);
                }
            }

            // The sets are stored so that the next update can remove their constraints from the
            // factorization.
            prevSource = source;
            prevSink = sink;
            hasHarmonic = true;
            return _U;
        }
        /// <summary>
        /// update the "harmonic" field for new source and sink sets by updating the factorization
        /// </summary>
        private double[] UpdateHarmonic_Cholmod(Set<int> source, Set<int> sink,double[] geodesic)
        {
            // Needs a factorization and prevSource/prevSink from an earlier
            // ComputeHarmonic_Cholmod. The new constraints are first added to the factorization,
            // then the previous ones are removed, and the sink entries of the right side are moved
            // to the new sinks. When geodesic is given, each sink targets geodesic[k] instead of
            // 1.
            double _B_para = options.BoundaryConstraintWeight;
            int _num_of_vertex = mesh.VertexCount;

            #region update the Matirx C

            // C is a vertex-by-vertex matrix whose diagonal entries carry the constraints to add
            // or remove.
            sparseSolver.InitializeMatrixC(_num_of_vertex, _num_of_vertex);

            int k;
            foreach (var _p in source)
            {
                k = _p;
                sparseSolver.AddCoef_C(k, k, 1.0 * _B_para);
            }

            foreach (var _p in sink)
            {
                k = _p;
                sparseSolver.AddCoef_C(k, k, 1.0 * _B_para);
            }

            // true adds the constraints in C to the factorization.
            if (!sparseSolver.UpdateFactorization(true))
            {
                // A failed update leaves the old constraints in the factorization, so the field
                // is solved afresh for the new sets, which also become the previous ones.
                Program.OutputText("fail to update factorization ...\n", true);
                return ComputeHarmonic_Cholmod(source, sink);
            }


            // Adding minus B to the same entries cancels what was just entered, so that C now
            // holds only the previous sets.
            foreach (var _p in source)
            {
                k = _p;
                sparseSolver.AddCoef_C(k, k, -1.0 * _B_para);
            }

            foreach (var _p in sink)
            {
                k = _p;
                sparseSolver.AddCoef_C(k, k, -1.0 * _B_para);
            }

            // A vertex in both the new and previous sets ends at B here, so it is added once and
            // removed once and its constraint is kept.
            foreach (var _p in prevSource)
            {
                k = _p;
                sparseSolver.AddCoef_C(k, k, 1.0 * _B_para);
            }

            foreach (var _p in prevSink)
            {
                k = _p;
                sparseSolver.AddCoef_C(k, k, 1.0 * _B_para);
            }

            // false removes the previous constraints. On failure this only logs, and the solve
            // below uses the factorization as it stands.
            if (!sparseSolver.UpdateFactorization (false))
            {
                Program.OutputText("fail to downdate factorization ...\n", true);
            }

            // The old sink targets are cleared first; a vertex that stays a sink is set again in
            // the next loop.
            foreach (var _p in prevSink)
            {
                k = _p;
                sparseSolver.SetCoef_B(k,0,0);
            }

            double _f_weight;

            foreach (var _p in sink)
            {
                k = _p;
                // Example: with B = 10 and geodesic[k] = 0.4 the entry is 40, pulling that sink
                // toward 0.4 rather than 1.
                _f_weight = geodesic == null ? 1.0 : geodesic[k];
                sparseSolver.SetCoef_B(k, 0, _f_weight * _B_para * _B_para);
            }

            double[] _U = new double[_num_of_vertex];
            unsafe
            {
                fixed (double* _p_U = _U)
                {
                    sparseSolver.Linear_Solve(_p_U, true);
                }
            }

            #endregion

            // hasHarmonic is left as set by ComputeHarmonic_Cholmod; only the stored sets change.
            prevSource = source;
            prevSink = sink;

            return _U;
        }

        /// <summary>
        /// Maps the values in g onto a five-stop ramp from blue through cyan, lime and orange to
        /// red.
        /// </summary>
        private Color[] GenerateColors(double[] g)
        {
            ColorInterpolater color_pool = new ColorInterpolater();
            color_pool.Color_1 = System.Drawing.Color.Blue;
            color_pool.Color_2 = System.Drawing.Color.Cyan;
            color_pool.Color_3 = System.Drawing.Color.Lime;
            color_pool.Color_4 = System.Drawing.Color.Orange;
            color_pool.Color_5 = System.Drawing.Color.Red;

            Color[] colors = color_pool.InterpolateColors(g);
            return colors;
        }
        #endregion

        #region actual drawing

        /// <summary>
        /// draw all these stuff
        /// </summary>
        public void Display()
        {
            //draw the field and starting point
            if (ShowInitialField || ShowStartingField || ShowScalarField!=ScalarField.None)
            {
                // Any of the three field display modes shows the same per-vertex fieldColors.
                DrawSegField();
            }

            if (ShowStartingPoint)
                DrawPoint(startingPoint, System.Drawing.Color.LightSkyBlue);

            if (showFaceGradient)
            {
                DrawFaceColorMap(faceGradientColors);
            }

            if (showVertexGradient)
            {
                DrawVertexColorMap(vertexGradientColors);
            }

            if (showFaceSumGradient)
            {
                DrawFaceColorMap(faceSumGradientColors);
            }

            if (showFaceScoreColors)
            {
                DrawFaceColorMap(faceScoreColors  );
            }

            if (showPairwisePaths)
            {
                DrawPairwisePaths();
            }
            // Only one segment view is drawn, chosen in the order merged, joint, all, final.
            if (showSegments_Merged)
            {
                DrawMergedSegments();
            }
            else if (showSegments_Joint)
            {
                DrawJointSegments();
            }
            else if (showSegments_All)
            {
                DrawAllSegments();
            }
            else if (showSegments_Final)
            {
                DrawFinalSegments();
            }

            if (showFinalUnstableNodes)
            {
                DrawFinalUnstbleNodes();
            }

            if (ShowIsoSegmentsOnSelectedFace)
            {
                DrawIsoSegmentsOnSelectedFace();
            }

            if (showVertexSumGradient)
            {

                DrawVertexColorMap(vertexSumGradientColors);
            }

            if (showGaussianCurvature)
            {

                DrawVertexColorMap(vertexCurvatureColors);
            }

            if (showSmoothMesh)
            {
                DrawSmoothModel();
            }

            // The segmentation is drawn by face or by vertex; any other style draws none.
            switch(SegmentationStyle)
            {
                case ShowSegmentationStyle.By_Face:
                    DrawSegmentation_Face();
                    break;
                case ShowSegmentationStyle.By_Vertex:
                    DrawSegmentation_Vertex();
                    break;
            }

            //draw the isolines
            if (showAllIsolines)
            {
                DrawAllIsolines();
            }

            // The pair view shows the isolines, paths and scores of the current feature pair in
            // place of the current feature point's isolines.
            if (showPairwiseDescriptors && featurePairs.Length > 0)
            {
                VertexPair _p = featurePairs[crtPairNumber];

                if (_p != null)
                {
                    DrawIsolines(allPairwiseIsolines[_p.I, _p.J]);

                    // For IntrinsicSymmetry the pair shows its Voronoi boundary; for other
                    // algorithms it shows the stored paths between the two feature points.
                    if (options.Algo != Algorithm.IntrinsicSymmetry)
                    {
                        if (showOne2MultiPaths)
                        {
                            int _this_f = _p.I;
                            int _f_count = featurePoints.Length;

                            for (int i = 0; i < _f_count; i++)
                            {
                                if (i == _this_f)
                                {
                                    continue;
                                }
                                else
                                {
                                    List<GNode> _ponits = pairWisePathes[_this_f, i].points;

                                    DrawPath(_ponits);
                                }
                            }
                        }
                        else
                        {
                            DrawPath(pairWisePathes[_p.I, _p.J].points);
                        }
                    }
                    else
                    {

                        DrawSingleIsoline(pairDescriptors[_p.I, _p.J].voronioBoundary);
                    }

                    Vector3d _lt;
                    string _lt_s;

                    // Three scores are printed: variation at the path midpoint, symmetry at the
                    // mesh's max corner, votes at its min corner.
                    _lt = pairDescriptors[_p.I, _p.J].pathMidPoint;
                    _lt_s = pairDescriptors[_p.I, _p.J].variation.ToString();
                    Print3DText(_lt, _lt_s);

                    _lt = mesh.maxCoord;
                    _lt_s = pairDescriptors[_p.I, _p.J].symmetry.ToString();
                    Print3DText(_lt, _lt_s);

                    _lt = mesh.minCoord;
                    _lt_s = pairDescriptors[_p.I, _p.J].votes.ToString();
                    Print3DText(_lt, _lt_s);
                }
            }
            else
            {
                // Skipped when all isolines are on, since the current ones are already among them.
                if (showCrtIsolines && !showAllIsolines)
                {
                    DrawIsolinesOf(crtFPNumber);
                }

            }

            //draw the feature points
            if (showAllCandidateRings)
            {
                DrawAllCandidateRings();
            }

            if (showAllFinalRings)
            {
                DrawAllFinalRings();
            }

            // Matched features replace the plain feature points, and the current pair's labels
            // replace the full index labels.
            if (showMatchedFeaturePoints)
            {
                DrawMatchedFeatures();
            }
            else if (showFP)
            {
                DrawFeaturePoints();
            }

            if (showCrtFeaturePointsIndex)
            {
                DrawCrtFeaturePairIndex();
            }
            else if (ShowFeaturePointsIndex)
            {
                DrawFeaturePointsIndex();
            }

            //draw the current fp and the pair
            if (showPairwiseDescriptors)
            {
                DrawCrtPair();
            }
            else if (showCrtFP)
            {
                DrawCrtFP();
            }

            if (ShowFronts)
                DrawFronts();

        }

        #region help methods

        private void FnRefresh()
        {
            // Asks the main form's mesh view to redraw.
            Program.GetFormMain().GetMeshView().Refresh();
        }

        private void FnDrawSphere(double radius, int slices, double x, double y, double z)
        {
            // Polygon mode and lighting are saved so the forced fill mode does not leak into later
            // drawing.
            Gl.glPushAttrib(Gl.GL_POLYGON_BIT | Gl.GL_LIGHTING_BIT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            // 创建一个二次几何绘制器
            Glu.GLUquadric _gu_ball = Glu.gluNewQuadric();
            // The translation is kept between push and pop so the modelview matrix is unchanged
            // afterwards.
            Gl.glPushMatrix();
            // 设置位置
            Gl.glTranslated(x, y, z);
            // 绘制球体
            Glu.gluSphere(_gu_ball, radius, slices, slices);

            Gl.glPopMatrix();
            // 删除这个绘制器
            Glu.gluDeleteQuadric(_gu_ball);

            Gl.glPopAttrib();
        }

        #endregion

        /// <summary>
        /// in solid, using sphere
        /// </summary>
        private unsafe void DrawFeaturePointsSolid()
        {
            // Each feature point holds a vertex index; times three it gives the x, y and z offsets
            // in VertexPos.
            MyGeometry.Mesh _mesh = mesh;
            if (featurePoints == null)
                return;
            Gl.glEnable(Gl.GL_LIGHTING);
            fixed (double* _p = _mesh.VertexPos)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new System.IntPtr(_p));

                // Spheres are 1.3 times radiusOfFP; DrawPoint uses 1.35 so the starting point
                // stays visible over a feature sphere.
                double _radius = radiusOfFP * 1.3;

                Color _c = colorOfFP;
                Gl.glColor3ub(_c.R, _c.G, _c.B);
                for (int i = 0; i < featurePoints.Length; i++)
                {
                    int _k = featurePoints[i] * 3;
                    FnDrawSphere(_radius, 20, (_mesh.VertexPos[_k]), _mesh.VertexPos[_k + 1], _mesh.VertexPos[_k + 2]);
                }
            }
        }

        #region draw FP

        private void DrawFeaturePoints()
        {
            Mesh _mesh = mesh;
            if (featurePoints == null)
                return;

            double[] data = mesh.VertexPos;

            Gl.glColor3ub(0, 0, 164);
            // Point size is reset to 1 after the points so later point drawing is not enlarged.
            Gl.glPointSize(featurePointSize);


            Gl.glBegin(Gl.GL_POINTS);
            int _pi, _k;

            foreach (int i in featurePoints)
            {
                _pi = i;
                _k = _pi * 3;

                Gl.glVertex3d(data[_k], data[_k + 1], data[_k + 2]);
            }
            Gl.glEnd();
            Gl.glPointSize(1);

        }

        /// <summary>
        /// draw al matched features
        /// </summary>
        private void DrawMatchedFeatures()
        {
            if (features == null)
                return;
            double _radius = radiusOfFP * 1.3;

            Color _c;

            foreach (Feature _f in features)
            {
                // Unmatched features are skipped unless ShowFeaturePointsAll is set.
                if (!ShowFeaturePointsAll && !_f.matched)
                    continue;

                _c = _f.color;
                Gl.glColor3ub(_c.R, _c.G, _c.B);
                FnDrawSphere(_radius, 20, _f.pos.x, _f.pos.y, _f.pos.z);
            }

        }

        /// <summary>
        /// draw the index around the feature points
        /// </summary>
        private void DrawFeaturePointsIndex()
        {
            Mesh _mesh = mesh;
            if (featurePoints == null)
                return;

            double[] data = mesh.VertexPos;
            double[] normal = mesh.VertexNormal;
            Gl.glColor3ub(255, 0, 0);

            int _k;

            for (int i = 0; i < featurePoints.Length; i++)
            {
                _k = featurePoints[i] * 3;
                // The label is moved 0.05 along the vertex normal so that it sits off the surface;
                // the text is the position in featurePoints, not the vertex index.
                Vector3d _it = new Vector3d(data, _k) + 0.05 * new Vector3d(normal, _k);

                Print3DText(_it, i.ToString());
            }
        }

        private void DrawCrtFeaturePairIndex()
        {
            Mesh _mesh = mesh;

            double[] data = mesh.VertexPos;
            double[] normal = mesh.VertexNormal;
            Gl.glColor3ub(255, 0, 0);

            int _k;

            // Expects featurePairs and featurePoints to be filled and crtPairNumber to be a valid
            // index; nothing is checked here.
            VertexPair _p = featurePairs[crtPairNumber];

            int _v_i = featurePoints[_p.I];
            int _v_j = featurePoints[_p.J];

            _k = _v_i * 3;
            Vector3d _it = new Vector3d(data, _k) + 0.05 * new Vector3d(normal, _k);
            Print3DText(_it, _p.I.ToString());

            _k = _v_j * 3;
            _it = new Vector3d(data, _k) + 0.05 * new Vector3d(normal, _k);
            Print3DText(_it, _p.J.ToString());
        }
        public void Print3DText(Vector3d pos, string s)
        {
            // Text starts at the raster position of pos; each character is an offset from the
            // font's display-list base, so one list is called per character.
            Gl.glRasterPos3d(pos.x, pos.y, pos.z);
            // Saving the list bit restores the previous list base afterwards.
            Gl.glPushAttrib(Gl.GL_LIST_BIT);
            Gl.glListBase(Program.GetFormMain().GetMeshView().fontBase);
            Gl.glCallLists(s.Length, Gl.GL_UNSIGNED_SHORT, s);
            Gl.glPopAttrib();
        }
        #endregion

        #region draw pairs

        private void DrawCrtFP()
        {
            Mesh _mesh = mesh;
            if (featurePoints == null || crtFPNumber < 0)
                return;

            double[] data = mesh.VertexPos;

            Gl.glColor3ub(164, 0, 164);

            // Drawn at twice the normal feature point size so it stands out over the others.
            Gl.glPointSize(featurePointSize*2);

            Gl.glBegin(Gl.GL_POINTS);
            int _pi, _k;

            _pi = featurePoints[crtFPNumber];
            _k = _pi * 3;

            Gl.glVertex3d(data[_k], data[_k + 1], data[_k + 2]);
            Gl.glEnd();
            Gl.glPointSize(1);

        }

        private void DrawCrtPair()
        {
            Mesh _mesh = mesh;
            double[] data = _mesh.VertexPos;

            // With no pairs there is nothing to draw; crtPairNumber must index featurePairs.
            if (featurePairs == null || featurePairs.Length < 1)
                return;

            double[] ver = mesh.VertexPos;

            int _k, _s, _k_fp_1, _k_fp_2;

            int _fp_1 = featurePairs[crtPairNumber].I;
            int _fp_2 = featurePairs[crtPairNumber].J;

            // Points are three times the normal size; the first point of the pair uses
            // colorOfCrtFP and the second a fixed color.
            Gl.glPointSize(featurePointSize*3);

            Gl.glBegin(Gl.GL_POINTS);

            Color _c = colorOfCrtFP;

            _k_fp_1 = featurePoints[_fp_1] * 3;
            _k_fp_2 = featurePoints[_fp_2] * 3;
            
            Gl.glColor3ub(_c.R, _c.G, _c.B);
            Gl.glVertex3d(ver[_k_fp_1], ver[_k_fp_1 + 1], ver[_k_fp_1 + 2]);

            Gl.glColor3ub(10, 168, 168);
            Gl.glVertex3d(ver[_k_fp_2], ver[_k_fp_2 + 1], ver[_k_fp_2 + 2]);

            Gl.glEnd();



            // Support pairs index samplePoints, not featurePoints, and both ends of each pair are
            // drawn as points.
            if (pairDescriptors[_fp_1,_fp_2].supportPairs != null)
            {
                Gl.glPointSize(featurePointSize *1.5f);
                Gl.glBegin(Gl.GL_POINTS);
                byte _layer = 0;


                foreach (VertexPair _vp in pairDescriptors[_fp_1, _fp_2].supportPairs)
                {
                    // The color shifts from red toward green by 20 per pair: 192 - _layer wraps
                    // past zero once _layer exceeds 192, and _layer itself wraps past 255 in the
                    // default unchecked context.
                    Gl.glColor3ub((byte)(192 - _layer), (byte)(_layer), 0);

                    _s = samplePoints[_vp.I] * 3;
                    _k = samplePoints[_vp.J] * 3;

                    Gl.glVertex3d(ver[_s], ver[_s + 1], ver[_s + 2]);
                    Gl.glVertex3d(ver[_k], ver[_k + 1], ver[_k + 2]);

                    _layer += 20;
                }

                Gl.glEnd();
            }

            Gl.glPointSize(1);
        }
        #endregion
        /// <summary>
        /// Draw a sphere at the given vertex
        /// </summary>
        private unsafe void DrawPoint(int index, System.Drawing.Color c)
        {
            // -1 means no vertex is selected.
            if (index == -1)
                return;

            MyGeometry.Mesh _mesh = mesh;
            fixed (double* _p = _mesh.VertexPos)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new System.IntPtr(_p));

                double _radius = radiusOfFP * 1.35;
                int _k = index * 3;
                Gl.glColor3ub(c.R, c.G, c.B);
                FnDrawSphere(_radius, 20, (_mesh.VertexPos[_k]), _mesh.VertexPos[_k + 1], _mesh.VertexPos[_k + 2]);
            }
        }

        /// <summary>
        /// draw the final result (field, vertex color, level sets...)
        /// </summary>
        private unsafe void DrawSegField()
        {
            // Expects fieldColors to cover every vertex, as GetCrtFieldColor and SetFieldColor
            // size it.
            if (fieldColors == null)
                return;

            MyGeometry.Mesh _mesh = mesh;

            // Smooth shading blends the three vertex colors across each triangle.
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);          // Back Face Is Filled In
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            // Both arrays stay pinned for the whole glBegin/glEnd block, since the per-vertex
            // calls read through raw pointers into them.
            fixed (double* _p_0 = _mesh.VertexPos)
            {
                fixed (double* _p_1 = _mesh.VertexNormal)
                {
                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new System.IntPtr(_p_0));
                    Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new System.IntPtr(_p_1));

                    Gl.glBegin(Gl.GL_TRIANGLES);
                    for (int i = 0; i < _mesh.FaceCount; i++)
                    {
                        var _v_0 = mesh.FaceIndex[i * 3];
                        var _v_1 = mesh.FaceIndex[i * 3 + 1];
                        var _v_2 = mesh.FaceIndex[i * 3 + 2];

                        Gl.glColor3ub(fieldColors[_v_0].R, fieldColors[_v_0].G, fieldColors[_v_0].B);
                        Gl.glNormal3dv(new System.IntPtr(_p_1 + _v_0 * 3));
                        Gl.glVertex3dv(new System.IntPtr(_p_0 + _v_0 * 3));

                        Gl.glColor3ub(fieldColors[_v_1].R, fieldColors[_v_1].G, fieldColors[_v_1].B);
                        Gl.glNormal3dv(new System.IntPtr(_p_1 + _v_1 * 3));
                        Gl.glVertex3dv(new System.IntPtr(_p_0 + _v_1 * 3));

                        Gl.glColor3ub(fieldColors[_v_2].R, fieldColors[_v_2].G, fieldColors[_v_2].B);
                        Gl.glNormal3dv(new System.IntPtr(_p_1 + _v_2 * 3));
                        Gl.glVertex3dv(new System.IntPtr(_p_0 + _v_2 * 3));
                    }
                    Gl.glEnd();

                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                }
            }

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// draw the mesh with one color per face
        /// </summary>
        private unsafe void DrawFaceColorMap(Color[] face_colors)
        {

            if (face_colors == null)
                return;

            // A color array of the wrong length is ignored rather than drawn.
            if (face_colors.Length != mesh.FaceCount)
                return;

            // Flat shading gives each triangle the single color of its face.
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);          // Back Face Is Filled In
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            Mesh _mesh = mesh;
            fixed (double* _p_vertex = _mesh.VertexPos)
            {
                fixed (double* _p_n = _mesh.FaceNormal)
                {
                    fixed (int* _p_f = _mesh.FaceIndex)
                    {
                        Gl.glBegin(Gl.GL_TRIANGLES);
                        for (int fi = 0, ii = 0; fi < _mesh.FaceCount; fi++, ii += 3)
                        {

                            Gl.glColor3ub(face_colors[fi].R, face_colors[fi].G, face_colors[fi].B);
                            // FaceNormal holds three doubles per face, so ii, which steps by
                            // three, indexes both the normal and the face's vertex triple.
                            Gl.glNormal3dv(new System.IntPtr(_p_n + ii));
                            Gl.glVertex3dv(new System.IntPtr(_p_vertex + _p_f[ii] * 3));
                            Gl.glVertex3dv(new System.IntPtr(_p_vertex + _p_f[ii + 1] * 3));
                            Gl.glVertex3dv(new System.IntPtr(_p_vertex + _p_f[ii + 2] * 3));
                        }

                        Gl.glEnd();
                    }
                }
            }
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// draw the mesh with one color per vertex
        /// </summary>
        private unsafe void DrawVertexColorMap(Color[] vertex_colors)
        {

            if (vertex_colors == null)
                return;

            // A color array of the wrong length is ignored rather than drawn.
            if (vertex_colors.Length != mesh.VertexCount)
                return;

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);          // Back Face Is Filled In
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            fixed (double* _p_v = mesh.VertexPos)
            {
                fixed (double* _p_n = mesh.VertexNormal)
                {
                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new System.IntPtr(_p_v));
                    Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new System.IntPtr(_p_n));

                    Gl.glBegin(Gl.GL_TRIANGLES);
                    // Each corner gets its own color, normal and position, so colors blend across
                    // the face.
                    for (int i = 0; i < mesh.FaceCount; i++)
                    {
                        var _v_0 = mesh.FaceIndex[i * 3];
                        var _v_1 = mesh.FaceIndex[i * 3 + 1];
                        var _v_2 = mesh.FaceIndex[i * 3 + 2];

                        Gl.glColor3ub(vertex_colors[_v_0].R, vertex_colors[_v_0].G, vertex_colors[_v_0].B);
                        Gl.glNormal3dv(new System.IntPtr(_p_n + _v_0 * 3));
                        Gl.glVertex3dv(new System.IntPtr(_p_v + _v_0 * 3));

                        Gl.glColor3ub(vertex_colors[_v_1].R, vertex_colors[_v_1].G, vertex_colors[_v_1].B);
                        Gl.glNormal3dv(new System.IntPtr(_p_n + _v_1 * 3));
                        Gl.glVertex3dv(new System.IntPtr(_p_v + _v_1 * 3));

                        Gl.glColor3ub(vertex_colors[_v_2].R, vertex_colors[_v_2].G, vertex_colors[_v_2].B);
                        Gl.glNormal3dv(new System.IntPtr(_p_n + _v_2 * 3));
                        Gl.glVertex3dv(new System.IntPtr(_p_v + _v_2 * 3));
                    }
                    Gl.glEnd();

                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                }
            }

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// draw the iso-lines
        /// </summary>
        private void DrawAllIsolines()
        {
            // allIsolines holds one list of isolines per field, and every segment is drawn as one
            // line from P1 to P2.
            if (allIsolines == null)
                return;

            #region setup state

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            // Culling is turned off while lines are drawn and turned back on at the end.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            float _width = isolineWidth;
            Gl.glLineWidth(_width);

            Color _c = isolineColor;
            Gl.glColor3ub(_c.R, _c.G, _c.B);

            #endregion

            Gl.glBegin(Gl.GL_LINES);

            foreach (List<Isoline> _ii in allIsolines)
            {
                foreach (Isoline _i in _ii)
                {
                    foreach (IsolineSegment _p in _i.segments)
                    {
                        Gl.glVertex3d(_p.P1.x, _p.P1.y, _p.P1.z);
                        Gl.glVertex3d(_p.P2.x, _p.P2.y, _p.P2.z);
                    }
                }
            }

            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        private void DrawAllPossibleIsolines()
        {
            // Draws every candidate isoline in ColorOfCrtFeaturePoint; an empty list draws
            // nothing.
            if (possibleCandidates == null || possibleCandidates.Count < 1)
                return;

            Color _c = ColorOfCrtFeaturePoint;

            #region setup state

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            float _width = isolineWidth;
            Gl.glLineWidth(_width);
            Gl.glColor3ub(_c.R, _c.G, _c.B);
                
            #endregion

            Gl.glBegin(Gl.GL_LINES);

            foreach (Isoline _i in possibleCandidates)
            {
                    foreach (IsolineSegment _p in _i.segments)
                    {
                        Gl.glVertex3d(_p.P1.x, _p.P1.y, _p.P1.z);
                        Gl.glVertex3d(_p.P2.x, _p.P2.y, _p.P2.z);
                    }
            }

            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        private void DrawIsolinesOf(int field_number)
        {
            if (allIsolineRings == null)
                return;


            // field_number must index allIsolineRings; a null entry is handled by DrawIsolines.
            List<Isoline> _lines = allIsolineRings[field_number];

            DrawIsolines(_lines);
        }

        private void DrawIsolines(List<Isoline> lines)
        {
            // Draws each segment of each isoline in isolineColor with isolineWidth.
            if (lines == null)
                return;

            #region setup state

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            float _width = isolineWidth;
            Gl.glLineWidth(_width);

            Color _c = isolineColor;
            Gl.glColor3ub(_c.R, _c.G, _c.B);

            #endregion

            Gl.glBegin(Gl.GL_LINES);

            foreach (Isoline _ii in lines)
            {
                foreach (IsolineSegment _p in _ii.segments)
                {
                    Gl.glVertex3d(_p.P1.x, _p.P1.y, _p.P1.z);
                    Gl.glVertex3d(_p.P2.x, _p.P2.y, _p.P2.z);
                }
            }

            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        private void DrawSingleIsoline(Isoline line)
        {
            if (line == null )
                return ;

            #region setup state

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            float _width = isolineWidth;
            Gl.glLineWidth(_width);

            // The single isoline is drawn in lime green so that it stands apart from the regular
            // isolines.
            Color _c = Color.LimeGreen;
            Gl.glColor3ub(_c.R, _c.G, _c.B);

            #endregion

            Gl.glBegin(Gl.GL_LINES);

            foreach (IsolineSegment _p in line.segments)
            {
                Gl.glVertex3d(_p.P1.x, _p.P1.y, _p.P1.z);
                Gl.glVertex3d(_p.P2.x, _p.P2.y, _p.P2.z);
            }

            Gl.glEnd();


            // Segment ends are then marked with large magenta points; an end shared by two
            // segments is drawn twice.
            Gl.glColor3ub(255, 0, 255);
            Gl.glPointSize(10);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (IsolineSegment _p in line.segments)
            {
                Gl.glVertex3d(_p.P1.x, _p.P1.y, _p.P1.z);
                Gl.glVertex3d(_p.P2.x, _p.P2.y, _p.P2.z);
            }

            Gl.glEnd();
            Gl.glPointSize(1);



            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        #endregion
    }

}
