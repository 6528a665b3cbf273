/*
 * Builds isoline segmenters on fixture meshes with each algorithm and checks feature points, part
 * labels, symmetry votes and the saved segmentation format. Build and AssertLabelsCoverEveryFace
 * are also used by the matching and segmentation tests.
 */
using System;
using System.IO;
using System.Linq;
using IsolineSegmentation;
using Xunit;

namespace Tests
{
    /// <summary>The segmenter in each of its algorithms, and its saved segmentation.</summary>
    [Collection("App")]
    public class SegmenterTests
    {
        internal static IsolineSegmenter Build(string name, IsolineSegmenter.Algorithm algo)
        {
            // Reading App.Form creates the shared window on first use, after loading the spatial
            // graphs from the shapes folder, so that setup has run before any segmenter is built.
            var form = App.Form;
            var op = new IsolineSegmenter.Options();
            op.Algo = algo;
            return new IsolineSegmenter(GeometryTests.Load(name), op, 0);
        }

        internal static void AssertLabelsCoverEveryFace(IsolineSegmenter s, int parts)
        {
            // segFaceIndex holds one part label per face; the labels must be exactly 0 to parts -
            // 1 with none missing, and there must be one colour per part.
            int[] labels = App.Get<int[]>(s, "segFaceIndex");
            Assert.Equal(s.mesh.FaceCount, labels.Length);
            Assert.Equal(parts, s.SegRegtionNum);
            Assert.Equal(Enumerable.Range(0, parts), labels.Distinct().OrderBy(l => l));
            Assert.Equal(parts, s.SegColors.Length);
        }

        [Fact]
        public void ShapeCorrespondenceFindsTheExtremitiesAndAPathBetweenEachPair()
        {
            IsolineSegmenter s = Build("quadruped.obj", IsolineSegmenter.Algorithm.ShapeCorrespondence);
            // four feet, the head and the tail
            Assert.Equal(6, s.FeaturePoints.Length);
            foreach (Feature f in s.features)
            {
                // Each of the six features has one path to every other feature, five in all.
                Assert.Equal(5, f.discriptor.Count);
                foreach (PairwisePath p in f.discriptor)
                {
                    // each path runs from its feature point to its target
                    var ends = new[] { p.points[0].endingPointIndex, p.points[p.points.Count - 1].endingPointIndex };
                    // A path's first point ends at its own feature and its last point at the
                    // target p.tar.
                    Assert.Equal(new[] { f.index, p.tar }, ends);
                    Assert.True(p.points.Count > 2, "the path runs through the isolines' centres");
                }
            }
            // previous from the first feature point wraps to the last, next comes back
            s.PrevFP();
            Assert.Equal(5, s.CrtFPNumber);
            s.NextFP();
            Assert.Equal(0, s.CrtFPNumber);
        }

        [Fact]
        public void SkeletonLabelsEveryFaceAndShowsThePartsByFace()
        {
            IsolineSegmenter s = Build("quadruped.obj", IsolineSegmenter.Algorithm.SegmentationAndSkeleton);
            Assert.True(s.SegRegtionNum > 4, "legs, head and tail get parts of their own");
            AssertLabelsCoverEveryFace(s, s.SegRegtionNum);
            Assert.Equal(IsolineSegmenter.ShowSegmentationStyle.By_Face, s.SegmentationStyle);
        }

        [Fact]
        public void IntrinsicSymmetryVotesOnEveryVertex()
        {
            IsolineSegmenter s = Build("quadruped.obj", IsolineSegmenter.Algorithm.IntrinsicSymmetry);
            // One vote per vertex, none negative or NaN, and at least one positive.
            Assert.Equal(s.mesh.VertexCount, s.vertexVotes.Length);
            Assert.All(s.vertexVotes, v => Assert.True(v >= 0 && !double.IsNaN(v)));
            Assert.True(s.vertexVotes.Max() > 0);
            // the voted pairs are described in the pairwise descriptors
            var pairs = App.Get<IsolineSegmenter.VertexPair[]>(s, "featurePairs");
            Assert.NotEmpty(pairs);
            // Each voted pair's descriptor at [I, J] has its voronioBoundary set.
            Assert.All(pairs, p => Assert.NotNull(s.pairDescriptors[p.I, p.J].voronioBoundary));
        }

        [Fact]
        public void SavedSegmentationLoadsIntoAFreshSegmenterOfTheSameMesh()
        {
            IsolineSegmenter s = Build("quadruped.obj", IsolineSegmenter.Algorithm.SegmentationAndSkeleton);
            var ms = new MemoryStream();
            s.SaveSegmentation(new StreamWriter(ms));
            string text = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            // The saved text has one line per face, so splitting on newlines with empty entries
            // dropped gives FaceCount lines.
            Assert.Equal(s.mesh.FaceCount, text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);

            // The fresh segmenter runs another algorithm, so after loading, the equal labels, part
            // count and By_Face style can only come from the file.
            IsolineSegmenter fresh = Build("quadruped.obj", IsolineSegmenter.Algorithm.ShapeCorrespondence);
            fresh.LoadSegmentation(new StreamReader(new MemoryStream(ms.ToArray())));
            Assert.Equal(App.Get<int[]>(s, "segFaceIndex"), App.Get<int[]>(fresh, "segFaceIndex"));
            AssertLabelsCoverEveryFace(fresh, s.SegRegtionNum);
            Assert.Equal(IsolineSegmenter.ShowSegmentationStyle.By_Face, fresh.SegmentationStyle);
        }
    }
}
