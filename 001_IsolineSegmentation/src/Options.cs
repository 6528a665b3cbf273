using System.ComponentModel;

using MyGeometry;
using Accord.Statistics;

namespace IsolineSegmentation
{
    public partial class IsolineSegmenter
    {
        [TypeConverter(typeof(IsolineSegmenterConverter))]
        public partial class Options
        {
            #region 算法设置部分
            /// <summary>
            /// Selects the analysis mode. IntrinsicSymmetry skips storing per-pair fields and the
            /// mirrored descriptors.
            /// </summary>
            private Algorithm algo;
            [Category("Algorithm")]
            public Algorithm Algo { get { return algo; } set { algo = value; } }
            #endregion

            #region 初始隔离线的计算选项

            /// <summary>
            /// Laplacian used to build the harmonic fields. It starts as Cotangent.
            /// </summary>
            private LaplacianMatrixType matrixLType = LaplacianMatrixType.Cotangent;
            [Category("Segmentation Field")]
            public LaplacianMatrixType MatrixLType { get { return matrixLType; } set { matrixLType = value; } }

            /// <summary>
            /// Number of isolines taken from each pairwise field.
            /// </summary>
            private int numOfIsolines = 20;
            [Category("Segmentation Field")]
            public int NumOfIsolines { get { return numOfIsolines; } set { numOfIsolines = value; } }

            private double boundaryConstraintWeight = 0;
            public double BoundaryConstraintWeight { get { return boundaryConstraintWeight; } set { boundaryConstraintWeight = value; } }

            private double positionalWeight = 10.0;
            public double PositionalWeight { get { return positionalWeight; } set { positionalWeight = value; } }

            /// <summary>
            /// Default cut-off used for segmentation and skeleton extraction.
            /// </summary>
            private double stabilityThreshold = 0.1;
            [Category("Segmentation & Skeleton")]
            public double StabilityThreshold { get { return stabilityThreshold; } set { stabilityThreshold = value; } }
            #endregion

            #region Intrinsic Symmetry Detection params setting

            /// <summary>
            /// Default 20.
            /// </summary>
            private int sampleSize =20;
            /// <summary>
            /// The number of trees exploited in approximating SGD^infinity (the sample proportation number)
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public int SampleSize { get { return sampleSize; } set { sampleSize = value; } }

            private int numOfSamplePoints = 50;
            /// <summary>
            /// The number of extracted geodesic patches (geodesic patch center)
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public int NumofSamplePoints { get { return numOfSamplePoints; } set { numOfSamplePoints = value; } }

            private double thresholdSimilarity = 0.01;
            /// <summary>
            /// Used to tell whether two descriptors are similar
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public double Threshold_Similarity { get { return thresholdSimilarity; } set { thresholdSimilarity = value; } }

            private double thresholdGeodistRatio = 0.4;
            /// <summary>
            /// used to judge the geodesic offset ratio
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public double Threshold_GeodistRatio { get { return thresholdGeodistRatio; } set { thresholdGeodistRatio = value; } }

            private double thresholdSymmetry = 0.015;
            /// <summary>
            /// used for symmetry tag detection
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public double Threshold_Symmetry { get { return thresholdSymmetry; } set { thresholdSymmetry = value; } }

            private double thresholdSupportingDistance = 0.7;
            /// <summary>
            /// used to detect if two geodesic patches are supporting one to each other
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public double Threshold_SupportingDistance { get { return thresholdSupportingDistance; } set { thresholdSupportingDistance = value; } }

            private double symmetryWeight = 0.4;
            /// <summary>
            /// an important weighting factors, deemed as the influence factor of the mean-value from non-supported points
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public double SymmetryWeight { get { return symmetryWeight; } set { symmetryWeight = value; } }

            /// <summary>
            /// With the default of 50, at most 49 mirror features are shown.
            /// </summary>
            private int topK = 50;
            /// <summary>
            /// only the first (TopK-1) mirrore features will be displayed
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public int TopK { get { return topK; } set { topK = value; } }

            private bool usingSupportingVoting = false;
            /// <summary>
            /// whether using supporting voting strategy 
            /// </summary>
            [Category("Intrinsic Symmetry Detection")]
            public bool UsingSupporitingVoting { get { return usingSupportingVoting; } set { usingSupportingVoting = value; } }

            /// <summary>
            /// Default 3. The summary gives 3 as the usual lower bound.
            /// </summary>
            private int geodesicSubdivisionLevel = 3;
            /// <summary>
            /// the subdivision level, a number >=3usually
            /// </summary>
            [Category("Intrinsic Symmetry Detection")] 
            public int GeodesicSubdivisionLevel { get { return geodesicSubdivisionLevel; } set { geodesicSubdivisionLevel = value; } }
            #endregion
        }
    }
}
