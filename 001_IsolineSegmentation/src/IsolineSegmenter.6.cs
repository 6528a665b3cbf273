/*
 * Finds the extremities of a triangle mesh from harmonic fields, removes the ones that lie close
 * together by geodesic distance, and builds isoline descriptors and centroid paths for pairs of
 * the remaining ones. ComputeShapeExtremitiesAndRelatedFields fills featurePoints and
 * allFieldValues, and GetAllPairs turns featurePoints into index pairs i<j in featurePairs.
 * ComputeAllPairwiseDiscriptors takes such pairs, solves one field per pair, extracts its isolines
 * and fills pairDescriptors, pairWisePathes, allPairwiseIsolines and allPairwiseFields.
 * GetFeatures then reads featurePoints and pairWisePathes, so it must run after those steps.
 * FindDistanceFrom is a Dijkstra search over mesh edges that rebuilds the shared vertexRecords
 * array on each call.
 */
using System;
using System.Windows.Forms;

// Using linq
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

// For field display
using Tao.OpenGl;

using MyGeometry;
using Accord.Statistics;

namespace IsolineSegmentation
{
    public partial class IsolineSegmenter : MeshView.IMeshDisplay
    {
        #region local vars

        // static local functionality
        private static double NBOT = 3;
        public class GeoPath
        {
            public int v0 = -1;
            public int v1 = -1;
            public double ratio = 0.0;
            public GeoPath(int _v0, int _v1, double r)
            {
                v0 = _v0;
                v1 = _v1;
                ratio = r;
            }
        }   

        /// <summary>
        /// Maps scalar values to colors by quartile: FindIntervals picks five cut values from the
        /// sorted data, and InterpolateColors blends linearly from one color to the next inside
        /// each band, so each band gets about a quarter of the values whatever their spread.
        /// </summary>
        private class ColorInterpolater
        {
            // find the intervals
            // uniformly map the intervals to specific color ranges
            // assign colors to each value

            private Color color_1 = Color.FromArgb(0xff, 0xff, 0x9f);
            private Color color_2 = Color.FromArgb(0xff, 0xe0, 0xc0);
            private Color color_3 = Color.FromArgb(0xff, 0xc0, 0x80);
            private Color color_4 = Color.FromArgb(0xff, 0xc0, 0xc0);
            private Color color_5 = Color.LightSkyBlue;
            /// <summary>
            /// The cuts are the minimum, the values at 25%, 50% and 75% of the sorted positions,
            /// and the maximum; they keep their last values between calls.
            /// </summary>
            private double cut_value_1 = 0.0;
            private double cut_value_2 = 0.0;
            private double cut_value_3 = 0.0;
            private double cut_value_4 = 0.0;
            private double cut_value_5 = 0.0;

            // public functionality
            public ColorInterpolater()
            {
            }
            public Color Color_1
            {
                get { return color_1; }
                set { color_1 = value; }
            }
            public Color Color_2
            {
                get { return color_2; }
                set { color_2 = value; }
            }
            public Color Color_3
            {
                get { return color_3; }
                set { color_3 = value; }
            }
            public Color Color_4
            {
                get { return color_4; }
                set { color_4 = value; }
            }
            public Color Color_5
            {
                get { return color_5; }
                set { color_5 = value; }
            }

            /// <summary>
            /// Sorts a copy, so datas keeps its order. Indices come from truncated fractions of the
            /// length: with 8 values index1=2, index2=4 and index3=6, so the cuts are sorted[0],
            /// [2], [4], [6] and [7]. On null or empty input it returns before changing any cut
            /// value.
            /// </summary>
            private void FindIntervals(double[] datas)
            {
                List<double> values = new List<double>();
                if (datas == null || datas.Length <= 0) return;
                for (int i = 0; i < datas.Length; i++)
                {
                    values.Add(datas[i]);
                }
                values.Sort();

                int length = datas.Length;
                int index1 = (int)(0.25 * length);
                int index2 = (int)(0.50 * length);
                int index3 = (int)(0.75 * length);
                cut_value_1 = values[0];
                cut_value_2 = values[index1];
                cut_value_3 = values[index2];
                cut_value_4 = values[index3];
                cut_value_5 = values[length - 1];
            }

