/*
 * Matches the feature points of two segmented meshes and marks the matches for display. The
 * constructor runs a fixed sequence. It orders each feature's neighbours by path length and fills
 * a four-index table of distances between paths on the two meshes. It then reduces that table to
 * one normalized distance per feature pair through an assignment, keeps the pairs below a cutoff
 * as candidates, and hands them to the matcher chosen in Options. The path table must exist before
 * feature distances are computed, and feature distances must exist before pairing, since each step
 * reads the previous step's output. Matches end up in matchedPairs, and the colouring step walks
 * that list to give both features of each match one colour.
 */
using System;
using System.Collections.Generic;

using MyGeometry;
using System.Drawing;

using System.ComponentModel;
namespace IsolineSegmentation
{
    public partial class StochasticMatching
    {
        /// <summary>
        /// Settings read by the matcher; the Category attributes group the properties under
        /// headings when an instance is shown in a PropertyGrid.
        /// </summary>
        public class Options
        {
            public enum MatchingAlgorithm
            {
                AntProbe = 0,
                ElectorsVoting = 1,
                KPairsVoting = 2,
            };
            private MatchingAlgorithm algoritm;
            private double clusterThreshold;
            private double descriptorThresh;

            private double rndProb;
            private int iter;
            private double alpha;
            private double decay;

            private bool bPath;
            private bool bNode;
            private bool bTrans;
            private int K1;

            [Category("General Options")]
            public MatchingAlgorithm algorithm
            {
                get { return algoritm; }
                set { algoritm = value; }
            }
            [Category("Matching options")]
            public double clusteringThreshold
            {
                get { return clusterThreshold; }
                set { clusterThreshold = value; }
            }
            /// <summary>
            /// Ratio limit used to choose the candidate cutoff: a distance becomes the cutoff once
            /// it exceeds this many times the smallest distance. It has no Category, so a
            /// PropertyGrid lists it under Misc.
            /// </summary>
            public double descriptorThreshold
            {
                get { return descriptorThresh; }
                set { descriptorThresh = value; }
            }

            /// <summary>
            /// AntProbing hands the whole Options object to AntProbeSystem, the only matcher here
            /// that receives it.
            /// </summary>
            [Category("Ant Probe Options")]
            public double randomProbability
            {
                get { return rndProb; }
                set { rndProb = value; }
            }
            [Category("Ant Probe Options")]
            public int iterations
            {
                get { return iter; }
                set { iter = value; }
            }
            [Category("Ant Probe Options")]
            public double pheromoneImportance
            {
                get { return alpha; }
                set { alpha = value; }
            }
            [Category("Ant Probe Options")]
            public double decayRate
            {
                get { return decay; }
                set { decay = value; }
            }

            [Category("K-pairs Voting Options")]
            public bool usingPathCost
            {
                get { return bPath; }
                set { bPath = value; }
            }
            [Category("K-pairs Voting Options")]
            public bool usingNodeCost
            {
                get { return bNode; }
                set { bNode = value; }
            }
            [Category("K-pairs Voting Options")]
            public bool usingTransformationCost
            {
                get { return bTrans; }
                set { bTrans = value; }
            }

            /// <summary>
            /// Number of pairs in each voting group; with the default 4, a group holds 4 pairs and
            /// 6 paths between them.
            /// </summary>
            [Category("K-pairs Voting Options")]
            public int K
            {
                get { return K1; }
                set { K1 = value; }
            }

            public Options()
            {
                this.algorithm = MatchingAlgorithm.KPairsVoting;
                this.clusteringThreshold = 0.0001;

                this.K = 4;
                this.usingNodeCost = true;
                this.usingPathCost = true;
                this.usingTransformationCost = true;

                this.randomProbability = 0.7;
                this.iterations = 15;
                this.pheromoneImportance = 2.0;
                this.decayRate = 0.1;
                this.descriptorThreshold = 10;

            }
        }
    }
    public partial class StochasticMatching
    {

        /// <summary>
        /// Rows are set-1 feature indices and columns are set-2 indices; each cell sums exp(-cost)
        /// over the voting groups that contain that pair. Only KPairsVoting fills it, so it stays
        /// null under the other algorithms.
        /// </summary>
        public double[][] votingtable = null;

