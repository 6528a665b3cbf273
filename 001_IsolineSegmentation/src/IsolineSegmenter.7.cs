/*
 * Declares the option enums, the default option values and the small node types used by
 * IsolineSegmenter. GNode, Segment and VertexPair each sort in descending order of their score
 * (stability or votes), so a plain List.Sort or Array.Sort puts the strongest entries first.
 * VertexPair treats a pair as unordered, which lets hashed collections merge (i, j) with (j, i).
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using Tao.OpenGl;
using MyGeometry;


namespace IsolineSegmentation
{
    public partial class IsolineSegmenter : MeshView.IMeshDisplay
    {
        public enum LaplacianMatrixType { Gaussian, Cotangent, Uniform, InverseGaussianAsymmetric, InverseGaussianSymmetric, Liu, AreaCase, MeshSnapping };
        public enum Algorithm { ShapeCorrespondence, SegmentationAndSkeleton, IntrinsicSymmetry };
        public enum ColorScheme { Linear, Nonlinear };
        public enum ScalarField { Harmonic, SDF, Votes, None }
        public enum ShowSegmentationStyle { By_Vertex, By_Face, None }


        public partial class Options
        {
            /// <summary>
            /// Defaults: cotangent Laplacian, the IntrinsicSymmetry algorithm, 16 isolines, top 1
            /// result, no supporting voting and no geodesic subdivision; the rest are thresholds
            /// and weights.
            /// </summary>
            public Options()
            {
                MatrixLType = LaplacianMatrixType.Cotangent;
                Algo = Algorithm.IntrinsicSymmetry;
                NumOfIsolines = 16;
                BoundaryConstraintWeight = 1000.0;
                PositionalWeight = 1.0;
                StabilityThreshold = 0.9;
                SampleSize = 100;
                NumofSamplePoints = 60;

                Threshold_Similarity = 0.05;
                Threshold_GeodistRatio = 0.2;
                Threshold_Symmetry = 0.01;
                Threshold_SupportingDistance = 0.05;
                SymmetryWeight = 0.95;

                TopK = 1;
                UsingSupporitingVoting = false;
                GeodesicSubdivisionLevel = 0;
            }
        }

        /// <summary>
        /// an isoline graph node
        /// </summary>
        public class GNode : IComparable<GNode>
        {
            public Vector3d pos;
            public int mergeCount = 0;
            public double radius = 0.0;
            public double stability = 0.0; // containing its children's radius
            public int endingPointIndex = -1;
            public Color color = Color.Pink;
            public List<GNode> neighbors = null;

            public Isoline isoline = null;

            public GNode(Isoline line, Vector3d p, double r)
            {
                isoline = line;
                pos = p;
                radius = r;
            }

            //Implement IComparable interface
            public int CompareTo(GNode other)
            {
                // Higher stability sorts first. Equal values compare as 0, and since Array.Sort is
                // not stable, the order of ties is not kept.
                if (this.stability > other.stability)
                    return -1;
                else if (this.stability < other.stability)
                    return 1;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Holds the graph nodes of one segment together with its stability; faces starts out null.
        /// </summary>
        public class Segment : IComparable<Segment>
        {
            public List<GNode> points = null;
            public List<int> faces = null;

            public double stability = 0.0;
            public double sumFaceArea = 0.0;

            public Segment(List<GNode> pts, double stb)
            {
                points = pts;
                stability = stb;
            }

            //Implement IComparable interface
            public int CompareTo(Segment other)
            {
                // Most stable segment first.
                if (this.stability > other.stability)
                    return -1;
                else if (this.stability < other.stability)
                    return 1;
                else
                    return 0;
            }
        }

        public class VertexPair : IComparable<VertexPair>
        {
            public int I;
            public int J;
            public double votes = 0.0;
            public bool visited = false;
            public VertexPair(int i, int j) { I = i; J = j; }

            public override bool Equals(object obj)
            {
                VertexPair vp = obj as VertexPair;
                if (vp == null) return false;
                // Order-insensitive: (2, 5) equals (5, 2).
                if ((I == vp.I && J == vp.J) || (J == vp.I && I == vp.J))
                    return true;
                else return false;
            }
            /// <summary>
            /// I + J is symmetric, so the hash agrees with the unordered Equals: (2, 5) and (5, 2)
            /// both hash to 7. Distinct pairs with the same sum, such as (3, 4), also hash to 7 and
            /// are told apart by Equals.
            /// </summary>
            public override int GetHashCode() { return I + J; }

            public int CompareTo(VertexPair other)
            {
                // Most votes first.
                if (this.votes > other.votes)
                    return -1;
                else if (this.votes < other.votes)
                    return 1;
                else
                    return 0;
            }
        }
    }
}