            /// <summary>
            /// Calls FindIntervals first so that the cuts match this data. The per-channel
            /// differences can be negative; each one is scaled by t, which lies roughly in [0,1),
            /// and added to the lower color of the band.
            /// </summary>
            public Color[] InterpolateColors(double[] datas)
            {
                int dataCount = datas.Length;
                Color[] rt = new Color[dataCount];

                // find the intervals
                FindIntervals(datas);
                int diffR_1_2 = color_2.R - color_1.R;
                int diffR_2_3 = color_3.R - color_2.R;
                int diffR_3_4 = color_4.R - color_3.R;
                int diffR_4_5 = color_5.R - color_4.R;

                int diffG_1_2 = color_2.G - color_1.G;
                int diffG_2_3 = color_3.G - color_2.G;
                int diffG_3_4 = color_4.G - color_3.G;
                int diffG_4_5 = color_5.G - color_4.G;

                int diffB_1_2 = color_2.B - color_1.B;
                int diffB_2_3 = color_3.B - color_2.B;
                int diffB_3_4 = color_4.B - color_3.B;
                int diffB_4_5 = color_5.B - color_4.B;

                // Epsilon keeps each band width above zero, so equal cuts (many repeated values)
                // do not divide by zero; it also keeps t just below 1 at the upper cut.
                double eplison = 0.000001;
                double delta1 = cut_value_2 - cut_value_1 + eplison;
                double delta2 = cut_value_3 - cut_value_2 + eplison;
                double delta3 = cut_value_4 - cut_value_3 + eplison;
                double delta4 = cut_value_5 - cut_value_4 + eplison;

                // uniformly map the intervals
                for (int i = 0; i < dataCount; i++)
                {
                    double v = datas[i];
                    // Starts as white, so a value that passes none of the band tests, such as NaN,
                    // stays white.
                    byte R = 255, G = 255, B = 255;
                    double t;
                    // Everything at or below cut_value_2 uses the first band, and since
                    // cut_value_1 is the minimum, t is not negative for values from this array.
                    // Example: color_1 G=0xff and color_2 G=0xe0, with v midway, give t≈0.5 and
                    // G=(byte)(255-31*0.5)=239 after truncation.
                    if (v <= cut_value_2)
                    {
                        t = ((v - cut_value_1) / delta1);
                        R = (byte)(color_1.R + diffR_1_2 * t);
                        G = (byte)(color_1.G + diffG_1_2 * t);
                        B = (byte)(color_1.B + diffB_1_2 * t);
                    }
                    else if (v > cut_value_2 && v <= cut_value_3)
                    {
                        t = ((v - cut_value_2) / delta2);
                        R = (byte)(color_2.R + diffR_2_3 * t);
                        G = (byte)(color_2.G + diffG_2_3 * t);
                        B = (byte)(color_2.B + diffB_2_3 * t);
                    }
                    else if (v > cut_value_3 && v <= cut_value_4)
                    {
                        t = ((v - cut_value_3) / delta3);
                        R = (byte)(color_3.R + diffR_3_4 * t);
                        G = (byte)(color_3.G + diffG_3_4 * t);
                        B = (byte)(color_3.B + diffB_3_4 * t);
                    }
                    else if (v > cut_value_4 && v <= cut_value_5)
                    {
                        t = ((v - cut_value_4) / delta4);
                        R = (byte)(color_4.R + diffR_4_5 * t);
                        G = (byte)(color_4.G + diffG_4_5 * t);
                        B = (byte)(color_4.B + diffB_4_5 * t);
                    }
                    // The three-argument FromArgb gives full alpha.
                    rt[i] = Color.FromArgb(R, G, B);
                }
                return rt;
            }
        }
        /// <summary>
        /// Vertex record for the Dijkstra search in FindDistanceFrom. Its distance starts at
        /// double.MaxValue, which means not reached yet, and parent points to the previous vertex
        /// on the best path found so far.
        /// </summary>
        public class Node : PriorityQueueElement, IComparable<PriorityQueueElement>
        {
            // identifier
            private int index = -1;

            // priority
            private double distance = double.MaxValue;

            // pointer to its predecessor
            public Node parent = null;

            // priority queue index
            private int pqIndex = -1;

            #region Constructors
            public Node(int index)
            {
                this.index = index;
            }
            #endregion

            #region Accessors
            public int Index { get { return index; } }
            public double Distance { get { return distance; } set { distance = value; } }
            public int PQIndex { get { return pqIndex; } set { pqIndex = value; } }
            #endregion

            #region IComparable members
            /// <summary>
            /// Ascending by distance, so a smaller distance ranks first; other must be a Node,
            /// because the result of the cast is used directly.
            /// </summary>
            public int CompareTo(PriorityQueueElement other)
            {
                Node o = other as Node;
                if (distance < o.distance)
                    return -1;
                else if (distance > o.distance)
                    return 1;
                else return 0;
            }
            #endregion
        }
        /// <summary>
        /// Pairs a feature's position in the features list with its score, to set the visiting
        /// order in TagReducdentFeaturePoints.
        /// </summary>
        private class RingRecord : PriorityQueueElement, IComparable<PriorityQueueElement>
        {
            private int pqIndex = -1;