        Options opt = null;
        /// <summary>
        /// Taken from FeaturePoints.Length, while other steps use the features arrays' lengths;
        /// pairing indexes the distance matrix with these sizes, so the two counts must agree.
        /// </summary>
        int set1Size = 0;
        int set2Size = 0;

        Feature[] featureSet1 = null;
        Feature[] featureSet2 = null;
        PairwiseDescriptor[,] pairDescriptor1 = null;
        PairwiseDescriptor[,] pairDescriptor2 = null;
        /// <summary>
        /// One pair object for every (set-1, set-2) index pair, candidate or not; the K-pairs
        /// result is read from here.
        /// </summary>
        FeaturePair[,] possiblePairs = null;
        /// <summary>
        /// The pairs under the distance cutoff, in row-major order, each with order equal to its
        /// position.
        /// </summary>
        FeaturePair[] candidatePairs = null;

        List<FeaturePair> matchedPairs = null;
        /// <summary>
        /// save the distance of all pairs
        /// </summary>
        double[][] featureDistMatrix = null;
        /// <summary>
        /// Indexed [a, b, c, d]: the distance between the path from a to b on the first mesh and
        /// the path from c to d on the second. Cells where a equals b or c equals d are never
        /// written and stay 0. Size grows with the square of each set size; for example, 20
        /// features in each set give 160,000 cells.
        /// </summary>
        double[, ,,] pathDistMatrix = null;

