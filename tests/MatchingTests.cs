/*
 * Runs StochasticMatching on the feature points of two quadruped meshes with each matching
 * algorithm and reads its private results by reflection. Both sides are built with the
 * ShapeCorrespondence segmenter; the checks are a one-to-one pairing with equal colours, the
 * presence of the vote table, and identity pairs when a mesh is matched with itself. A second test
 * builds an ant system by hand from the matcher's internal tables, with tours of three pairs.
 */
using System.Collections.Generic;
using System.Linq;
using IsolineSegmentation;
using Xunit;

namespace Tests
{
    /// <summary>Matching the feature points of two meshes with each algorithm.</summary>
    [Collection("App")]
    public class MatchingTests
    {
        /// <summary>
        /// Matching runs in the StochasticMatching constructor, so matchedPairs is read right after
        /// it, and sm is handed out for its tables.
        /// </summary>
        private static List<FeaturePair> Match(string name1, string name2, StochasticMatching.Options.MatchingAlgorithm algo, out StochasticMatching sm)
        {
            IsolineSegmenter m1 = SegmenterTests.Build(name1, IsolineSegmenter.Algorithm.ShapeCorrespondence);
            IsolineSegmenter m2 = SegmenterTests.Build(name2, IsolineSegmenter.Algorithm.ShapeCorrespondence);
            var options = new StochasticMatching.Options();
            options.algorithm = algo;
            sm = new StochasticMatching(m1, m2, options);
            return App.Get<List<FeaturePair>>(sm, "matchedPairs");
        }

        [Theory]
        [InlineData(StochasticMatching.Options.MatchingAlgorithm.AntProbe)]
        [InlineData(StochasticMatching.Options.MatchingAlgorithm.ElectorsVoting)]
        [InlineData(StochasticMatching.Options.MatchingAlgorithm.KPairsVoting)]
        public void MatchedFeaturesPairUpOneToOneAndACopyMatchesItself(StochasticMatching.Options.MatchingAlgorithm algo)
        {
            StochasticMatching sm;
            List<FeaturePair> pairs = Match("quadruped.obj", "quadruped_bent.obj", algo, out sm);
            Assert.NotEmpty(pairs);
            // As many distinct indices as pairs on each side means no feature point is used twice.
            Assert.Equal(pairs.Count, pairs.Select(p => p.I.index).Distinct().Count());
            Assert.Equal(pairs.Count, pairs.Select(p => p.J.index).Distinct().Count());
            Assert.All(pairs, p => Assert.True(p.I.matched && p.J.matched && p.I.color == p.J.color));
            // the vote table's tables: the distances, and the votes where the algorithm fills them
            Assert.Equal(6, sm.DistMatrix.Length);
            Assert.Equal(algo == StochasticMatching.Options.MatchingAlgorithm.KPairsVoting, sm.votingtable != null);

            pairs = Match("quadruped.obj", "quadruped.obj", algo, out sm);
            // Matched with itself, each of the six feature points pairs with its own index.
            Assert.Equal(6, pairs.Count);
            Assert.All(pairs, p => Assert.Equal(p.I.index, p.J.index));
        }

        [Fact]
        public void AntsOnToursShorterThanTheFeatureSetsKeepAFinitePheromone()
        {
            StochasticMatching sm;
            Match("quadruped.obj", "quadruped_bent.obj", StochasticMatching.Options.MatchingAlgorithm.AntProbe, out sm);
            // tours of three pairs: every step costs, even before the tour has three pairs to fit
            var ants = new AntProbeSystem(App.Get<FeaturePair[]>(sm, "candidatePairs"),
                App.Get<PairwiseDescriptor[,]>(sm, "pairDescriptor1"), App.Get<PairwiseDescriptor[,]>(sm, "pairDescriptor2"),
                3, App.Get<double[,,,]>(sm, "pathDistMatrix"), App.Get<StochasticMatching.Options>(sm, "opt"));
            // Every city's pheromone must be positive and finite, and the best matches must not
            // reuse a feature point of the first mesh.
            Assert.All(App.Get<AntProbeSystem.City[]>(ants, "cities"), c => Assert.True(c.pheromone > 0 && !double.IsInfinity(c.pheromone)));
            Assert.Equal(ants.bestMatches.Count, ants.bestMatches.Select(p => p.I.index).Distinct().Count());
        }
    }
}