            // identifier
            public int index = -1;

            // priority
            public double score = double.MaxValue;

            public RingRecord(int _index, double _score)
            {
                index = _index;
                score = _score;
            }
            public int PQIndex
            {
                get { return pqIndex; }
                set { pqIndex = value; }
            }
            /// <summary>
            /// The comparison is inverted: a higher score compares as smaller, so a queue that
            /// removes its minimum returns the highest score first.
            /// </summary>
            public int CompareTo(PriorityQueueElement other)
            {
                RingRecord o = other as RingRecord;
                if (score < o.score)
                    return 1;
                else if (score > o.score)
                    return -1;
                else return 0;
            }
        }
        /// <summary>
        /// One piece of an isoline inside one face, running from P1 to P2.
        /// </summary>
        public class IsolineSegment
        {
            private int face;
            private MyGeometry.Vector3d point1;
            private MyGeometry.Vector3d point2;
            public int FaceIndex {
                get { return this.face; }
                set { this.face = value; }
            }
            public MyGeometry.Vector3d P1 {
                get { return this.point1; }
                set { this.point1 = value; }
            }
            public MyGeometry.Vector3d P2 {
                get { return this.point2; }
                set { this.point2 = value; }
            }
            /// <summary>
            /// Only the first constructor computes length from the endpoints; setting P1 or P2
            /// later leaves length unchanged.
            /// </summary>
            public double length = 0.0;
            public IsolineSegment(int faceIndex, MyGeometry.Vector3d p1, MyGeometry.Vector3d p2)
            {
                FaceIndex = faceIndex;
                P1 = p1;
                P2 = p2;
                length = (p1-p2).Length();
            }
            /// <summary>
            /// Copies the face, both endpoints and the stored length, without recomputing the
            /// length.
            /// </summary>
            public IsolineSegment(IsolineSegment right)
            {
                FaceIndex = right.FaceIndex;
                P1 = right.P1;
                P2 = right.P2;
                length = right.length;
            }
        }
        /// <summary>
        /// One isoline of a pair's field: its segments, plus descriptor values that are filled
        /// later, for example by ComputeIsolinesProperties.
        /// </summary>
        public class Isoline : PriorityQueueElement, IComparable<PriorityQueueElement>
        {
            // identifier
            // the global identifier among all pairs on all pariwise pair partition
            public int index = -1;

            // the local identifier within sets of isolines on one partition
            public int fieldIndex = -1;

            // the actual isoline
            public IsolineSegment[] segments = null;
            public Vector3d centroid;

            // descriptions
            public double radius = 0;
            public double volumeVariation = 0;
            public double initialGradient = 0;
            public double gradient = 0;
            public double inducedCutRatio = 0;
            public double entropy = 0;
            public Vector3d planeNormal;

            // visibility representation
            public List<List<int>> rightStrips = null;
            public List<List<int>> leftStrips = null;

            // priority queue index
            private int pqIndex = -1;
            public Isoline(IsolineSegment[] segs, int id, int fieldId)
            {
                segments = segs;
                index = id;
                fieldIndex = fieldId;
            }

            public int PQIndex { get { return pqIndex; } set { pqIndex = value; } }

            #region IComparable members
            /// <summary>
            /// Equal entropies compare as equal; other must be an Isoline, because the result of
            /// the cast is used directly.
            /// </summary>
            public int CompareTo(PriorityQueueElement other)
            {
                Isoline o = other as Isoline;
                if (entropy < o.entropy)
                    return 1; // desending order, most important one is on front
                else if (entropy > o.entropy)
                    return -1;
                else return 0;
            }
            #endregion
        }

        #endregion