        public StochasticMatching(IsolineSegmenter m1, IsolineSegmenter m2, Options opt)
        {
            // When either segmenter failed, the object is left with null tables and no matches.
            if (m1.caughtException || m2.caughtException)
                return;
            this.opt = opt;
            this.set1Size = m1.FeaturePoints.Length;
            this.set2Size = m2.FeaturePoints.Length;
            this.featureSet1 = m1.features;
            this.featureSet2 = m2.features;
            this.pairDescriptor1 = m1.pairDescriptors;
            this.pairDescriptor2 = m2.pairDescriptors;

            // Needs pairDescriptors filled for every ordered pair of distinct features, because it
            // reads their path lengths.
            this.GetFeaturesAdjacencyOrder();

            // Must run before GetAllPossiblePairs, whose distance computation reads
            // pathDistMatrix.
            this.ComputePathsDistanceMatrix();
            this.GetAllPossiblePairs();

            // Clears flags from any earlier run so that only this run's matches end up marked.
            foreach (Feature f in featureSet1)
                f.matched = false;
            foreach (Feature f in featureSet2)
                f.matched = false;
            //match all feature points
            switch (opt.algorithm)
            {
                case Options.MatchingAlgorithm.AntProbe:
                    this.AntProbing();
                    break;
                case Options.MatchingAlgorithm.ElectorsVoting:
                    this.ElectorVoting();
                    break;
                case Options.MatchingAlgorithm.KPairsVoting:
                    this.KPairsVoting(this.opt.K);
                    break;
            }
            this.AssignRandomMatchColors();
            // Switches the display to show matched points only.
            m1.showMatchedFeaturePoints = m2.showMatchedFeaturePoints = true;
            m1.ShowFeaturePointCrt = m2.ShowFeaturePointCrt = false;
            m1.ShowFeaturePointsAll = m2.ShowFeaturePointsAll = false;
        }
        /// <summary>
        /// The normalized feature distance matrix; null if the constructor returned early.
        /// </summary>
        public double[][] DistMatrix
        {
            get
            {
                return featureDistMatrix;
            }
        }
        /// <summary>
        /// For each feature, collects the path length to every other feature of the same set, sorts
        /// the lengths in ascending order and stores the features in that order. Example: if the
        /// paths from feature 0 to features 1 and 2 measure 5 and 2, its list becomes [feature 2,
        /// feature 1].
        /// </summary>
        void GetFeaturesAdjacencyOrder()
        {
            // One less than the set size because each feature skips itself; every record slot is
            // filled only if each feature appears once in its set.
            int numSetP = set1Size - 1;
            int numSetC = set2Size - 1;
            foreach (Feature fp in featureSet1)
            {
                Vector3d p = fp.pos;
                FeatureDistanceRecord[] records = new FeatureDistanceRecord[numSetP];
                int count = 0;
                foreach (Feature cur in featureSet1)
                {
                    if (cur == fp)
                        continue;
                    int i = fp.index;
                    int j = cur.index;
                    double pathLen = pairDescriptor1[i, j].pathLength;
                    records[count++] = (new FeatureDistanceRecord(cur.index, pathLen));
                }
                Array.Sort<FeatureDistanceRecord>(records);
                fp.adjacencyFeatures = new List<Feature>();
                for (int i = 0; i < numSetP; i++)
                {
                    fp.adjacencyFeatures.Add(featureSet1[records[i].index]);
                }
            }

            // Same procedure for the second set, using its own descriptors.
            foreach (Feature fp in featureSet2)
            {
                Vector3d p = fp.pos;
                FeatureDistanceRecord[] records = new FeatureDistanceRecord[numSetC];
                int count = 0;
                foreach (Feature cur in featureSet2)
                {
                    if (cur == fp)
                        continue;
                    int i = fp.index;
                    int j = cur.index;
                    double pathLen = pairDescriptor2[i, j].pathLength;
                    records[count++] = (new FeatureDistanceRecord(cur.index, pathLen));
                }
                Array.Sort<FeatureDistanceRecord>(records);
                fp.adjacencyFeatures = new List<Feature>();
                for (int i = 0; i < numSetC; i++)
                {
                    fp.adjacencyFeatures.Add(featureSet2[records[i].index]);
                }
            }
        }
        /// <summary>
        /// Fills a set-1 by set-2 matrix with ComputeDistance and divides every entry by the
        /// largest, so the largest becomes 1; for example, entries 2, 4 and 8 become 0.25, 0.5 and
        /// 1.
        /// </summary>
        void GetFeaturesDistanceMatrix()
        {
            int rows = featureSet1.Length;
            int cols = featureSet2.Length;
            featureDistMatrix = new double[rows][];
            for (int j = 0; j < rows; j++)
            {
                this.featureDistMatrix[j] = new double[cols];
            }
            for (int j = 0; j < rows; j++)
            {
                Feature f1 = this.featureSet1[j];
                for (int k = 0; k < cols; k++)
                {
                    Feature f2 = this.featureSet2[k];
                    featureDistMatrix[j][k] = ComputeDistance(f1, f2);
                }
            }
            double maxValue = double.MinValue;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                {
                    double value = this.featureDistMatrix[i][j];
                    if (maxValue < value)
                    {
                        maxValue = value;
                    }
                }

            // Normalization is skipped when the largest entry is infinite or equals
            // double.MaxValue, which leaves the raw values.
            if (maxValue < double.MaxValue)
            {
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < cols; j++)
                    {
                        this.featureDistMatrix[i][j] /= maxValue;
                    }
            }
        }
        /// <summary>
        /// Compares two features by their descriptor paths. Cell (a, b) of a row-major n1 by n2
        /// matrix holds the distance between f1's path a and f2's path b, looked up in
        /// pathDistMatrix by each path's target. The Hungarian solver's return value becomes the
        /// feature distance. Example: with n1 = 3 and n2 = 4, path a = 1 against b = 2 lands in
        /// cell 1*4+2 = 6.
        /// </summary>
        unsafe double ComputeDistance(Feature f1, Feature f2)
        {
            int i = f1.index;
            int j = f2.index;
            int n1 = f1.discriptor.Count;
            int n2 = f2.discriptor.Count;

            double[] costMatrix = new double[n1 * n2];
            int a = 0;
            foreach (PairwisePath p1 in f1.discriptor)
            {
                int tar1 = p1.tar;
                int b = 0;
                foreach (PairwisePath p2 in f2.discriptor)
                {
                    int tar2 = p2.tar;
                    int ij = a * n2 + b++;
                    costMatrix[ij] = pathDistMatrix[i, tar1, j, tar2];
                }
                a++;
            }

            //find the max weight matching in the bipartite graph, for all cost value are non-negtive real numbers.
            double dq = 0.0;
            int[] mq = new int[n1];
            HungarianAlgorithm.Hungarian solver = new HungarianAlgorithm.Hungarian();

            // The solver works on raw pointers, so both arrays are pinned for the call to keep the
            // garbage collector from moving them.
            fixed (double* pcost = costMatrix)
            {
                fixed (int* pmatch = mq)
                {
                    dq = solver.Solve(pcost, n1, n2, pmatch);
                }
            }
            return dq;
        }
        /// <summary>
        /// Returns early and leaves the table null when either set has no descriptors.
        /// </summary>
        void ComputePathsDistanceMatrix()
        {
            if (pairDescriptor1 == null || pairDescriptor2 == null)
                return;
            int rows = this.featureSet1.Length;
            int cols = this.featureSet2.Length;
            pathDistMatrix = new double[rows, rows, cols, cols];
            // Visits each unordered pair on the first mesh (j below k) and each unordered pair on
            // the second (k1 below k2); each visit writes four cells through symmetry.
            for (int j = 0; j < rows - 1; j++)
            {
                for (int k = j + 1; k < rows; k++)
                {
                    //j - > k
                    double[] w1 = this.pairDescriptor1[j, k].pathRadius;
                    // Radius profile of the same path walked the other way, from k back to j.
                    double[] w2 = this.pairDescriptor1[k, j].pathRadius;

                    for (int k1 = 0; k1 < cols - 1; k1++)
                    {
                        for (int k2 = k1 + 1; k2 < cols; k2++)
                        {
                            double[] y1 = this.pairDescriptor2[k1, k2].pathRadius;
                            // The forward-against-forward distance is stored for both directions
                            // together: j to k against k1 to k2 equals k to j against k2 to k1.
                            double l1 = (pathDistMatrix[j, k, k1, k2] = pathDistMatrix[k, j, k2, k1] = AntProbeSystem.ComputeL2Distance(w1, y1));
                            // Crossed pairing: the reversed first-mesh profile against k1 to k2
                            // serves both for j to k against k2 to k1 and for k to j against k1 to
                            // k2.
                            double l2 = (pathDistMatrix[j, k, k2, k1] = pathDistMatrix[k, j, k1, k2] = AntProbeSystem.ComputeL2Distance(w2, y1));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Picks a distance cutoff and builds the candidate list. The flattened, sorted distances
        /// are scanned from the quarter point, and the first one whose ratio to the smallest
        /// exceeds descriptorThreshold becomes the cutoff. Pairs strictly below the cutoff become
        /// candidates. Example: with 16 distances, a smallest of 0.05 and a threshold of 10, the
        /// scan starts at index 4 and stops at the first value above 0.5.
        /// </summary>
        private void PairngFeatures()
        {
            int rows = this.set1Size;
            int cols = this.set2Size;
            int lenlim = rows * cols;

            float[] dVals = new float[lenlim];
            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    dVals[j * cols + k] = (float)this.featureDistMatrix[j][k];
                }
            }

            Array.Sort(dVals);
            double dmax = double.MaxValue;
            int iLen = 0;
            // The scan stops before the last entry. If no ratio passes, the cutoff stays
            // double.MaxValue and every pair becomes a candidate. After normalization every entry
            // is at most 1, so a cutoff can only be found when the smallest entry times the
            // threshold is below 1.
            for (int j = lenlim / 4; j < lenlim - 1; j++)
            {
                // When the smallest entry is 0, any positive value gives an infinite ratio, so the
                // first positive value from the quarter point on becomes the cutoff.
                double d = dVals[j] / dVals[0];
                if (d > this.opt.descriptorThreshold)
                {
                    iLen = j;
                    dmax = dVals[j];
                    break;
                }
            }

            Program.OutputText(string.Format("Possible pairs: {0} out of {1}", iLen, lenlim), true);
            double cutOff = dmax;
            this.possiblePairs = new FeaturePair[rows, cols];
            int cnt = 0;
            List<FeaturePair> candiates = new List<FeaturePair>();
            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    double d = this.featureDistMatrix[j][k];
                    FeaturePair fp = new FeaturePair(featureSet1[j], featureSet2[k], d);
                    // Every pair is stored here whether or not it passes, so later steps can look
                    // up any pair by its two indices.
                    possiblePairs[j, k] = fp;
                    if (d < cutOff)
                    {
                        // Candidates are numbered in row-major order, so order equals the pair's
                        // index in candidatePairs.
                        fp.order = cnt++;
                        candiates.Add(fp);
                    }
                }
            }
            candidatePairs = candiates.ToArray();
        }
        void GetAllPossiblePairs()
        {
            //get the normalized distance between feature pairs 
            this.GetFeaturesDistanceMatrix();
            //pairing the features
            this.PairngFeatures();
        }
        void AntProbing()
        {
            //match size
            int N = (set1Size > set2Size ? set2Size : set1Size);
            // N is the smaller set size, the largest number of one-to-one matches possible.
            AntProbeSystem asys = new AntProbeSystem(this.candidatePairs,
                        this.pairDescriptor1, this.pairDescriptor2,
                        N, this.pathDistMatrix, this.opt);
            this.matchedPairs = asys.bestMatches;
        }
        void ElectorVoting()
        {
            // The voting matcher receives both full feature sets alongside the candidates, and its
            // BestMatch becomes the result.
            ElectorsVoting asys = new ElectorsVoting(featureSet1, featureSet2,
                        this.pairDescriptor1, this.pairDescriptor2,
                        this.pathDistMatrix, this.candidatePairs);
            this.matchedPairs = asys.BestMatch;
        }
        /// <summary>
        /// One pair in a partial group; following the parent links back to a root yields every pair
        /// of the group.
        /// </summary>
        public class TreeNode
        {
            /// <summary>
            /// Index in a group
            /// </summary>
            public int treeIndex = -1;
            public FeaturePair featurePair = null;
            public TreeNode parent = null;
            public TreeNode(int id, FeaturePair p, TreeNode father)
            {
                this.treeIndex = id;
                this.featurePair = p;
                this.parent = father;
            }
        }
        /// <summary>
        /// Lists every group of K candidate pairs that share no feature on either side, scores each
        /// group, and adds a vote weighted by that score to every pair in it. A Hungarian assignment
        /// on the summed votes then picks the final matches.
        /// </summary>
        unsafe void KPairsVoting(int K)
        {
            int[] selectedIndex = new int[K];
            int rows = featureSet1.Length;
            int cols = featureSet2.Length;
            List<List<FeaturePair>> result = new List<List<FeaturePair>>();

            int len = candidatePairs.Length;

            Program.OutputText("--Init first level nodes", true);
            // Each candidate starts a group of one.
            List<TreeNode> treeNodes = new List<TreeNode>();
            for (int j = 0; j < len; j++)
            {
                TreeNode node = new TreeNode(j, candidatePairs[j], null);
                treeNodes.Add(node);
            }
            // level++ < K tests before it increments, so the loop runs K-1 extension rounds: for K
            // = 4 the tests 1, 2 and 3 pass and 4 fails, which gives groups of exactly 4 pairs. If
            // a round produces no nodes, the list empties and no group survives.
            int level = 1;
            Dictionary<int, int> dict = new Dictionary<int, int>();
            while (treeNodes.Count > 0 && level++ < K)
            {
                List<TreeNode> newTreeNodes = new List<TreeNode>();
                // The number of partial groups can grow combinatorially with the candidate count,
                // and this line prints each round's count.
                Program.OutputText("--" + treeNodes.Count, true);
                foreach (TreeNode tn in treeNodes)
                {
                    // dict maps the set-1 index to the set-2 index of every pair already in this
                    // node's group.
                    dict.Clear();
                    TreeNode fn = tn;
                    do
                    {
                        dict.Add(fn.featurePair.I.index, fn.featurePair.J.index);
                        fn = fn.parent;
                    } while (fn != null);
                    // Starting at the node's own position keeps candidate indices rising along
                    // each chain, so each group is built once rather than once per ordering; the
                    // node's own pair is rejected by the dictionary. Example with disjoint
                    // candidates A, B, C and K = 2: the groups are {A,B}, {A,C} and {B,C}.
                    for (int j = tn.treeIndex; j < candidatePairs.Length; j++)
                    {
                        FeaturePair pair = candidatePairs[j];
                        // Rejects candidates that reuse a feature from either set, which keeps
                        // each group one-to-one.
                        if (dict.ContainsKey(pair.I.index))
                        {
                            continue;
                        }
                        if (dict.ContainsValue(pair.J.index))
                        {
                            continue;
                        }
                        // pair.order equals the pair's position in candidatePairs, so later
                        // extensions continue past it.
                        TreeNode node = new TreeNode(pair.order, pair, tn);
                        newTreeNodes.Add(node);
                    }
                }
                treeNodes = newTreeNodes;
            }
            // Each surviving leaf yields one group of K pairs, collected from the leaf back to the
            // root.
            foreach (TreeNode tn in treeNodes)
            {
                List<FeaturePair> path = new List<FeaturePair>();
                TreeNode fn = tn;
                do
                {
                    path.Add(fn.featurePair);
                    fn = fn.parent;
                } while (fn != null);
                result.Add(path);
            }

            this.votingtable = new double[rows][];
            for (int j = 0; j < rows; j++)
                this.votingtable[j] = new double[cols];
            foreach (List<FeaturePair> path in result)
            {
                // Mean normalized distance of the K pairs.
                double nodeCost = 0;
                if (opt.usingNodeCost)
                {
                    for (int k = 0; k < K; k++)
                    {
                        int idx1 = path[k].I.index;
                        int idx2 = path[k].J.index;
                        nodeCost += featureDistMatrix[idx1][idx2];

                    }
                    nodeCost /= K;
                }

                // Over the K(K-1)/2 pairs of pairs (6 for K = 4), averages the relative path
                // length difference and the path profile distance.
                double pathLenPenatly = 0;
                double distPenatly = 0;
                if (opt.usingPathCost)
                {
                    int countPaths = 0;
                    for (int k = 0; k < K - 1; k++)
                    {
                        int idx1 = path[k].I.index;
                        int idx2 = path[k].J.index;

                        for (int m = k + 1; m < K; m++)
                        {
                            int idx3 = path[m].I.index;
                            int idx4 = path[m].J.index;
                            double d1 = pairDescriptor1[idx1, idx3].pathLength;
                            double d2 = pairDescriptor2[idx2, idx4].pathLength;
                            // Relative difference: lengths 3 and 5 give 2*2/8 = 0.5, and equal
                            // lengths give 0.
                            double dlen = 2.0 * Math.Abs(d1 - d2) / (d1 + d2);
                            pathLenPenatly += dlen;
                            distPenatly += pathDistMatrix[idx1, idx3, idx2, idx4];
                            countPaths++;
                        }
                    }
                    pathLenPenatly /= countPaths;
                    distPenatly /= countPaths;
                }

                double tPenaty = 0;
                if (opt.usingTransformationCost)
                {
                    // Each pair in turn serves as the anchor, and the smallest anchor penalty
                    // becomes the group's transformation penalty.
                    double minPenaty = double.MaxValue;
                    for (int k = 0; k < K; k++)
                    {
                        Vector3d p1 = path[k].I.pos;
                        Vector3d p2 = path[k].J.pos;
                        int idx1 = path[k].I.index;
                        int idx2 = path[k].J.index;

                        // For this anchor, sums outer products of the offsets from the anchor to
                        // each other pair's features and to the midpoints of the connecting paths,
                        // on both meshes; with K = 4 that is 6 offset pairs.
                        Matrix3d a1m = new Matrix3d();
                        Matrix3d a1n = new Matrix3d();
                        Matrix3d a2n = new Matrix3d();
                        Matrix3d a2m = new Matrix3d();
                        for (int m = 0; m < K; m++)
                        {
                            if (m == k)
                                continue;
                            int idx3 = path[m].I.index;
                            int idx4 = path[m].J.index;
                            Vector3d d1 = path[m].I.pos - p1;
                            Vector3d d2 = path[m].J.pos - p2;

                            a1m += d1.OuterCross(d1);
                            a1n += d2.OuterCross(d1);
                            a2n += d2.OuterCross(d2);
                            a2m += d1.OuterCross(d2);
                            //for path
                            d1 = pairDescriptor1[idx1, idx3].pathMidPoint - p1;
                            d2 = pairDescriptor2[idx2, idx4].pathMidPoint - p2;

                            a1m += d1.OuterCross(d1);
                            a1n += d2.OuterCross(d1);
                            a2n += d2.OuterCross(d2);
                            a2m += d1.OuterCross(d2);
                        }
                        // A matrix built from the cross sums and the inverse self sums is compared
                        // with the matrix that OrthogonalFactor returns. Scaling that factor by -1
                        // flips the sign of its 3 by 3 determinant, so a negative determinant
                        // becomes positive. The Frobenius norm of the difference is the penalty in
                        // this direction.
                        Matrix3d cm1 = a1n * a1m.Inverse();
                        Matrix3d om1 = cm1.OrthogonalFactor(0.1);
                        if (om1.Determinate() < 0.0)
                            om1 *= -1.0;
                        double d = (cm1 - om1).FrobeniusNorm();
                        double dr1 = d;

                        // The same measure in the other direction, from second-mesh offsets to
                        // first-mesh offsets; the larger of the two directions counts.
                        cm1 = a2m * a2n.Inverse();
                        om1 = cm1.OrthogonalFactor(0.1);
                        if (om1.Determinate() < 0.0)
                            om1 *= -1.0;
                        d = (cm1 - om1).FrobeniusNorm();

                        if (d > dr1)
                            dr1 = d;

                        if (minPenaty > dr1)
                        {
                            minPenaty = dr1;
                        }
                    }
                    tPenaty = minPenaty;
                }


                // Lower total means a better group, so its vote exp(-totalCost) is larger; the
                // assignment minimizes the negated votes.
                double totalCost = nodeCost + pathLenPenatly + distPenatly + tPenaty;
                // Every pair in the group receives the same vote; for example, a total cost of 0.5
                // adds about 0.61, and a total of 2 adds about 0.14.
                foreach (FeaturePair p in path)
                {
                    int idx1 = p.I.index;
                    int idx2 = p.J.index;
                    // Sums over every group the pair appears in. Pairs that appear in no group
                    // keep 0 votes, which makes them the last choice for the solver.
                    votingtable[idx1][idx2] += Math.Exp(-totalCost);
                }
            }

            // Row-major rows by cols cost array, the layout the solver reads.
            double[] costs = new double[rows * cols];
            for (int j = 0; j < rows; j++)
                for (int k = 0; k < cols; k++)
                {
                    costs[j * cols + k] = -this.votingtable[j][k];
                }
            HungarianAlgorithm.Hungarian solver = new HungarianAlgorithm.Hungarian();
            int[] assigns = new int[rows];

            this.matchedPairs = new List<FeaturePair>();
            fixed (double* dcost = costs)
            {
                fixed (int* asg = assigns)
                {
                    solver.Solve(dcost, rows, cols, asg);
                }
            }
            // A negative assignment leaves that set-1 feature unmatched. The other features take
            // their pair object from possiblePairs, so any cell can be chosen, candidate or not.
            // The pair's votes field is not filled here.
            for (int j = 0; j < rows; j++)
            {
                int idx = assigns[j];
                if (idx < 0) continue;
                matchedPairs.Add(possiblePairs[j, idx]);
            }
        }
        /// <summary>
        /// Gives both features of each match the same random colour and marks them matched;
        /// Random.Next(0, 255) excludes its upper bound, so each channel lies between 0 and 254.
        /// </summary>
        void AssignRandomMatchColors()
        {
            Random rnd = new Random();
            foreach (FeaturePair pair in this.matchedPairs)
            {
                Color c = Color.FromArgb(rnd.Next(0, 255), rnd.Next(0, 255), rnd.Next(0, 255));
                Feature f1 = pair.I, f2 = pair.J;
                f1.color = f2.color = c;
                f1.matched = f2.matched = true;
            }
        }
    };
}
