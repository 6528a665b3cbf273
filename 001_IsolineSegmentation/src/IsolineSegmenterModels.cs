/*
 * Plain data records shared by the segmenter and the feature matcher. A Feature's index is its
 * position in its set's feature array and its row or column in the pairwise descriptor tables.
 * StochasticMatching fills each feature's neighbour list by sorting FeatureDistanceRecord values,
 * and reads the target index of each descriptor path to look up path-to-path distances.
 * PairwiseDescriptor stores what is measured along the path between two features of one mesh.
 * FeaturePair joins one feature from each mesh with a cost, a vote total and a position in the
 * candidate list.
 */
using System;
using System.Collections.Generic;
using MyGeometry;
using System.Drawing;
namespace IsolineSegmentation
{
    public class Feature
    {
        public Vector3d pos;
        public int srcTag = 0;
        /// <summary>
        /// Must equal the feature's position in its array: neighbour lookups index the feature
        /// array with it, and it selects rows and columns of the descriptor and distance tables.
        /// </summary>
        public int index = -1;
        public int vertexIndex = -1;
        public bool matched = false;
        public Color color = Color.LimeGreen;
        /// <summary>
        /// Each path's tar is read as the index of the feature at the other end, and the list's
        /// Count sets one side of the assignment used to compare two features.
        /// </summary>
        public List<PairwisePath> discriptor = null;
        /// <summary>
        /// Holds every other feature of the same set, so its length is one less than the set size.
        /// </summary>
        public List<Feature> adjacencyFeatures = null;

        public Feature(int srctag, int i, int v, Vector3d p)
        {
            srcTag = srctag;
            index = i;
            vertexIndex = v;
            pos = p;
        }
    }

    public class PairwiseDescriptor
    {
        public Vector3d pathMidPoint;
        public double votes = 0;
        public double symmetry = 0;
        public double variation = 0;
        public double pathLength = 0;
        public List<IsolineSegmenter.Isoline> lines = null;

        public IsolineSegmenter.Isoline voronioBoundary = null;
        public List<IsolineSegmenter.VertexPair> supportPairs = null;
        /// <summary>
        /// One sample array per directed path; the matcher compares first-mesh and second-mesh
        /// arrays to fill its path distance table.
        /// </summary>
        public double[] pathRadius = null;
        public double[] pathEntropy = null;
        public PairwiseDescriptor(List<IsolineSegmenter.Isoline> isoliens, double l, double symm, Vector3d c)
        {
            this.lines = isoliens;
            this.pathLength = l;
            this.symmetry = symm;
            this.pathMidPoint = c;
        }
    }
    public class FeaturePair : IComparable<FeaturePair>
    {
        public Feature I = null;
        public Feature J = null;
        public double pairingCost = 0;
        public double votes = 0;
        /// <summary>
        /// Stays -1 unless the pair passes the distance cutoff, in which case it is the pair's
        /// position in the candidate array.
        /// </summary>
        public int order = -1;
        public FeaturePair(Feature i, Feature j, double cost)
        {
            I = i;
            J = j;
            pairingCost = cost;
        }
        /// <summary>
        /// Sorts the most votes first: a pair with 5 votes comes before one with 3, and equal votes
        /// compare as 0.
        /// </summary>
        public int CompareTo(FeaturePair other)
        {
            if (this.votes > other.votes)
                return -1;
            else
                if (this.votes < other.votes)
                    return 1;
            return 0;
        }
    };
    /// <summary>
    /// The path between two feature points, as the nodes along it from source to target.
    /// </summary>
    public class PairwisePath
    {
        public int src = -1;
        public int tar = -1;
        public List<IsolineSegmenter.GNode> points = null;
        public PairwisePath(int source, int target, List<IsolineSegmenter.GNode> points)
        {
            src = source;
            tar = target;
            this.points = points;
        }
    }
    /// <summary>
    /// A vertex with a value; sorts by value in ascending order, so the nearest comes first.
    /// </summary>
    public class FeatureDistanceRecord : IComparable<FeatureDistanceRecord>
    {
        public int index = -1;
        public double value = 0;
        public FeatureDistanceRecord(int index, double value)
        {
            this.index = index;
            this.value = value;
        }
        public int CompareTo(FeatureDistanceRecord other)
        {
            return value.CompareTo(other.value);
        }
    }
}