        #region global vars
        /// <summary>
        /// Sends the isoline radii of the current feature pair to the display, in the stored line
        /// order. It returns early when crtFPNumber is negative; when showPairwiseDescriptors is
        /// false it still displays an empty array.
        /// </summary>
        public void UpdateDisplayRadiusDistribution()
        {
            if (crtFPNumber < 0) return;
            List<double> result=new List<double>();
            if (showPairwiseDescriptors)
            {
                int FPIndex_i = featurePairs[crtPairNumber].I;
                int FPIndex_j = featurePairs[crtPairNumber].J;
                foreach (var v in pairDescriptors[FPIndex_i,FPIndex_j].lines)
                {
                    result.Add(v.radius);
                }
            }
            Program.DisplayData(result.ToArray(), ViewIndex);
        }
        /// <summary>
        /// Builds one Feature per extremity, reading its position from the flat vertex array, which
        /// holds three doubles per vertex. Each Feature gets its paths to every other feature in
        /// feature order, skipping itself, so each list has featureCount-1 entries. It reads
        /// pairWisePathes for every ordered pair i≠j, and ComputeAllPairwiseDiscriptors fills both
        /// orders only when Algo is not IntrinsicSymmetry.
        /// </summary>
        public void GetFeatures()
        {
            int fPointsCount = featurePoints.Length;
            features = new Feature[fPointsCount];
            double[] meshPos = mesh.VertexPos;

            int fi = 0;
            foreach(var vIndex in featurePoints)
            {
                Vector3d pos = new Vector3d(meshPos, vIndex * 3);
                features[fi] = new Feature(ViewIndex, fi, vIndex, pos);
                ++fi;
            }

            List<PairwisePath> discriptor;
            for (int fpIndex_i =0; fpIndex_i<fPointsCount;++fpIndex_i)
            {
                discriptor=new List<PairwisePath>();
                for (int fpIndex_j = 0; fpIndex_j < fPointsCount; ++fpIndex_j)
                {
                    if (fpIndex_j == fpIndex_i) continue;
                    discriptor.Add(pairWisePathes[fpIndex_i, fpIndex_j]);
                }
                features[fpIndex_i].discriptor = discriptor;
            }
        }
        #endregion

