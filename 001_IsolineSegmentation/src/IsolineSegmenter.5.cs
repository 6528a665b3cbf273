/*
 * Turns per-vertex scalar fields into a mesh segmentation by cutting along selected isoline rings,
 * and holds the display state and GUI properties around it. FindCandidateRings rescales each
 * field, sums per-face gradients, splits isolines into rings, scores each ring by how much
 * narrower it is than the face layers beside it, then greedily keeps rings whose faces and near
 * layers do not overlap. SetNumOfSegments copies the first rings of that ordered list into
 * allFinalRings and calls UpdateSegmentation. UpdateSegmentation flood-fills vertices into
 * components bounded by the ring faces, colours them, labels faces and smooths the labels. The
 * constructor runs SegModel at once, so the fields exist before any segmentation call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using Tao.OpenGl;
using HungarianAlgorithm;
using MyCholmodSolver;
namespace IsolineSegmentation
{
    // main pipeline of the symmetry-based segmentation algorithm
    public partial class IsolineSegmenter: MeshView.IMeshDisplay
    {
        #region inheriting from MeshView.IMeshDisplay
        /// <summary>
        /// For each ring, grows up to six face layers on each side, starting from the faces that
        /// share a vertex with the ring. It sets volumeVariation to a Gaussian-weighted mean of how
        /// much wider the ring is than its paired side layers. It stores the layers in leftStrips
        /// and rightStrips. When the ring's first layer does not split into two pieces,
        /// volumeVariation becomes 1.0 and the strips stay null.
        /// </summary>
        private void ComputeIsolineGlobalConcavity(List<Isoline> lines)
        {
            int Fnum = mesh.FaceCount;
            // The widest ring radius over all lines. It divides every ratio below so that scores
            // from different rings share one scale.
            double maxR = double.MinValue;
            Isoline isoline;
            foreach (var iter in lines)
            {
                isoline = iter;
                if (maxR < isoline.radius) maxR = isoline.radius;
            }
            foreach (var iter in lines)
            {
                isoline = iter;

                // One marked array per ring serves every stage below, first for ring faces and
                // then for grown layers. A face therefore lands in at most one layer on at most
                // one side.
                bool[] marked = new bool[Fnum];
                List<int> newMarkedFaceIndices = new List<int>();
                foreach (var get in isoline.segments)
                {
                    IsolineSegment segment = get;
                    int findex = segment.FaceIndex;
                    marked[findex] = true;
                }
                // Collects the faces that touch a ring face through a vertex but are not ring
                // faces themselves. These form the first layer on both sides of the ring together.
                foreach (var iter2 in isoline.segments)
                {
                    IsolineSegment segment = iter2;
                    int baseF = segment.FaceIndex * 3;
                    for (int i = 0; i < 3; i++)
                    {
                        int vindex = mesh.FaceIndex[baseF + i];
                        foreach (var findex in mesh.AdjVF[vindex])
                        {
                            if (!marked[findex])
                            {
                                newMarkedFaceIndices.Add(findex);
                                marked[findex] = true;
                            }
                        }
                    }
                }
                // The layer's faces are unmarked again so the search below can claim them, and
                // marked2 confines that search to this layer.
                bool[] marked2 = new bool[Fnum];
                foreach (var findex in newMarkedFaceIndices)
                {
                    marked[findex] = false;
                    marked2[findex] = true;
                }
                // Only the first two connected pieces of the layer are kept, in the order their
                // first face appears in newMarkedFaceIndices. Any further pieces are ignored and
                // stay unmarked.
                List<int>[] strips2 = new List<int>[2];
                foreach (var findex in newMarkedFaceIndices)
                {
                    if (marked[findex]) continue;
                    List<int> newStrip = new List<int>();
                    Queue<int> q = new Queue<int>();
                    marked[findex] = true;
                    newStrip.Add(findex);
                    q.Enqueue(findex);
                    while (q.Count > 0)
                    {
                        int f = q.Dequeue();
                        foreach (var af in mesh.AdjFF[f])
                        {
                            if (marked2[af] && !marked[af])
                            {
                                marked[af] = true;
                                q.Enqueue(af);
                                newStrip.Add(af);
                            }
                        }
                    }
                    if (strips2[0] == null) strips2[0] = newStrip; else if (strips2[1] == null)
                    {
                        strips2[1] = newStrip;
                    }
                    if (strips2[1] != null)
                    {
                        break;
                    }
                }


                List<List<int>> finalStrips = new List<List<int>>();
                List<List<int>> finalStrips2 = new List<List<int>>();
                finalStrips.Add(strips2[0]); finalStrips2.Add(strips2[1]);
                // A single piece (or none) means the ring does not separate its neighbourhood.
                // Such a ring gets 1.0 and leaves leftStrips null, which FindCandidateRings
                // filters out.
                if (strips2[0] == null || strips2[1] == null)
                {
                    isoline.volumeVariation = 1.0;
                    continue;
                }
                List<int>[] newStrips = new List<int>[2];
                newStrips = strips2;


                // Five growth rounds on top of the first layer give at most six layers per side.
                // finalStrips and finalStrips2 each start with the first-layer piece.
                int updateCount = 0;
                int updateTotal = 5;
                while (updateCount++ < updateTotal)
                {
                    if (newStrips[0] == null || newStrips[1] == null)
                    {
                        break;
                    }
                    // Side 0 grows before side 1 in every round. A face reachable from both sides
                    // in the same round therefore goes to side 0.
                    for (int i = 0; i < 2; i++)
                    {
                        List<int> comp = newStrips[i];
                        List<int> newStrip = new List<int>();
                        foreach (var fi in comp)
                        {
                            int f = fi;
                            int baseF = f * 3;
                            for (int j = 0; j < 3; j++)
                            {
                                int vindex = mesh.FaceIndex[baseF + j];
                                // The next layer is every still-unmarked face sharing a vertex
                                // with the previous layer. Once a side runs out of faces its
                                // layers come out empty, and ComputeStripRadius returns 0 for
                                // them.
                                foreach (var findex in mesh.AdjVF[vindex])
                                {
                                    if (!marked[findex])
                                    {
                                        marked[findex] = true;
                                        newStrip.Add(findex);
                                    }
                                }
                            }
                        }
                        if (i == 0) finalStrips.Add(newStrip); else finalStrips2.Add(newStrip);
                        newStrips[i] = newStrip;
                    }
                }
                List<int> origStrip = new List<int>();
                foreach (var get in isoline.segments)
                {
                    IsolineSegment segment = get;
                    origStrip.Add(segment.FaceIndex);
                }
                double origRadius = ComputeStripRadius(origStrip);
                double radiusRatioSum = 0;
                double weightSum = 1e-6;
                // Layers are compared in pairs (left i, right i), so only as many layers as the
                // shorter side has are used.
                int stripCount = finalStrips.Count > finalStrips2.Count ? (finalStrips2.Count) : finalStrips.Count;
                if (stripCount < 1)
                {
                    isoline.volumeVariation = 1.0;
                }
                else
                {
                    // The weights form a Gaussian centred on layer 2 with variance 2·mu². For
                    // example, stripCount 6 gives mu 3 and sigma2 18, so layer 0 gets exp(-4/18) ≈
                    // 0.80, layer 2 gets 1 and layer 5 gets exp(-9/18) ≈ 0.61.
                    double mu = stripCount / 2.0;
                    double sigma2 = 2 * mu * mu;
                    for (int i = 0; i < stripCount; i++)
                    {
                        double r1 = ComputeStripRadius(finalStrips[i]);
                        double r2 = ComputeStripRadius(finalStrips2[i]);
                        // A layer with no measurable radius ends the sum. If this happens in layer
                        // 0 or 1, the result is forced to 1.0 and anything already summed is
                        // discarded.
                        if (r1 < 0.000001 || r2 < 0.000001)
                        {
                            if (i <= 1)
                            {
                                radiusRatioSum = 1.0;
                                weightSum = 1.0;
                            }
                            break;
                        }
                        // Positive when both neighbouring layers are narrower than the ring
                        // itself, negative when the ring sits in a neck. Dividing by the largest
                        // ring radius of all lines keeps the scores comparable across rings.
                        double ratio = (origRadius * 2 - r1 - r2) / maxR;
                        // The numerator is integer arithmetic and only becomes double when divided
                        // by sigma2. It is zero at i = 2.
                        double weight = -(i - 2) * (i - 2) / sigma2;
                        double w = Math.Exp(weight);
                        weightSum += w;
                        radiusRatioSum += (w * ratio);
                    }
                    isoline.rightStrips = finalStrips2;
                    isoline.leftStrips = finalStrips;
                    // Since weightSum starts at 1e-6, the division stays defined, and the result
                    // is the weighted mean of the ratios. A negative value means the ring lies
                    // where the mesh narrows.
                    isoline.volumeVariation = radiusRatioSum / weightSum;
                }


            }
        }
        /// <summary>
        /// Mean distance of the strip's face positions (from DualVertexPos, three doubles per face)
        /// to their centroid. For faces at (0,0,0) and (2,0,0) the centroid is (1,0,0) and the
        /// result is 1.
        /// </summary>
        private double ComputeStripRadius(List<int> strip)
        {
            // A null strip or one with fewer than two faces returns 0.
            // ComputeIsolineGlobalConcavity treats values below 1e-6 as the end of usable layers.
            if (strip == null || strip.Count <= 1) return 0.0;
            double[] pos = mesh.DualVertexPos;
            Vector3d c = new Vector3d();
            foreach (var get in strip)
            {
                int i = get;
                Vector3d ci = new Vector3d(pos, i * 3);
                c += ci;
            }
            c /= strip.Count;
            double r = 0;
            foreach (var get in strip)
            {
                int i = get;
                Vector3d ci = new Vector3d(pos, i * 3);
                r += ((ci - c).Length());
            }
            return r / strip.Count;
        }
        /// <summary>
        /// Gives each face crossed by a candidate ring the sum of all fields' gradient lengths on
        /// it, then rescales these scores with NormalizeData. It builds display colours from the
        /// scores and from sumFaceGradient. Faces on no candidate ring keep 0 before rescaling. It
        /// reads allCandidateRings and allFieldFaceGradient, so both must be set first.
        /// </summary>
        private void ComputeCandidateFaceScores()
        {
            faceScores = new double[mesh.FaceCount];
            bool[] marked = new bool[mesh.FaceCount];
            int n;
            double gsum;
            foreach (Isoline isoline in allCandidateRings)
            {
                foreach (IsolineSegment segment in isoline.segments)
                {
                    n = segment.FaceIndex;
                    // A face shared by several rings gets its score computed only once.
                    if (marked[n]) continue;
                    gsum = 0;
                    foreach (var fieldGradient in allFieldFaceGradient)
                    {
                        gsum += fieldGradient[n];
                    }
                    faceScores[n] = gsum;
                    marked[n] = true;
                }
            }
            NormalizeData(faceScores);

            faceScoreColors = GenerateColors(faceScores);
            faceSumGradientColors = GenerateColors(sumFaceGradient);
        }
        /// <summary>
        /// Sets each candidate ring's gradient to the length-weighted mean of its faces' scores,
        /// divided once more by its segment count. For example, segments of length 1 and 3 with
        /// scores 0.5 and 1 give 3.5 / 2 / 4 = 0.4375.
        /// </summary>
        private void ComputeCandidateIsolineGradient()
        {
            double len = 0, sum = 0;
            int findex;
            double length;
            foreach (Isoline isoline in allCandidateRings)
            {
                len = 0; sum = 0;
                foreach (IsolineSegment segment in isoline.segments)
                {
                    findex = segment.FaceIndex;
                    length = (segment.P1 - segment.P2).Length();
                    len += faceScores[findex] * length;
                    sum += length;
                }
                // A ring whose segments all have zero length gives 0/0, which is NaN in double
                // arithmetic.
                isoline.gradient = len / (isoline.segments.Length) / sum;
            }
        }
        /// <summary>
        /// Splits the vertices into connected components, using every vertex of every face crossed
        /// by a final ring as a barrier. The result goes into components, and each vertex is placed
        /// in at most one list.
        /// </summary>
        private void FloodFill()
        {
            bool[] barrier = new bool[mesh.VertexCount];
            int baseIndex, findex, vindex;
            foreach (Isoline isoline in allFinalRings)
            {
                foreach (IsolineSegment segment in isoline.segments)
                {
                    baseIndex = segment.FaceIndex * 3;
                    for (int i = 0; i < 3; i++)
                    {
                        vindex = mesh.FaceIndex[baseIndex + i];
                        barrier[vindex] = true;
                    }
                }
            }



            components = new List<List<int>>();
            bool[] markedVertices = new bool[mesh.VertexCount];
            int icomponent = 0;
            int[] vert2Comp = new int[mesh.VertexCount];

            // Each search starts only from a vertex that is neither a barrier nor already placed.
            for (int i = 0; i < mesh.VertexCount; i++)
            {
                if (barrier[i] || markedVertices[i]) continue;
                List<int> newComp = new List<int>();
                Queue<int> q = new Queue<int>();
                newComp.Add(i);
                q.Enqueue(i);
                markedVertices[i] = true;
                while (q.Count > 0)
                {
                    int v = q.Dequeue();
                    foreach (var v2 in mesh.AdjVV[v])
                    {
                        if (!markedVertices[v2])
                        {
                            markedVertices[v2] = true;
                            newComp.Add(v2);
                            // A barrier vertex that is reached joins the component that reached it
                            // first but is not expanded. This stops regions on opposite sides of a
                            // ring from merging through it.
                            if (!barrier[v2])
                            {
                                q.Enqueue(v2);
                            }
                        }
                    }
                }
                foreach (var v in newComp) vert2Comp[v] = icomponent;
                icomponent++;
                components.Add(newComp);
            }

            // Vertices never reached join the component that vert2Comp records for their first
            // neighbour. A vertex with no neighbours stays out of every component.
            for (int i = 0; i < mesh.VertexCount; i++)
            {
                if (!markedVertices[i])
                {
                    int[] neis = mesh.AdjVV[i];
                    for (int j = 0; j < neis.Length; j++)
                    {
                        int v = neis[j];
                        components[vert2Comp[v]].Add(i);
                        markedVertices[i] = true;
                        break;
                    }
                }
            }
            GC.Collect();
        }
        /// <summary>
        /// Fills vtxDisplayColor with one random RGB colour (0–1 per channel) per component, so all
        /// vertices of a component share a colour. The Random instance is new on each call, so the
        /// colours change between calls.
        /// </summary>
        public void AssignComponentsColors()
        {
            vtxDisplayColor = new double[mesh.VertexCount * 3];
            Random rnd = new Random();
            foreach (var component in components)
            {
                // Random.Next excludes its upper bound, so each channel falls in 0–254 before
                // scaling.
                System.Drawing.Color col = System.Drawing.Color.FromArgb(rnd.Next(0, 255), rnd.Next(0, 255), rnd.Next(0, 255));
                double R = (double)col.R / 255.0, G = (double)col.G / 255.0, B = (double)col.B / 255.0;
                foreach (var v in component)
                {
                    int index = v * 3;
                    vtxDisplayColor[index + 0] = R;
                    vtxDisplayColor[index + 1] = G;
                    vtxDisplayColor[index + 2] = B;
                }
            }
        }
        /// <summary>
        /// Gives each face a region label from the component labels of its three corners, using a
        /// majority vote. It then sets segRegionNum, calls GetSegColor and smooths the labels.
        /// Vertices in no component count as label 0.
        /// </summary>
        private void FindFaceSegmentLables()
        {
            int[] segIndx = new int[mesh.VertexCount];
            int idx = 0;
            foreach (List<int> component in components)
            {
                foreach (int v in component)
                {
                    segIndx[v] = idx;
                }
                idx++;
            }
            segFaceIndex = new int[mesh.FaceCount];
            int i = 0, p = 0;
            while (i < mesh.FaceCount)
            {
                int v0 = segIndx[mesh.FaceIndex[p]];
                int v1 = segIndx[mesh.FaceIndex[p + 1]];
                int v2 = segIndx[mesh.FaceIndex[p + 2]];
                // Corner labels (2,5,5) give 5 and (4,4,7) give 4. When all three labels differ,
                // as in (1,2,3), the result is the middle corner's label, here 2.
                if (v0 == v1 || v0 == v2)
                {
                    segFaceIndex[i] = v0;
                }
                else
                {
                    segFaceIndex[i] = v1;
                }
                i++; p += 3;
            }
            // segRegionNum must be set before SmoothSegmentation, because that method repeats its
            // pass segRegionNum times.
            segRegionNum = components.Count;
            GetSegColor();
            SmoothSegmentation();

        }

        /// <summary>
        /// Relabels spike faces, meaning faces with exactly one neighbour in their own region whose
        /// other two neighbours share a different label. Such a face takes that shared label, and
        /// its neighbours are re-examined until the queue empties. It reads neighbours 0 to 2 of
        /// every face, so each face is expected to have at least three face neighbours.
        /// </summary>
        private void SmoothSegmentation()
        {
            if (segFaceIndex == null) return;
            int Fnum = mesh.FaceCount;
            Queue<int> currentQueue = new Queue<int>();
            int nb;
            // The body does not depend on i, so every one of the segRegionNum passes scans all
            // faces the same way and catches spikes created by earlier relabelling.
            for (int i = 0; i < segRegionNum; i++)
            {
                currentQueue.Clear();
                nb = 0; int curindex = 0;
                for (int j = 0; j < Fnum; j++)
                {
                    nb = 0;
                    for (int k = 0; k < mesh.AdjFF[j].Length; k++)
                    {
                        if (segFaceIndex[j] == segFaceIndex[mesh.AdjFF[j][k]]) nb++;
                    }
                    if (nb == 1)//j is a face that has less than 2 neighbours belonging to the same region
                    {
                        // With exactly one matching neighbour, only the two non-matching
                        // neighbours can share a label. This test therefore asks whether the face
                        // is enclosed by a single other region on two sides.
                        if (segFaceIndex[mesh.AdjFF[j][0]] == segFaceIndex[mesh.AdjFF[j][1]] ||
                            segFaceIndex[mesh.AdjFF[j][2]] == segFaceIndex[mesh.AdjFF[j][1]] ||
                            segFaceIndex[mesh.AdjFF[j][0]] == segFaceIndex[mesh.AdjFF[j][2]]
                            )
                        {
                            currentQueue.Enqueue(j);
                        }
                    }

                }
                while (currentQueue.Count > 0)
                {
                    curindex = currentQueue.Dequeue();//find the first one of the queue
                    nb = 0;//search for the number of the face's neighbors which are in the same region with it
                    for (int j = 0; j < mesh.AdjFF[curindex].Length; j++)
                    {
                        if (segFaceIndex[curindex] == segFaceIndex[mesh.AdjFF[curindex][j]]) nb++;
                    }
                    // A face can be queued more than once or change after queuing, so the count is
                    // redone on dequeue and stale entries are skipped.
                    if (nb == 1)
                    {
                        // For example, a face labelled 1 with neighbour labels (1,3,3) takes 3
                        // from the second branch.
                        if (segFaceIndex[mesh.AdjFF[curindex][0]] == segFaceIndex[mesh.AdjFF[curindex][1]])
                        {
                            segFaceIndex[curindex] = segFaceIndex[mesh.AdjFF[curindex][0]];
                        }
                        else if (segFaceIndex[mesh.AdjFF[curindex][2]] == segFaceIndex[mesh.AdjFF[curindex][1]])
                        {
                            segFaceIndex[curindex] = segFaceIndex[mesh.AdjFF[curindex][1]];
                        }
                        else if (segFaceIndex[mesh.AdjFF[curindex][0]] == segFaceIndex[mesh.AdjFF[curindex][2]])
                        {
                            segFaceIndex[curindex] = segFaceIndex[mesh.AdjFF[curindex][2]];
                        }
                        // Relabelling can turn a neighbour into a spike, so each neighbour that
                        // now passes the same test is queued.
                        foreach (int vind in mesh.AdjFF[curindex])
                        {
                            int tnb = 0;
                            for (int j = 0; j < mesh.AdjFF[vind].Length; j++)
                            {
                                if (segFaceIndex[vind] == segFaceIndex[mesh.AdjFF[vind][j]]) tnb++;
                            }
                            if (tnb == 1)//vind is a face that has less than 2 neighbours belonging to the same region
                            {
                                if (segFaceIndex[mesh.AdjFF[vind][0]] == segFaceIndex[mesh.AdjFF[vind][1]] ||
                                    segFaceIndex[mesh.AdjFF[vind][2]] == segFaceIndex[mesh.AdjFF[vind][1]] ||
                                    segFaceIndex[mesh.AdjFF[vind][0]] == segFaceIndex[mesh.AdjFF[vind][2]]
                                    )
                                {
                                    currentQueue.Enqueue(vind);
                                }
                            }
                        }
                    }


                }
            }

        }
        /// <summary>
        /// Writes the initialGradient of each isoline for the current feature point, one value per
        /// line. Nothing is written before allIsolines exists.
        /// </summary>
        public void SaveCurrentCandidatesGradients(StreamWriter sw)
        {
            if (allIsolines == null) return;
            List<Isoline> lines = allIsolines[crtFPNumber];
            foreach (var iter in lines)
            {
                sw.WriteLine(iter.initialGradient);
            }
        }
        #endregion
        #region Get isolineRings  after Isolines found
        /// <summary>
        /// Concatenates the rings of every isoline and renumbers their index fields from 0 across
        /// the whole result. An isoline that yields null adds nothing.
        /// </summary>
        private List<Isoline> GetRingsFromIsolines(List<Isoline> isolines)
        {
            List<Isoline> rings = new List<Isoline>();
            for (int i = 0; i < isolines.Count; i++)
            {
                List<Isoline> tempIsolines = GetRingsFromOneIsoline(isolines[i]);
                if (tempIsolines != null) rings.AddRange(tempIsolines);
            }
            int index = 0;
            foreach (Isoline isoline in rings) isoline.index = index++;
            return rings;
        }
        /// <summary>
        /// Splits one isoline into rings, each ring being a group of its segments whose faces
        /// connect through face adjacency. Groups of three or fewer segments are dropped, and every
        /// ring keeps the isoline's fieldIndex. It returns null for a null or empty isoline.
        /// </summary>
        private List<Isoline> GetRingsFromOneIsoline(Isoline isoline)
        {
            if (isoline == null) return null;
            if (isoline.segments.Length == 0) return null;

            IsolineSegment[] iso = isoline.segments;
            // Maps each face to its segment. Dictionary.Add throws on a repeated key, so each face
            // may carry at most one segment of the isoline.
            Dictionary<int, int> keyValuePairs = new Dictionary<int, int>();
            for (int i = 0; i < iso.Length; i++)
                keyValuePairs.Add(iso[i].FaceIndex, i);
            List<Isoline> rings = new List<Isoline>();
            bool[] marked = new bool[mesh.FaceCount];
            for (int i = 0; i < mesh.FaceCount; i++)marked[i] = false;

            int fieldIndex = isoline.fieldIndex;
            int newIsoIndex = 0;
            bool finished = false;
            while (!finished)
            {
                List<IsolineSegment> curr = new List<IsolineSegment>();
                IsolineSegment segment = iso[newIsoIndex];
                int findex = segment.FaceIndex;//begin face index
                marked[findex] = true;
                Stack<int> faceStack = new Stack<int>();
                faceStack.Push(findex);
                curr.Add(segment);
                // Depth-first walk over adjacent faces. Faces without a segment are marked so they
                // are not examined again, but the walk does not pass through them.
                while (faceStack.Count > 0)
                {
                    int face = faceStack.Pop();
                    foreach (int newFaceIndex in mesh.AdjFF[face])
                    {
                        if (!marked[newFaceIndex])
                        {
                            if (keyValuePairs.ContainsKey(newFaceIndex))
                            {
                                curr.Add(iso[keyValuePairs[newFaceIndex]]);
                                faceStack.Push(newFaceIndex);
                            }
                            marked[newFaceIndex] = true;
                        }
                    }
                }
                // The next ring starts at the first segment still unmarked. Segments inside a ring
                // follow the walk's visit order, not the order along the curve.
                finished = true;
                for (int i = 0; i < iso.Length; i++)
                {
                    IsolineSegment bs = iso[i];
                    if (!marked[bs.FaceIndex])
                    {
                        newIsoIndex = i;
                        finished = false;
                        break;
                    }
                }
                if (curr.Count > 3)
                {

                    Isoline newIso = new Isoline(curr.ToArray(), 0, fieldIndex);
                    rings.Add(newIso);
                }
            }
            return rings;
        }
        #endregion
        #region GUI INTERACTION
        #region show candidate faces found
        public int[] FeaturePoints
        {
            get { return featurePoints; }
        }
        #endregion
        #region feature information
        public bool showMatchedFeaturePoints
        {
            get { return ak; }
            set { ak = value; }
        }
        public bool showPairwiseDescriptors
        {
            get { return al; }
            set { al = value; }
        }
        public bool ShowStartingPoint
        {
            get { return am; }
            set { am = value; }
        }
        /// <summary>
        /// Turning the switch on recolours the mesh from startingField. Turning it off changes only
        /// the flag.
        /// </summary>
        public bool ShowStartingField
        {
            get { return showStartingField; }
            set
            {
                showStartingField = value;
                if (showStartingField)
                {
                    SetFieldColor(startingField);
                }
            }
        }
        public bool ShowInitialField
        {
            get { return showInitialField; }
            set
            {
                showInitialField = value;
                // The colour update is skipped while initialField is null, but the flag still
                // changes.
                if (showInitialField && this.initialField!=null)
                {
                    SetFieldColor(initialField);
                }
            }
        }
        public bool ShowFeaturePointsIndex
        {
            get { return showFeaturePointsIndex; }
            set
            {
                showFeaturePointsIndex = value;
                FnRefresh();
            }
        }
        public bool showCrtFeaturePointsIndex
        {
            get { return an; }
            set { an = value; }
        }
        [ReadOnly(true)]
        public int SegRegtionNum
        {
            get { return segRegionNum; }
        }
        public Color[] SegColors
        {
            get { return segColors; }
            set
            {
                segColors = value;
                FnRefresh();
            }
        }
        public bool ShowFeaturePointsAll
        {
            get { return showFP; }
            set
            {
                showFP = value;
                FnRefresh();
            }
        }
        public bool ShowFeaturePointCrt
        {
            get { return showCrtFP; }
            set
            {
                showCrtFP = value;
                FnRefresh();
            }
        }
        public ScalarField ShowScalarField
        {
            get {
                return scalarField;
            }
            set
            {
                scalarField = value;
                switch (scalarField)
                {
                    case ScalarField.Harmonic:
                        // Shows the harmonic field of the current feature pair, looked up by the
                        // pair's two vertex indices. When that field is null the setter returns
                        // with scalarField already changed and no refresh.
                        VertexPair pair = featurePairs[crtPairNumber];
                        double[] field = allPairwiseFields[pair.I, pair.J];
                        if (field==null) { return; }
                        SetFieldColor(field);
                        FnRefresh();
                        break;
                    case ScalarField.SDF:
                        SetFieldColor(vertexSDF);
                        FnRefresh();
                        break;
                    case ScalarField.Votes:
                        SetFieldColor(vertexVotes);
                        FnRefresh();
                        break;
                    case ScalarField.None:
                        break;
                }
            }
        }
        private Node[] vertexRecords = null;
        public double[] faceSDF = null;
        public double[] vertexSDF = null;
        public double[] faceVotes = null;
        public double[] vertexVotes = null;
        public int[] samplePoints = null;
        public VertexPair[] samplePairs = null;
        double[][] sampleGeoDistance = null;
        GeoPath[][] pairwisePath = null;
        private PritaroGeodesic geo = null;
        double[][] sdfHistogram = null;
        private List<int> vertexOnStrokes = null;
        private byte[] vertexIndices = null;
        List<int> front1 = null;
        List<int> front2 = null;
        double[][] frontsGeodistances1 = null;
        double[][] frontsGeodistances2 = null;
        private List<PairwisePath> allpaths = null;
        private List<GNode> allnodes = null;
        #region seg model
        Segment[] allsegments = null;
        Segment[] mergedSegments = null;
        Segment[] finalSegments = null;
        List<Segment> jointSegments = null;
        GNode[] unstableNodes = null;
        GNode[] finalUnstableNodes = null;
        #endregion
        private List<VertexPair> initialFeaturePairs = null;
        MyCholmodSolver.CholmodSolver sparseSolver = null;
        Set<int> prevSource = null;
        Set<int> prevSink = null;
        bool hasHarmonic = false;
        //isoline part
        private List<IsolineSegment>[] faceIsoSegments = null;
        /// <summary>
        /// One score per face, filled by ComputeCandidateFaceScores.
        /// </summary>
        private double[] faceScores = null;
        private Color[] faceScoreColors = null;
        /// <summary>
        /// Isoline lists indexed by feature-point number, as SaveCurrentCandidatesGradients reads
        /// them with crtFPNumber.
        /// </summary>
        private List<List<Isoline>> allIsolines = null;
        private List<List<Isoline>> allIsolineRings = null;
        private List<Isoline> possibleCandidates = null;
        private int numPostSelctedLines = -1;
        /// <summary>
        /// Vertex lists from FloodFill. The list index is the region label used by
        /// FindFaceSegmentLables.
        /// </summary>
        private List<List<int>> components = null;
        /// <summary>
        /// Three doubles (R, G, B) per vertex.
        /// </summary>
        private double[] vtxDisplayColor = null;

        public MyGeometry.Mesh mesh = null;
        Options options = null;
        private HashSet<int> concaveVertices = null;
        double[] gaussianCurvature = null;
        double[] faceAreas = null;
        double totalFaceArea = 0;
        #region color settings
        // display switches behind ShowFacesOnStroke, ShowFronts, showMatchedFeaturePoints,
        // showPairwiseDescriptors, ShowStartingPoint, showCrtFeaturePointsIndex and
        // ShowIsoSegmentsOnSelectedFace
        private bool ai = false, aj = false, ak = false, al = false, am = false, an = false, ao = false;
        private bool showGaussianCurvature = false;
        private bool showFaceGradient = false;
        private bool showVertexGradient = false;
        private bool showFaceSumGradient = false;
        private bool showFaceScoreColors = false;
        private bool showVertexSumGradient = false;
        private Color[] vertexCurvatureColors = null;
        private double[][] allFieldValues = null;
        private Color[] fieldColors = null;
        /// <summary>
        /// Gradient length per face for each field, indexed [field][face].
        /// </summary>
        private double[][] allFieldFaceGradient = null;
        /// <summary>
        /// Sum of allFieldFaceGradient over all fields, per face.
        /// </summary>
        private double[] sumFaceGradient = null;
        private Color[] faceGradientColors = null;
        private Color[] vertexGradientColors = null;
        private Color[] faceSumGradientColors = null;
        private Color[] vertexSumGradientColors = null;
        #endregion
        #region segmentation
        private List<List<Isoline>> candidateRingsGroup = null;
        /// <summary>
        /// FindCandidateRings sets this first to the filtered rings used for scoring, then to the
        /// rings it keeps.
        /// </summary>
        public List<Isoline> allCandidateRings = null;// all rings found
        public List<Isoline> allFinalRings = null;// selected rings used as isolines 
        private List<Isoline> allFoundedRings = null;
        private bool showAllCandidateRings = false;
        private bool showAllFinalRings = true;
        private int crtPairNumber = 0;
        private Color[] finalRingsColors = null;
        /// <summary>
        /// One score per ring in allFoundedRings, in the same order.
        /// </summary>
        private double[] ringsScores = null;
        #endregion
        /// <summary>
        /// Per-vertex field for a feature pair, indexed by the pair's two vertex indices.
        /// </summary>
        private double[,][] allPairwiseFields = null;
        private List<Isoline>[,] allPairwiseIsolines = null;
        public bool ShowIsoSegmentsOnSelectedFace
        {
            get { return ao; }
            set { ao = value; }
        }
        public PairwiseDescriptor[,] pairDescriptors = null;
        #region SEG
        int[] segVertexIndex = null;
        /// <summary>
        /// Region label per face, written by FindFaceSegmentLables and SmoothSegmentation.
        /// </summary>
        int[] segFaceIndex = null;
        #endregion
        #region display
        private bool showFP = true;
        private bool showCrtFP = true;
        private bool showCrtIsolines = false;
        private bool showAllIsolines = false;
        private bool showSmoothMesh = false;
        public bool ShowIsolinesCrt
        {
            get { return showCrtIsolines; }
            set
            {
                showCrtIsolines = value;
                FnRefresh();
            }
        }
        public bool ShowIsolinesAll
        {
            get { return showAllIsolines; }
            set
            {
                showAllIsolines = value;
                FnRefresh();
            }
        }
        public bool ShowSmoothMesh
        {
            get { return showSmoothMesh; }
            set
            {
                showSmoothMesh = value;
                FnRefresh();
            }
        }
        #endregion
        #region gui settings
        private Color colorOfFP = Color.Gold;
        public Color ColorOfFeaturePoints
        {
            get
            {
                return colorOfFP;
            }
            set
            {
                colorOfFP = value;
                FnRefresh();
            }
        }
        private Color colorOfCrtFP = Color.Red;
        public Color ColorOfCrtFeaturePoint
        {
            get
            {
                return colorOfCrtFP;
            }
            set
            {
                colorOfCrtFP = value;
                FnRefresh();
            }
        }
        #endregion
        private double radiusOfFP = 0.02;
        public double RadiusOfFeaturePoints
        {
            get
            {
                return radiusOfFP;
            }
            set
            {
                radiusOfFP = value;
                FnRefresh();
            }
        }
        private float featurePointSize = 10.0f;
        public float FeaturePointSize
        {
            get
            {
                return featurePointSize;
            }
            set
            {
                featurePointSize = value;
            }
        }
        //demo control
        public int CrtFPNumber
        {
            get
            {

                return crtFPNumber;
            }
            // Values are clamped to 0 through featurePoints.Length - 1. With no feature points,
            // any value of -1 or more gives -1.
            set
            {
                if (value >= featurePoints.Length - 1)//最大
                {
                    crtFPNumber = featurePoints.Length - 1;
                }
                else if (value <= 0)//最小
                {
                    crtFPNumber = 0;
                }
                else
                    //可行域
                    crtFPNumber = value;
                FnRefresh();
            }
        }
        private double colorMapParaField = 0.35;
        private double colorMapParaCurvature = 0.2;
        private float isolineWidth = 3.0f;
        public float IsolineWidth
        {
            get
            {
                return isolineWidth;
            }
            set
            {

                isolineWidth = value;
                FnRefresh();
            }
        }
        private Color isolineColor = Color.Red;
        public Color IsolineColor
        {
            get
            {
                return isolineColor;
            }
            set
            {
                isolineColor = value;
                FnRefresh();
            }
        }
        private ColorScheme gradientColorScheme = ColorScheme.Linear;
        public ColorScheme GradientColorScheme
        {
            get { return gradientColorScheme; }
            // Data is regenerated before the redraw so that the new colour scheme is used.
            set
            {
                gradientColorScheme = value;
                UpdateData();
                FnRefresh();
            }
        }
        #region INITIAL SEEDS
        public byte ViewIndex = 0;
        private Color[] segColors = null;
        /// <summary>
        /// Stays -1 until FindFaceSegmentLables runs.
        /// </summary>
        private int segRegionNum = -1;
        #endregion
        #region 扩散设定
        private bool showStartingField = false;
        private bool showInitialField = false;
        private bool showFeaturePointsIndex = false;
        private ScalarField scalarField = ScalarField.None;
        #endregion

        public bool caughtException = false;


        private ShowSegmentationStyle segmentationStyle = ShowSegmentationStyle.By_Vertex;
        /// <summary>
        /// control the segmentation display style
        /// </summary>
        public ShowSegmentationStyle SegmentationStyle
        {
            get { return segmentationStyle; }
            set
            {
                segmentationStyle = value;
                FnRefresh();
            }
        }
        /// <summary>
        /// The whole pipeline runs here, so the segmenter is ready to use only once construction
        /// returns.
        /// </summary>
        public IsolineSegmenter(MyGeometry.Mesh m, Options op, byte viewIndex)
        {
            mesh = m;
            options = op;
            ViewIndex = viewIndex;
            caughtException = SegModel();
        }
        /// <summary>
        /// Makes the first d rings of allFoundedRings the cutting rings and rebuilds the
        /// segmentation. allFoundedRings holds rings in the order they were kept, so the earliest
        /// chosen rings are used first. The call returns unchanged before candidates exist or when
        /// d exceeds their number. With d = 0 there are no barriers, so each connected piece of the
        /// mesh becomes one region.
        /// </summary>
        public void SetNumOfSegments(int d)
        {
            if (allFoundedRings == null) return;
            int ringsNum = allFoundedRings.Count;
            if (ringsNum < d) return;
            allFinalRings.Clear();
            for (int i = 0; i < d; i++)
            {
                allFinalRings.Add(allFoundedRings[i]);
            }
            UpdateSegmentation();

        }
        /// <summary>
        /// FloodFill must come first, because the other steps read components. SmoothSegmentation
        /// runs last, on the labels that FindFinalSegmentation produces.
        /// </summary>
        public void UpdateSegmentation()
        {
            FloodFill();
            AssignComponentsColors();
            FindFinalSegmentation();
            SmoothSegmentation();
        }
        /// <summary>
        /// Cuts the mesh into numOfSegments parts: the candidate rings are found once from the
        /// fields in allFieldValues, and numOfSegments - 1 of them cut the mesh.
        /// </summary>
        public void RunSegmentation(int numOfSegments)
        {
            if (allFieldValues == null) return;
            if (allFoundedRings == null)
                FindCandidateRings();
            // For example, four segments use the first three kept rings.
            SetNumOfSegments(numOfSegments - 1);
        }
        /// <summary>
        /// The fields are scaled to [0, 1], the range of the isoline levels. Rings of their
        /// isolines that split the mesh where it narrows (narrower than the strips beside them,
        /// volumeVariation below 0) are possible cuts; taken best score (concavity times gradient)
        /// first, a ring is kept as a candidate unless it crosses a kept ring or the two strips
        /// beside it on either side, so kept rings cut the mesh apart.
        /// </summary>
        private void FindCandidateRings()
        {
            int Q = allFieldValues.Length;
            int Fnum = mesh.FaceCount;
            allFieldFaceGradient = new double[Q][];
            sumFaceGradient = new double[Fnum];
            for (int q = 0; q < Q; q++)
            {
                // NormalizeData works on the field arrays themselves, so allFieldValues holds the
                // rescaled fields afterwards.
                NormalizeData(allFieldValues[q]);
                allFieldFaceGradient[q] = ComputeFaceGradient(allFieldValues[q]);
                for (int f = 0; f < Fnum; f++)
                    sumFaceGradient[f] += allFieldFaceGradient[q][f];
            }
            FindAllIsolnes();
            FindAllIsoRings();

            List<Isoline> rings = new List<Isoline>();
            foreach (var fieldRings in allIsolineRings)
                rings.AddRange(fieldRings);
            ComputeIsolineGlobalConcavity(rings);
            // A ring stays a possible cut only if it split its neighbourhood into two sides and
            // its volumeVariation is negative.
            possibleCandidates = rings.FindAll(r => r.leftStrips != null && r.volumeVariation < 0);
            // Set before the two scoring calls because both iterate allCandidateRings.
            allCandidateRings = possibleCandidates;
            ComputeCandidateFaceScores();
            ComputeCandidateIsolineGradient();

            PriorityQueue queue = new PriorityQueue();
            for (int i = 0; i < possibleCandidates.Count; i++)
                queue.Insert(new RingRecord(i, -possibleCandidates[i].volumeVariation * possibleCandidates[i].gradient));
            bool[] taken = new bool[Fnum];
            allFoundedRings = new List<Isoline>();
            List<double> scores = new List<double>();
            while (!queue.IsEmpty())
            {
                RingRecord rr = queue.DeleteMin() as RingRecord;
                Isoline ring = possibleCandidates[rr.index];
                // A ring touching any face already claimed by a kept ring or its near layers is
                // skipped.
                if (ring.segments.Any(s => taken[s.FaceIndex])) continue;
                foreach (var s in ring.segments) taken[s.FaceIndex] = true;
                // Besides its own faces, a kept ring claims its first two layers on each side. Two
                // kept rings therefore cannot lie side by side.
                foreach (var strip in ring.leftStrips.Take(2).Concat(ring.rightStrips.Take(2)))
                    foreach (var f in strip) taken[f] = true;
                allFoundedRings.Add(ring);
                scores.Add(rr.score);
            }
            ringsScores = scores.ToArray();
            candidateRingsGroup = new List<List<Isoline>>();
            // Groups the kept rings by the field they came from, one list per field in field
            // order.
            for (int q = 0; q < Q; q++)
                candidateRingsGroup.Add(allFoundedRings.FindAll(r => r.fieldIndex == q));
            allCandidateRings = new List<Isoline>(allFoundedRings);
            finalRingsColors = GenerateColors(ringsScores);
            // No ring cuts the mesh until SetNumOfSegments fills this list.
            allFinalRings = new List<Isoline>();
            Program.OutputText("candidate rings: " + allCandidateRings.Count + " of " + possibleCandidates.Count, true);
        }
        /// <summary>
        /// Length of the field's gradient on each face, from the field's values at its corners.
        /// </summary>
        private double[] ComputeFaceGradient(double[] field)
        {
            // For each face, n is the unnormalised normal, so |n| is twice the area. Each corner
            // value times n crossed with its opposite edge, summed and divided by n·n, gives the
            // field's gradient on the face. A face of zero area divides by zero.
            double[] g = new double[mesh.FaceCount];
            for (int f = 0; f < mesh.FaceCount; f++)
            {
                Vector3d grad = new Vector3d();
                Vector3d[] p = new Vector3d[3];
                for (int k = 0; k < 3; k++)
                    p[k] = new Vector3d(mesh.VertexPos, mesh.FaceIndex[f * 3 + k] * 3);
                Vector3d n = (p[1] - p[0]).Cross(p[2] - p[0]);
                for (int k = 0; k < 3; k++)
                    grad += field[mesh.FaceIndex[f * 3 + k]] * n.Cross(p[(k + 2) % 3] - p[(k + 1) % 3]);
                g[f] = grad.Length() / n.Dot(n);
            }
            return g;
        }
        private int initialRandomPoint = -1;
        private double[] initialField = null;
        private int startingPoint = -1;
        private double[] startingField = null;
        private List<double[]> radiusDistributions = null;
        /// <summary>
        /// Returns true when the extremities and fields could not be computed, and false after
        /// pairs, pairwise descriptors and features are built.
        /// </summary>
        private bool ObtainExtremitiesAndFields()
        {
            Program.OutputText("Find shape extremities & obtain associating harmonic fields ...", true);
            if (!ComputeShapeExtremitiesAndRelatedFields()) {
                return true;
            }
            Program.OutputText("Get pair-wise discriptors ...", true);
            // featurePairs must be filled by GetAllPairs before the descriptors are computed from
            // it, and GetFeatures runs after both.
            GetAllPairs();
            ComputeAllPairwiseDiscriptors(featurePairs);
            GetFeatures();
            return false;
        }
        /// <summary>
        /// Copies each line's radius into an array, keeping the list's order.
        /// </summary>
        private double[] GetIsolineRadiusDistributions(List<Isoline> lines)
        {
            double[] distribution = new double[lines.Count];
            int index = 0;
            foreach (var item in lines)
            {
                distribution[index++] = item.radius;
            }
            return distribution;
        }
        /// <summary>
        /// Copies each line's entropy into an array, keeping the list's order.
        /// </summary>
        private double[] GetIsolineEntropyDistributions(List<Isoline> lines)
        {

            double[] distribution = new double[lines.Count];
            int index = 0;
            foreach (var item in lines)
            {
                distribution[index++] = item.entropy;
            }
            return distribution;
        }
        #endregion
        #endregion
        #region PIPELINE
        /// <summary>
        /// Returns true when the extremities and their fields could not be computed, which sets
        /// caughtException.
        /// </summary>
        private bool SegModel()
        {
                bool failed = false;
                BeginProcess();
                DateTime dt1 = DateTime.Now; //开始计时相关
                #region 预处理
                // Face areas, Gaussian curvature and the geodesic mesh are prepared before any
                // algorithm branch runs.
                faceAreas = GetFaceAreas();
                gaussianCurvature = GetGaussianCurvature();
                InitGeoMesh();
                #endregion
                #region 寻找shape extremge 
                switch (options.Algo)
                {
                    case Algorithm.ShapeCorrespondence:
                        failed = ObtainExtremitiesAndFields(); break;
                    case Algorithm.SegmentationAndSkeleton:
                        Program.OutputText("---------------------------------------------------------", true);
                        Program.OutputText("Skeleton extraction part ...", true);
                        failed = ObtainExtremitiesAndFields();
                        // When the extremity step fails, the skeleton and segment steps are
                        // skipped.
                        if (failed) break;
                        Program.OutputText("Compute nodes stability ...", true);
                        GetAllPaths();
                        GetAllNodes();
                        ComputeNodesStability();
                        DividsIntoSegments();
                        MergeSegments();
                        ComputeSegmentations();
                        CompleteSkeleton();
                        GetFeatures();
                        Program.OutputText("---------------------------------------------------------", true);
                        break;
                    // This branch never sets failed, so it always counts as success.
                    case Algorithm.IntrinsicSymmetry:
                        Program.OutputText("---------------------------------------------------------", true);
                        Program.OutputText("Intrinsic Partial Symmetry Detection ...", true);
                        GetSDF();
                        Program.OutputText("sampling points ...", true);
                        SampleSurface();
                        Program.OutputText("compute geodesic distances per feature point ...", true);
                        ComputeSampleGeodists();
                        Program.OutputText("pairing points ...", true);
                        PairingSamplePoints();
                        Program.OutputText("compute top pairs' descriptors ...", true);
                        GetTopPairDescriptors();
                        ShowFronts = true;
                        ShowFacesOnStroke = true;
                        Program.OutputText("pair-wise voting ...", true);
                        PairwiseVoting();
                        GetVertexVotes();
                        Program.OutputText("---------------------------------------------------------", true);
                        break;
                }
                #endregion

                DateTime dt2 = DateTime.Now;

                TimeSpan ts3 = dt2 - dt1;
                Program.OutputText("time cost: " + ts3.TotalSeconds.ToString() + "s", true);
                Program.OutputText("-----------------------------", true);
                EndProcess();
                // On failure the method returns before crtFPNumber is set.
                if (failed) return true;

                if (featurePoints.Length > 0)
                {
                    crtFPNumber = 0;
                }
                return false;
        }
        #endregion
        #region public 参数的获取
        public List<double[]> RadiusDistribution { get { return radiusDistributions; } }
        public Feature[] features = null;
        private VertexPair[] featurePairs = null;
        private PairwisePath[,] pairWisePathes = null;
        #endregion
    }
}
