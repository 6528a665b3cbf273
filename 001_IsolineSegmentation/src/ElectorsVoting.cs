/*
 * Matches two feature sets by growing sets of feature pairs that agree with each other, then
 * letting those sets vote. The constructor runs three stages in a fixed order. First, a
 * level-by-level search fills searchTree; each node extends its parent's match set by one later
 * candidate pair that passes path-length and path-distance checks, and also a transformation check
 * once three pairs are already matched. Next, voting counts how often each pair appears in the
 * deeper sets and greedily picks a one-to-one match. Last, a similarity score is derived from the
 * shape of the tree. Each stage reads the fields the previous one filled, so they cannot be
 * reordered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace IsolineSegmentation
{
    public class ElectorsVoting
    {
        /// <summary>
        /// Caps the tree at 20 levels, so no match set grows beyond 20 pairs even when further
        /// consistent candidates remain.
        /// </summary>
        private const int MaxSearchLevel = 20;

        /// <summary>
        /// Votes per feature pair, indexed [index in featureList1][index in featureList2];
        /// VoteBestMatch fills it and ComputeSimilarity reads it.
        /// </summary>
        private double[][] votingTable;
        private List<FeaturePair> bestMatch;
        /// <summary>
        /// Indexed [candidate feature in set 1, matched feature in set 1, candidate feature in set
        /// 2, matched feature in set 2]; any value above 0.5 rejects a candidate during the search.
        /// </summary>
        private double[, , , ] pathDistMat = null;
        /// <summary>
        /// One list per level: entry 0 holds single-pair roots and entry k holds sets of k+1 pairs,
        /// each node reaching the rest of its set through Parent links.
        /// </summary>
        private List<List<SearchTreeNode>> searchTree = null;
        /// <summary>
        /// The caller's array, held by reference: the search writes each pair's order, and voting
        /// writes its votes and then sorts the array in place.
        /// </summary>
        private FeaturePair[] allPossiblePairs = null;

        public List<FeaturePair> BestMatch
        {
            get { return bestMatch; }
        }

        // Algorithm variables
        private Feature[] featureList1 = null;
        private Feature[] featureList2 = null;

        /// <summary>
        /// Descriptors between two features of the same set, indexed by both feature indices; the
        /// search reads their path length and path midpoint.
        /// </summary>
        private PairwiseDescriptor[,] prDescriptor1 = null;
        private PairwiseDescriptor[,] prDescriptor2 = null;

        private double similarity;

        /// <summary>
        /// Constructor
        /// </summary>
        public ElectorsVoting(Feature[] fList1, Feature[] fList2,
            PairwiseDescriptor[,] p1, PairwiseDescriptor[,] p2, double[, , ,] path_dist_mat, FeaturePair[] pairs)
        {
            featureList1 = fList1;
            featureList2 = fList2;
            prDescriptor1 = p1;
            prDescriptor2 = p2;
            pathDistMat = path_dist_mat;
            allPossiblePairs = pairs;

            searchTree = new List<List<SearchTreeNode>>();

            Program.OutputText("Select electors",true);
            SearchElectors_BFS();

            Program.OutputText("Voting", true);
            bestMatch = VoteBestMatch();

            double _similarity = ComputeSimilarity();
            similarity = _similarity;
            Program.OutputText("Similarity: " + _similarity,true);
        }

        /// <summary>
        /// Select electors using breadth first search
        /// </summary>
        private void SearchElectors_BFS()
        {
            Program.OutputText("--Init first level tree nodes", true);

            // Level one holds one parentless node per candidate pair; setting order = i lets each
            // later child record where its pair sits in the still unsorted array.
            List<SearchTreeNode> currentLevel = new List<SearchTreeNode>();
            for (int i = 0; i < allPossiblePairs.Length; i++)
            {
                FeaturePair pair = allPossiblePairs[i];
                pair.order = i;
                SearchTreeNode node = new SearchTreeNode(pair.I.index, pair.J.index, i, null,1);
                currentLevel.Add(node);
            }

            // Rebuilt for every node from its parent chain, with forward mapping set-1 index to
            // set-2 index and backward the reverse; the dictionaries are cleared and reused rather
            // than reallocated.
            Dictionary<int, int> matchSetForward = new Dictionary<int, int>();
            Dictionary<int,int> matchSetBackward = new Dictionary<int,int>();

            Dictionary<int, int> topCount = new Dictionary<int, int>();
            Dictionary<int, int> bottomCount = new Dictionary<int, int>();
            // The search stops when a level yields no extensions or after MaxSearchLevel levels;
            // each level is stored before its children are built.
            while (currentLevel.Count > 0 && searchTree.Count < MaxSearchLevel)
            {
                List<SearchTreeNode> nextLevel = new List<SearchTreeNode>();
                searchTree.Add(currentLevel);

                Program.OutputText("--" + currentLevel.Count, true);
                foreach (SearchTreeNode srcNode in  currentLevel)
                {
                    matchSetForward.Clear();
                    matchSetBackward.Clear();
                    SearchTreeNode node = srcNode;
                    SearchTreeNode root = null;
                    do
                    {
                        matchSetForward.Add(node.Index1, node.Index2);
                        matchSetBackward.Add(node.Index2, node.Index1);
                        if (node.Parent == null)
                        {
                            root = node;
                        }
                        node = node.Parent;
                    }
                    while (node != null);

                    int iterStep = 1;
                    for (int pairIndex = srcNode.PairIndex; pairIndex < allPossiblePairs.Length; pairIndex += iterStep)
                    {
                        FeaturePair pair1 = allPossiblePairs[pairIndex];
                        double error = 0.0;
                        // Whether I or J appears in any of the pairs in match set
                        if (matchSetForward.ContainsKey(pair1.I.index)) continue;
                        if (matchSetForward.ContainsValue(pair1.J.index)) continue;

                        // The pair must has same pair-wise relationship with existing pairs
                        bool correctPath = true;

                        // #1 Path length check
                        foreach (KeyValuePair<int, int> matchPair in matchSetForward)
                        {
                            PairwiseDescriptor prDescriptor11 = prDescriptor1[pair1.I.index, matchPair.Key];
                            PairwiseDescriptor prDescriptor22 = prDescriptor2[pair1.J.index, matchPair.Value];
                            double pathLength11 = prDescriptor11.pathLength;
                            double pathLength12 = prDescriptor22.pathLength;
                            // Relative difference of the two path lengths against their mean. For
                            // example, lengths 10 and 16 give 6/13 ≈ 0.46 and pass, while 10 and
                            // 20 give 10/15 ≈ 0.67 and reject the candidate.
                            double pairDist = Math.Abs(pathLength11 - pathLength12) / ((pathLength11 + pathLength12) / 2);
                            if (pairDist > 0.5)
                            {
                                correctPath = false;
                                break;
                            }
                        }
                        if (!correctPath) continue;
                        
                        // #2 Bounding box shape distance check
                        correctPath = true;
                        foreach (KeyValuePair<int, int> matchPair in matchSetForward)
                        {
                            // The candidate must agree with every already matched pair, and a
                            // single failure rejects it.
                            double dist = pathDistMat[pair1.I.index,matchPair.Key,pair1.J.index,matchPair.Value];
                            if (dist > 0.5)
                            {
                                correctPath = false;
                                break;
                            }
                        }
                        if (!correctPath) continue;

                        // Only a candidate that would become the fourth or later pair goes through
                        // this check. Sets of up to three pairs pass on the first two checks
                        // alone, and their nodes keep error 0.
                        if (matchSetForward.Count >= 3)
                        {
                            #region Compuate transformation difference
                            // #3 Transformation error
                            Vector3d Pos = pair1.I.pos;
                            Vector3d nbrPos = pair1.J.pos;

                            Matrix3d UUT = new Matrix3d();
                            Matrix3d VUT = new Matrix3d();
                            Matrix3d VVT = new Matrix3d();
                            Matrix3d UVT = new Matrix3d();

                            topCount.Clear();
                            bottomCount.Clear();

                            // #3.1 Constraint on neighbor-point relationship
                            int neighbourNum = 4;   // Use 4 nearest points in pair 1
                            Feature nPair1I = pair1.I;
                            Feature nPair1J = pair1.J;
                            int neighbourCount = 0;
                            for (int i = 0; i < nPair1I.adjacencyFeatures.Count && neighbourCount < neighbourNum; i++)
                            {
                                int matchIndex1 = nPair1I.adjacencyFeatures[i].index;
                                if (matchSetForward.Keys.Contains(matchIndex1))
                                {
                                    topCount.Add(matchIndex1, matchSetForward[matchIndex1]);
                                    neighbourCount++;
                                }
                            }
                            neighbourCount = 0;
                            for (int i = 0; i < nPair1J.adjacencyFeatures.Count && neighbourCount < neighbourNum; i++)
                            {
                                int matchIndex1 = nPair1J.adjacencyFeatures[i].index;
                                if (matchSetBackward.Keys.Contains(matchIndex1))
                                {
                                    bottomCount.Add(matchIndex1, matchSetBackward[matchIndex1]);
                                    neighbourCount++;
                                }
                            }

                            // Each matched neighbour adds two offset correspondences: the offset
                            // from the candidate's position to the neighbour's position, and the
                            // offset to the midpoint of the path between them. Both are
                            // accumulated into the four matrices, which start at zero for every
                            // candidate.
                            foreach (KeyValuePair<int,int> oldPair in topCount)
                            {
                                // Select old feature pair
                                int index1 = oldPair.Key;
                                int index2 = oldPair.Value;

                                Vector3d CurOld = featureList1[index1].pos - Pos;
                                Vector3d NbrOld = featureList2[index2].pos - nbrPos;

                                UUT += CurOld.OuterCross(CurOld);
                                VUT += NbrOld.OuterCross(CurOld);
                                VVT += NbrOld.OuterCross(NbrOld);
                                UVT += CurOld.OuterCross(NbrOld);

                                CurOld = prDescriptor1[nPair1I.index, index1].pathMidPoint - Pos;
                                NbrOld = prDescriptor2[nPair1J.index, index2].pathMidPoint - nbrPos;
                                UUT += CurOld.OuterCross(CurOld);
                                VUT += NbrOld.OuterCross(CurOld);
                                VVT += NbrOld.OuterCross(NbrOld);
                                UVT += CurOld.OuterCross(NbrOld);
                            }

                            // The fitted map VUT·UUT⁻¹ is compared, in Frobenius norm, with its
                            // orthogonal factor, which is negated when its determinant is
                            // negative. A difference above 1 rejects the candidate.
                            Matrix3d VUTInverse = VUT * UUT.Inverse();
                            Matrix3d Wuv = VUTInverse.OrthogonalFactor(0.1);
                            double det1 = Wuv.Determinate();
                            if (det1 < 0) Wuv *= -1;
                            double mismatchError = (VUTInverse - Wuv).FrobeniusNorm();
                            // The transformation error need not to be larger than 1
                            if (mismatchError > 1.0) continue;
                            error = mismatchError;

                            // The same fit is repeated from set-2 offsets to set-1 offsets, and
                            // the node keeps the larger of the two errors.
                            VUTInverse = UVT * VVT.Inverse();
                            Wuv = VUTInverse.OrthogonalFactor(0.1);
                            det1 = Wuv.Determinate();
                            if (det1 < 0) Wuv *= -1;
                            mismatchError = (VUTInverse - Wuv).FrobeniusNorm();
                            // The transformation error need not to be larger than 1
                            if (mismatchError > 1.0) continue;
                            if (mismatchError > error) error = mismatchError; // Use the larger error
                            #endregion
                        }                        
                        
                        // PairIndex is the candidate's position in the array, so this child's own
                        // extensions scan only from there onward.
                        SearchTreeNode nextNode = new SearchTreeNode(pair1.I.index, pair1.J.index, pair1.order, srcNode);
                        nextNode.TransformationError = error;
                        nextLevel.Add(nextNode);
                    }                    
                }
                currentLevel = nextLevel;
            }
        }

        /// <summary>
        /// Decide the best match using search tree
        /// </summary>
        /// <returns>Best match function</returns>
        private List<FeaturePair> VoteBestMatch()
        {
            int M = featureList1.Length;
            int N = featureList2.Length;

            // Init vote table
            double[][] _vote = new double[M][];
            for (int i = 0; i < M; i++)
            {
                _vote[i] = new double[N];
                for (int j = 0; j < N; j++)
                    _vote[i][j] = 0;
            }
            votingTable = _vote;

            // Only sets of four or more pairs vote, which are exactly the ones that passed the
            // transformation check.
            for (int i_level = 3; i_level < searchTree.Count; i_level++)
            {
                List<SearchTreeNode> level = searchTree[i_level];
                double minError = double.MaxValue;
                double maxError = double.MinValue;

                foreach (SearchTreeNode srcNode1 in level)
                {
                    SearchTreeNode node1 = srcNode1;
                    if (node1.TransformationError < minError) minError = node1.TransformationError;
                    if (node1.TransformationError > maxError) maxError = node1.TransformationError;
                }

                // Do weighted voting
                foreach (SearchTreeNode srcNode in level)
                {
                    SearchTreeNode node = srcNode;
                    SearchTreeNode root = node;
                    double weight = 1 - (root.TransformationError - minError) / (maxError - minError);
                    // Each node adds one vote to every pair along its chain back to the root, so a
                    // node at level index 4 adds 1 to each of its five pairs' cells.
                    do
                    {
                        weight = 1 - (root.TransformationError - minError) / (maxError - minError);
                        _vote[root.Index1][root.Index2]++;
                        root = root.Parent;
                    } while (root != null);
                }
            }

            // Convert votes to all possible pairs
            foreach (FeaturePair pair in allPossiblePairs)
            {
                int index1 = pair.I.index;
                int index2 = pair.J.index;
                pair.votes = _vote[index1][index2];
            }

            // Sorted by FeaturePair's own ordering, which decides the order in which the greedy
            // pass below offers pairs.
            Array.Sort(allPossiblePairs);

            // Solve the assignment problem
            HashSet<int> usedFirst = new HashSet<int>();
            HashSet<int> usedSecond = new HashSet<int>();
            Dictionary<int, int> match = new Dictionary<int, int>();
            List<FeaturePair> bestMatch = new List<FeaturePair>();
            double lastVote = 0.0;
            double firstVote = -1;
            // Greedy one-to-one assignment. A pair is taken only if neither feature is used yet,
            // it has votes, and the last accepted vote is at most five times its own. For example,
            // after accepting 30 votes, a pair with 6 (ratio 5) is taken and a pair with 5 (ratio
            // 6) is skipped.
            foreach (FeaturePair pair in allPossiblePairs)
            {
                if (match.Keys.Contains(pair.I.index)) continue;
                if (match.Values.Contains(pair.J.index)) continue;
                if (pair.votes == 0) continue;
                if (lastVote > 0.0 && lastVote / pair.votes > 5) continue;
                match.Add(pair.I.index, pair.J.index);
                bestMatch.Add(pair);
                lastVote = pair.votes;
                if (firstVote < 0) firstVote = pair.votes;
            }

            return bestMatch;
        }

        /// <summary>
        /// Compute match similarity between these two outlines
        /// \param[in] voteTable votes of each feature pair
        /// \param[in] bestMatch best match function of this model pair
        /// \return match similarity between the two outlines
        /// </summary>
        private double ComputeSimilarity()
        {
            // Needs at least one feature in the first set, because row 0 supplies N.
            int M = votingTable.Length;
            int N = votingTable[0].Length;
            
            // #1 The ratio of best match/(sum-best match)
            double sum = 0;
            double sum2 = 0;
            // Sums the votes of the chosen pairs and their squares; ratio below divides the
            // squared sum by the sum of squares over the whole table.
            foreach (FeaturePair pair in bestMatch)
            {
                double vote = votingTable[pair.I.index][pair.J.index];
                sum += vote;
                sum2 += vote * vote;
            }

            double maxValue = 0.0;
            double sum1 = 0.0;
            double tt1 = 0.0;
            foreach (double[] row in votingTable)
            {
                foreach (double element in row)
                {
                    double value = element;
                    if (value > maxValue) maxValue = value;
                    sum1 += value;
                    tt1 += value * value;
                }
            }

            double mean1 = sum1 / (M * N);
            double m3 = 0;
            double m22 = 0;

            foreach (double[] row in votingTable)
            {
                foreach (double element in row)
                {
                    double value = element;
                    double tt11 = value - mean1;
                    m3 += tt11 * tt11 * tt11;
                    m22 += tt11 * tt11;
                }
            }

            m3 /= (M * N);
            m22 /= (M * N);

            // Skewness of all table entries, computed as the third central moment over the 1.5
            // power of the second. stat_norm_variance is the root mean square of the entries
            // divided by their mean.
            double stat_skewness = m3 / (Math.Pow(m22 , 1.5));
            double stat_norm_variance = Math.Sqrt(tt1 / (M * N)) / mean1;

            double ratio = sum2 / tt1;

            double level = 0;
            double sum_item = 0, mean_item = 0;
            // The same moments applied to node counts per level; level becomes the 1-based level
            // number averaged with node counts as weights.
            for (int i = 0; i < searchTree.Count; i++) sum_item += searchTree[i].Count;

            mean_item = sum_item / searchTree.Count;
            m22 = m3 = 0;
            for (int i = 0; i < searchTree.Count; i++)
            {
                double tt11 = searchTree[i].Count - mean_item;
                m3 += tt11 * tt11 * tt11;
                m22 += tt11 * tt11;
                level += (i + 1) * (searchTree[i].Count / sum_item);
            }

            m3 /= searchTree.Count;
            m22 /= searchTree.Count;

            double level_skewness = m3 / Math.Pow(m22, 1.5);

            // #2 Statistics of tree depth
            double ave_depth = 0;
            int indeSum = 0;
            // ave_depth ends as the mean 1-based level over all nodes. For example, level counts
            // 10, 6 and 2 give (10·1 + 6·2 + 2·3)/18 ≈ 1.56.
            foreach (List<SearchTreeNode> level1 in searchTree)
            {
                indeSum++;
                foreach (SearchTreeNode node in level1)
                {
                    ave_depth += indeSum;                    
                }
            }
            ave_depth /= sum_item;

            // Scales the mean depth by the number of levels and divides by M·N; with the counts
            // above and 5×4 features this gives 1.56·3/20 ≈ 0.23.
            return ave_depth * searchTree.Count / (M * N);
        }
    }
}