        #region functionalities
        /// <summary>
        /// Finds extremities by solving harmonic fields again and again. The first field, with
        /// value 0 at the seed and 1 on the seed's neighbours, picks the starting point as the
        /// vertex with the highest value. Each dequeued vertex then gets its own field, and the
        /// strict local extrema of that field join features and the queue. Returns false when the
        /// first field holds NaN, and featurePoints is then left unchanged.
        /// </summary>
        private bool ComputeShapeExtremitiesAndRelatedFields()
        {
            List<int> features=new List<int>();
            int vertCount = mesh.VertexCount;
            Random ran = new Random();
            int index = ran.Next()%vertCount;
            // The seed is vertex 0, because the random draw is overwritten here.
            index = 0;
            initialRandomPoint = index;
            Set<int> zeroConstraints = new Set<int>();
            Set<int> oneConstraints = new Set<int>();
            zeroConstraints.Add(index);
            foreach (int v in mesh.AdjVV[index])
                oneConstraints.Add(v);

            double[] h;
            h = ComputeHarmonic_Cholmod(zeroConstraints, oneConstraints);

            if (double.IsNaN(h[0]))
            {
                Program.OutputText("compute field failed!", true);
                return false;
            }
            // initialField keeps a normalized copy, while h stays unnormalized for the argmax
            // below.
            initialField = h.Clone() as double[];
            NormalizeData(initialField);

            // Find argmax harmonic value
            double fmax = double.MinValue;
            for (int i = 0; i < vertCount; i++)
            {
                if (h[i] > fmax)
                {
                    fmax = h[i];
                    index = i;
                }
            }

            Queue<int> oneQueue = new Queue<int>();
            oneQueue.Enqueue(index);
            startingPoint = index;
            List<double[]> allFields = new List<double[]>();
            int iteration = 0;

            // Each pass dequeues one vertex and solves a field with value 0 there and 1 on its
            // 1-ring, so later fields depend on which extrema the earlier passes found.
            while (oneQueue.Count > 0)
            {

                Program.OutputText(" - iteration " + iteration.ToString()+" ...", false);

                // take out one vertex
                int v = oneQueue.Dequeue();
                Set<int> zeroSet = new Set<int>();
                Set<int> oneSet = new Set<int>();
                foreach (int i in mesh.AdjVV[v])
                    oneSet.Add(i);
                zeroSet.Add(v);

                double[] tmpF = UpdateHarmonic_Cholmod(zeroSet, oneSet, null);
                allFields.Add(tmpF);

                h = tmpF;

                if (iteration == 0)
                {
                    startingField = h.Clone() as double[];
                    NormalizeData(startingField);
                }

                int totalNum = 0;
                // look for local maxima (extremities) and push to queue
                for (int i = 0; i < vertCount; i++)
                {
                    // The sign of the difference to the first neighbour decides whether to test
                    // for a maximum or a minimum, and then every neighbour must differ strictly
                    // with that same sign. A vertex equal to its first neighbour is skipped, and
                    // every vertex needs at least one neighbour.
                    double diff = h[i] - h[mesh.AdjVV[i][0]];
                    if (diff == 0.0)//current point's field value equals that of its first neighbour
                        continue;
                    int signTagger = diff > 0.0 ? 1 : -1;
                    bool gate = true;
                    foreach (int nextIndex in mesh.AdjVV[i])
                    {
                        double tmpdiff = h[i] - h[nextIndex];
                        if (tmpdiff * signTagger <= 0.0)//not strictly above (or below) all of its 1st ring points
                        {
                            gate = false;
                            break;
                        }
                    }
                    if (true == gate)
                    {
                        // The Contains check keeps duplicates out, so an extremum that several
                        // fields find is queued only once.
                        if (!features.Contains(i))
                        {
                            features.Add(i);
                            oneQueue.Enqueue(i);
                            totalNum ++;
                        }
                    }
                }
                Program.OutputText(totalNum.ToString() + "...", true);
                // iteration counts dequeued vertices, not queue levels, so at most four fields are
                // solved and allFields holds at most four.
                iteration++;

                // since for some non-closed mesh, there are quite number of extremities
                // the entire search procedure will never stop
                if (iteration == 4) break;
            }

            Program.OutputText(" - filtering reduncdent points & compute fields for new extremities ...", true);

            //here we perform a non-maxima suppression
            bool[] tags = TagReducdentFeaturePoints(features);
            // The survivors keep their order from features and replace featurePoints, while
            // allFieldValues keeps every field solved in the loop.
            List<int> validFeatures=new List<int>();
            List<double[]> validFields=new List<double[]>();
            int tmpIndex;
            for (int i=0;i<tags.Length;++i)
            {
                if (tags[i])
                {
                    tmpIndex = features[i];
                    validFeatures.Add(tmpIndex);
                }
            }
            featurePoints = validFeatures.ToArray();
            allFieldValues = allFields.ToArray();

            return true;
        }
        /// <summary>
        /// Returns one flag per entry of features, true for each feature that is kept. It computes
        /// geodesic distances from each feature to all vertices; then each kept feature drops any
        /// other feature whose distance is below ratDiference times its own largest distance to a
        /// feature. It also sets avgEdgeDistance and avgAngleDistance as a side effect.
        /// </summary>
        private bool[] TagReducdentFeaturePoints(List<int> features)
        {
            avgEdgeDistance = ComputeAverageEdgeDistance();

            avgAngleDistance = ComputeAverageAngleDistance();
            int featureCount=features.Count;
            double[][] dists=new double[featureCount][];
            int ind=0,index;
            foreach (var i in features)
            {
                index = i;
                dists[ind++] = FindDistanceFrom(index);
            }

            bool[] tags = new bool[featureCount];
            for (int i = 0; i < featureCount; ++i)
                tags[i] = true;

            // lessRedundancyMode picks the visiting order below. With ratDiference 0.15 and a
            // visitor whose maxDist is 10, a feature at distance 1.2 is dropped and one at 1.5 is
            // kept.
            bool lessRedundancyMode=true;
            double ratDiference = 0.15;

            if (lessRedundancyMode)
            {
                // The score is the root mean square of the geodesic distances from feature i to
                // all features, itself included at 0: for distances 0, 3 and 4 it is
                // sqrt(25/3)≈2.89.
                double[] scoreStats = new double[featureCount];
                for (int i = 0; i < featureCount; ++i)
                {
                    double[] crtDist = dists[i];
                    double sumDist = 0.0f;
                    foreach (var j in features)
                    {
                        index = j;
                        sumDist += crtDist[index] * crtDist[index];
                    }
                    scoreStats[i] = (double)System.Math.Sqrt(sumDist / featureCount);
                }
                PriorityQueue oneQua = new PriorityQueue();

                for (int i = 0; i < featureCount; ++i)
                {
                    oneQua.Insert(new RingRecord(i, scoreStats[i]));
                }

                // Features are visited in score order, and a dropped feature is skipped and drops
                // no others. A kept feature visited earlier can still be dropped by a later one,
                // because the ratio uses the visitor's own maxDist, which may be larger.
                while (!oneQua.IsEmpty())
                {
                    RingRecord rr = oneQua.DeleteMin() as RingRecord;
                    int diffIndex = rr.index;
                    if (!tags[diffIndex])
                        continue;
                    double[] crtDists = dists[diffIndex];
                    double maxDist = double.MinValue;
                    for (ind = 0; ind < featureCount; ++ind)
                    {
                        index = features[ind];
                        if (maxDist < crtDists[index])
                        {
                            maxDist = crtDists[index];
                        }
                    }

                    for (ind = 0; ind < featureCount; ++ind)
                    {
                        if (ind == diffIndex)
                            continue;
                        index = features[ind];
                        double rat = crtDists[index] / maxDist;
                        if (rat < ratDiference)
                        {
                            tags[ind] = false;
                        }
                    }
                }            
            }
            else
            {
                // Here features are visited in list order, and each kept feature can drop only
                // entries that come after it.
                for (int ind0 = 0; ind0 < featureCount; ++ind0)
                {
                    if (!tags[ind0])
                        continue;
                    double[] crtDists = dists[ind0];
                    double maxDist = double.MinValue;
                    for (ind = 0; ind < featureCount; ++ind)
                    {
                        index = features[ind];
                        if (maxDist < crtDists[index])
                        {
                            maxDist = crtDists[index];
                        }
                    }

                    for (ind = ind0 + 1; ind < featureCount; ++ind)
                    {
                        index = features[ind];
                        double rat = crtDists[index] / maxDist;
                        if (rat < ratDiference)
                        {
                            tags[ind] = false;
                        }
                    }
                }
            }
            return tags;
        }
        /// <summary>
        /// Largest element of the array; an empty array gives double.MinValue.
        /// </summary>
        private double FindMax(double[] dist)
        {
            double max = double.MinValue;
            foreach (var v in dist)
            {
                if (max < v) max = v;
            }

            return max;
        }

        /// <summary>
        /// For each pair (I,J) of feature indices, solves a harmonic field with value 0 at feature
        /// I's vertex and 1 at feature J's. It stores the field's isolines, their radius and
        /// entropy distributions, a symmetry score and the centroid path. Outside IntrinsicSymmetry
        /// mode it also stores the field and, under [J,I], the reversed descriptor and path. At the
        /// end every path length is divided by the largest one. A null pairs array returns before
        /// the arrays are reallocated, so the old results stay.
        /// </summary>
        private void ComputeAllPairwiseDiscriptors(VertexPair[] pairs)
        {
            if (pairs == null) return;

            int fPointsCount = featurePoints.Length;
            // Every result array is reallocated on each call and indexed by feature index, not by
            // vertex index.
            pairDescriptors = new PairwiseDescriptor[fPointsCount, fPointsCount];
            allPairwiseIsolines = new List<Isoline>[fPointsCount, fPointsCount];
            allPairwiseFields = new double[fPointsCount, fPointsCount][];
            pairWisePathes = new PairwisePath[fPointsCount, fPointsCount];
            GC.Collect();
            int isolineIdentifier = 0;
            int field_pair_ID = 0;
            foreach (var vp in pairs)
            {
                //we computing the set of isolines and circles here
                int i = vp.I;
                int j = vp.J;

                int allFIndexI = featurePoints[i];
                int allFIndexJ = featurePoints[j];

                Set<int> zeroSet = new Set<int>();
                Set<int> oneSet = new Set<int>();
                zeroSet.Add(allFIndexI);
                oneSet.Add(allFIndexJ);

                double[] gg=null;
                if (hasHarmonic) gg = UpdateHarmonic_Cholmod(zeroSet, oneSet, null);
                else gg = ComputeHarmonic_Cholmod(zeroSet, oneSet);
                if (Algorithm.IntrinsicSymmetry!=options.Algo)
                    allPairwiseFields[i, j] = gg;

                // Runs a garbage collection on the first pair and on every 50th pair after it.
                if (field_pair_ID % 50 == 0)
                {
                    System.GC.Collect();
                }

                IsolineSegment[][] localIsolines = null;
                FindIsolinesFromField(out localIsolines, gg, true);
                List<Isoline> lines = new List<Isoline>();
                foreach (var line in localIsolines)
                {
                    // isolineIdentifier counts across all pairs, while field_pair_ID numbers the
                    // pairs in the order they are given.
                    var isoline = new Isoline(line, isolineIdentifier++, field_pair_ID);
                    lines.Add(isoline);
                }
                ComputeIsolinesProperties(lines);
                allPairwiseIsolines[i, j] = lines;

                var radius_dist = GetIsolineRadiusDistributions(lines);
                var entropy_dist = GetIsolineEntropyDistributions(lines);
                double radius_symmetry = ComputeSelfSymmetry(radius_dist);
                double entropy_symmetry = ComputeSelfSymmetry(entropy_dist);
                double symmetry_score = entropy_symmetry + radius_symmetry;
                int localLen = radius_dist.Length;
                List<GNode> shortestPath;
                Vector3d midpt;
                double pathLength = GetPairDistance(i, j, lines,out shortestPath, out midpt);
                pairDescriptors[i, j] = new PairwiseDescriptor(lines, pathLength, symmetry_score, midpt);

                if (Algorithm.IntrinsicSymmetry != options.Algo)
                {
                    pairDescriptors[i, j].pathRadius = radius_dist;
                    pairDescriptors[i, j].pathEntropy = entropy_dist;

                //computing reversed descriptor
                double[] reversedRadiusDist = new double[localLen];
                double[] reversedEntropyDist = new double[localLen];
                Isoline[] reversedLines = new Isoline[localLen];
                for (int ind = 0; ind < localLen; ++ind)
                {
                    reversedRadiusDist[localLen - ind - 1] = radius_dist[ind];
                    reversedEntropyDist[localLen - ind - 1] = entropy_dist[ind];
                    reversedLines[localLen - ind - 1] = lines[ind];
                }

                pairDescriptors[j, i] = new PairwiseDescriptor(reversedLines.ToList(), pathLength, symmetry_score, midpt);
                pairDescriptors[j, i].pathRadius = reversedRadiusDist;
                pairDescriptors[j, i].pathEntropy = reversedEntropyDist;

                pairWisePathes[i, j] = new PairwisePath(i, j, shortestPath); 

                //computing reversed path
                List<GNode> reversedShortestPath=new List<GNode>();
                int shortestPathLength = shortestPath.Count;
                for (int ind = 0; ind < shortestPathLength;++ind)
                {
                    reversedShortestPath.Add(shortestPath[shortestPathLength - 1 - ind]);
                }

                pairWisePathes[j, i] = new PairwisePath(j, i, reversedShortestPath);

                
                }




                field_pair_ID++;
            }
            Program.OutputText("", true);
            // The path lengths are still raw here, and the largest one becomes the divisor.
            double maxTmpPathLength = double.MinValue;
            foreach (var vp in pairs)
            {
                int i = vp.I;
                int j = vp.J;

                double tmpPathLength = pairDescriptors[i, j].pathLength;
                if (tmpPathLength > maxTmpPathLength)
                {
                    maxTmpPathLength = tmpPathLength;
                }
            }
            // Throws when the largest length is below 1e-6, which also happens for an empty pairs
            // array, because the maximum then stays at double.MinValue.
            if (maxTmpPathLength < 0.000001) throw new Exception();
            foreach (var vp in pairs)
            {
                int i = vp.I;
                int j = vp.J;
                // Afterwards the longest pair has pathLength 1, so lengths 2 and 5 become 0.4 and
                // 1. [J,I] exists only outside IntrinsicSymmetry mode, which is why the same test
                // guards it.
                pairDescriptors[i, j].pathLength /= maxTmpPathLength;
                if (Algorithm.IntrinsicSymmetry != options.Algo)
                    pairDescriptors[j, i].pathLength /= maxTmpPathLength;
            }
        }

        /// <summary>
        /// Returns the length of the polyline that runs from feature I's vertex through each
        /// isoline centroid in list order to feature J's vertex. The path output holds GNodes: the
        /// two endpoints carry radius 0 and their feature index, and the inner nodes carry their
        /// isoline and its radius. midpt is the point halfway along the polyline.
        /// </summary>
        private double GetPairDistance(int featureIndexI, int featureIndexJ,  List<Isoline> lines, out List<GNode> path, out Vector3d midpt)
        {
            Vector3d pos1 = new Vector3d(mesh.VertexPos, featurePoints[featureIndexI] * 3);
            Vector3d pos2 = new Vector3d(mesh.VertexPos, featurePoints[featureIndexJ] * 3);
            Vector3d prepoint = pos1;
            // If no leg up to the last centroid passes half the length, or there are no isolines,
            // midpt lies on the final leg to extremity J.
            midpt = pos2;
            path = new List<GNode>();
            GNode endpoint = new GNode(null, pos1, 0.0);
            endpoint.endingPointIndex=featureIndexI;
            path.Add(endpoint);
            double distance = 0.0;
            foreach (var rt in lines)
            {
                Isoline l = (Isoline)rt;
                distance += (l.centroid - prepoint).Length();
                prepoint = l.centroid;
                path.Add(new GNode(l, prepoint, l.radius));
            }

            endpoint = new GNode(null, pos2, 0.0);
            endpoint.endingPointIndex = featureIndexJ;
            path.Add(endpoint);
            distance += (pos2 - prepoint).Length();
            double halfLength = distance / 2.0;
            double passedLength = 0.0;

            // Second walk: finds the leg on which the running length first goes past half, then
            // interpolates inside that leg.
            prepoint = pos1;
            foreach (var rt in lines)
            {
                Isoline l = (Isoline)rt;
                double start = passedLength;
                passedLength += (l.centroid - prepoint).Length();
                if (passedLength > halfLength)
                {
                    // ratio is the part of this leg needed to reach half, measured from prepoint:
                    // start 4, passed 10 and half 5 give ratio 1/6.
                    double ratio = (halfLength - start) / (passedLength - start);
                    midpt = ratio * l.centroid + (1.0 - ratio) * prepoint;
                    break;
                }
                prepoint = l.centroid;
            }
            // Half was not passed by the last centroid, so the midpoint lies on the final leg.
            // With legs 4 and 6 and half 5, midpt=(1*pos2+5*prepoint)/6, one unit past the
            // centroid. With no isolines this gives the straight midpoint; when the polyline has
            // zero length, midpt stays pos2.
            if (passedLength <= halfLength && distance > passedLength)
                midpt = ((halfLength - passedLength) * pos2 + (distance - halfLength) * prepoint) / (distance - passedLength);

            return distance;
        }

        /// <summary>
        /// Puts every unordered pair i&lt;j of feature indices into featurePairs: 4 features give 6
        /// pairs, and 0 or 1 feature gives none.
        /// </summary>
        private void GetAllPairs()
        {
            List<VertexPair> pairs = new List<VertexPair>();
            int fPointsCount = featurePoints.Length;
            for (int i = 0; i < fPointsCount - 1; i++)
            {
                for (int j = i + 1; j < fPointsCount; j++)
                {
                    pairs.Add(new VertexPair(i, j));
                }
            }
            featurePairs = pairs.ToArray();
        }
        /// <summary>
        /// Mean Euclidean length over all adjacency entries. An edge listed from both ends counts
        /// twice in both the sum and the count, which leaves the mean unchanged. A mesh with no
        /// adjacency gives 0/0, which is NaN.
        /// </summary>
        private double ComputeAverageEdgeDistance()
        {
            double totalDistance = 0.0;
            double numOfEdges = 0.0;
            for (int i = 0, vertNum = mesh.VertexCount; i < vertNum; ++i)
            {
                Vector3d srcPos = new Vector3d(mesh.VertexPos, i * 3);
                foreach (var adIndex in mesh.AdjVV[i])
                {
                    Vector3d adVertPos = new Vector3d(mesh.VertexPos, adIndex * 3);
                    totalDistance += (srcPos - adVertPos).Length();
                    ++numOfEdges;
                }
            }
            return totalDistance / numOfEdges;
        }
        /// <summary>
        /// Mean squared distance between the normals of adjacent vertices. For unit normals
        /// |n1-n2|² = 2-2cosθ, so the value grows with the angle between them: 90 degrees gives 2.
        /// </summary>
        private double ComputeAverageAngleDistance()
        {
            double totalDistance = 0.0;
            double numOfEdges = 0.0;
            for (int i = 0, vertNum = mesh.VertexCount; i < vertNum; ++i)
            {
                Vector3d srcPos = new Vector3d(mesh.VertexNormal, i * 3);
                foreach (var adIndex in mesh.AdjVV[i])
                {
                    Vector3d adVertPos = new Vector3d(mesh.VertexNormal, adIndex * 3);
                    double segAngle = (srcPos - adVertPos).Length();
                    segAngle *= segAngle;
                    totalDistance += segAngle;
                    ++numOfEdges;
                }
            }
            return totalDistance / numOfEdges;
        }

        /// <summary>
        /// Dijkstra search from sourceIndex, with each edge weighted by its Euclidean length. All
        /// vertices are put in the queue at the start, and Update reorders a vertex after its
        /// distance drops. Unreached vertices keep double.MaxValue. vertexRecords is replaced on
        /// each call and keeps the parent links for the last source, which trace shortest paths
        /// back to that source.
        /// </summary>
        private double[] FindDistanceFrom(int sourceIndex)
        {
            int vertCount = mesh.VertexCount;
            vertexRecords = new Node[vertCount];
            PriorityQueue queue = new PriorityQueue(vertCount);
            for (int i = 0; i < vertCount; ++i)
                vertexRecords[i] = new Node(i);
            vertexRecords[sourceIndex].Distance = 0.0;

            for (int i = 0; i < vertCount; ++i)
                queue.Insert(vertexRecords[i]);

            while (!queue.IsEmpty())
            {
                Node tmp = queue.DeleteMin() as Node;
                Vector3d TmpPos = new Vector3d(mesh.VertexPos, tmp.Index * 3);
                foreach (var adjIndex in mesh.AdjVV[tmp.Index])
                {
                    Vector3d adjPos = new Vector3d(mesh.VertexPos, adjIndex * 3);
                    double tmpDistance = (TmpPos - adjPos).Length() + tmp.Distance;

                    if (tmpDistance < vertexRecords[adjIndex].Distance)
                    {
                        vertexRecords[adjIndex].Distance = tmpDistance;
                        vertexRecords[adjIndex].parent = vertexRecords[tmp.Index];
                        if (!queue.IsEmpty())
                            queue.Update(vertexRecords[adjIndex]);
                    }
                }
            }

            double[] reslut = new double[vertCount];
            for (int i = 0; i < vertCount; ++i)
                reslut[i] = vertexRecords[i].Distance;
            return reslut;
        }
        #endregion
    }
}
