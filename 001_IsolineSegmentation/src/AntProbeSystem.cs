/*
 * Finds a one-to-one set of feature matches between two shapes by running an ant colony search
 * over candidate pairs. Each candidate FeaturePair becomes a City with one pheromone value. The
 * constructor sets the shared parameters, seeds pheromone from one greedy tour, and then runs
 * every iteration before it returns. In each iteration every ant starts at its own city and grows
 * a tour: FindNextPossibleCities scores each pair that fits the tour so far, and ChooseNextCity
 * picks one by pheromone and cost. The best tour of the iteration reinforces its cities, and at
 * the end the cities are ranked by pheromone and greedily turned into bestMatches, with no feature
 * used twice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using MyGeometry;


namespace IsolineSegmentation
{
    public class AntProbeSystem
    {
        /// <summary>
        /// A candidate pair used as a search node. index is its position in cities, and CompareTo
        /// puts higher pheromone first, so Array.Sort moves the most reinforced pairs to the front.
        /// </summary>
        public class City : IComparable<City>
        {
            public int index = -1;
            /// <summary>
            /// Pheromone is kept per pair, not per transition, so a pair is equally attractive
            /// whatever city the ant currently stands on.
            /// </summary>
            public double pheromone = 0.0;
            /// <summary>
            /// Copied from the pair's pairingCost in CreateCities and added to every total cost
            /// computed for this city.
            /// </summary>
            public double nodeError = 0.0;
            public FeaturePair couple = null;
            public City(FeaturePair p, int i) { couple = p; index = i; }

            //Implement IComparable interface
            public int CompareTo(City other)
            {
                if (this.pheromone > other.pheromone)
                    return -1;
                else if (this.pheromone < other.pheromone)
                    return 1;
                else
                    return 0;
            }
        }

        /// <summary>
        /// A possible next step: the city plus the totalError that FindNextPossibleCities computed
        /// for it against the ant's current tour.
        /// </summary>
        public class CityNode
        {
            public AntProbeSystem.City city = null;
            public double tourCost = 0;
            public CityNode(AntProbeSystem.City c, double cost) { city = c; tourCost = cost; }
        }

        /// <summary>
        /// Holds one ant's partial tour. After Reset, SetStartingCity must run before the ant can
        /// extend the tour again.
        /// </summary>
        public class Ant
        {
            public double currTourCost = 0.0;
            public bool active = false;
            /// <summary>
            /// Set to 1 at the start and overwritten only when Run deactivates the ant, with the
            /// step at which it ran out of candidates. Run uses it to rank ants when none finishes
            /// a tour.
            /// </summary>
            public int numOfVisitedCities = 0;
            /// <summary>
            /// Sized from the static maxProbeSteps when the ant is built, so that value must be set
            /// before any ant is created. Unused slots stay null, and the readers of tour skip or
            /// stop at null.
            /// </summary>
            public City[] tour = null;
            public City currCity = null;
            public City nextCity = null;
            public List<CityNode> allowedCities = null;
            public City startingCity = null;
            /// <summary>
            /// Next free slot in tour. SetStartingCity moves it from 0 to 1, and each accepted
            /// choice advances it by one.
            /// </summary>
            public int currStep = 0;

            public Ant()
            {
                tour = new City[AntProbeSystem.maxProbeSteps];
                allowedCities = new List<CityNode>();
            }

            /// <summary>
            /// Relies on currStep being 0, as it is after construction or Reset, because it
            /// increments currStep instead of assigning it.
            /// </summary>
            public void SetStartingCity(City city)
            {
                currCity = startingCity = city;
                tour[0] = city;
                active = true;
                nextCity = null;
                numOfVisitedCities = 1;
                currStep++;
            }

            /// <summary>
            /// Weights each candidate by pheromone times cost to the power -beta, so cheap and well
            /// reinforced pairs are favoured. With probability randomProbability it takes the
            /// heaviest candidate; otherwise it samples by cumulative weight.
            /// </summary>
            public void ChooseNextCity()
            {
                if (allowedCities == null || allowedCities.Count < 1) return;

                CityNode chosen = null;
                int n = allowedCities.Count;
                double[] weights = new double[n];

                int k = 0;
                foreach (CityNode node in allowedCities)
                {
                    // Example with beta 2: pheromone 0.01 and cost 0.5 give 0.01 × 4 = 0.04, while
                    // cost 2 gives 0.0025.
                    weights[k++] = node.city.pheromone * Math.Pow(node.tourCost, -AntProbeSystem.beta);
                }

                double r = AntProbeSystem.rnd(0, 1.0);
                if (r <= AntProbeSystem.randomProbability)
                {
                    double maxWeight = double.MinValue;
                    for (int i = 0; i < n; i++)
                    {
                        if (maxWeight < weights[i])
                        {
                            maxWeight = weights[i];
                            chosen = allowedCities[i];
                        }
                    }
                }
                else
                {
                    double sum = 0.0;
                    for (int i = 0; i < n; i++)
                        sum += weights[i];

                    // In this branch r already exceeds randomProbability, and it is scaled by the
                    // total weight. With weights 1, 2, 3 and r 0.6 the target is 3.6; the running
                    // sums are 1, 3, 6, so the third candidate is chosen.
                    r *= sum;
                    double accum = 0.0;
                    for (int i = 0; i < n; i++)
                    {
                        accum += weights[i];
                        if (accum >= r)
                        {
                            chosen = allowedCities[i];
                            break;
                        }
                    }
                }

                // Recording the choice advances currStep and adds the candidate's totalError to
                // the tour cost. currCity changes only when Move2NextCity is called.
                if (chosen != null)
                {
                    tour[currStep++] = chosen.city;
                    nextCity = chosen.city;
                    currTourCost += chosen.tourCost;
                }
            }

            /// <summary>
            /// Greedy variant used to seed pheromone. It selects by the pair's own pairingCost and
            /// ignores pheromone, but it still adds the candidate's full totalError to the tour
            /// cost.
            /// </summary>
            public void ChooseNextNearestCity()
            {
                if (allowedCities == null || allowedCities.Count < 1) return;

                CityNode chosen = null;
                double minCost = double.MaxValue;
                foreach (CityNode node in allowedCities)
                {
                    double cost = node.city.couple.pairingCost;
                    if (cost < minCost)
                    {
                        minCost = cost;
                        chosen = node;
                    }
                }

                if (chosen != null)
                {
                    tour[currStep++] = chosen.city;
                    nextCity = chosen.city;
                    currTourCost += chosen.tourCost;
                }
            }

            public void Move2NextCity()
            {
                currCity = nextCity;
            }

            /// <summary>
            /// Leaves active and numOfVisitedCities untouched; SetStartingCity restores them.
            /// </summary>
            public void Reset()
            {
                nextCity = null;
                currCity = null;
                startingCity = null;
                allowedCities.Clear();
                currTourCost = 0.0;
                currStep = 0;
                for (int i = 0; i < tour.Length; i++)
                    tour[i] = null;
            }
        }

        /// <summary>
        /// Static, so every AntProbeSystem and every Ant share it. The constructor sets it before
        /// any array is sized with it.
        /// </summary>
        static public int maxProbeSteps;

        public int nCityCount;

        public int numofIteration;
        public int numofAnts;
        /// <summary>
        /// Static because Ant.ChooseNextCity reads it. Building a second system overwrites the
        /// value used by the first; beta below works the same way.
        /// </summary>
        public static double randomProbability;
        /// <summary>
        /// Blend factor of the pheromone update in Run: new = (1 - alpha) × old + alpha × deposit.
        /// </summary>
        public double alpha;

        public static double beta;
        public double rho;

        public List<FeaturePair> bestMatches = null;
        public FeaturePair[] inputPairs = null;
        /// <summary>
        /// Indexed by two feature indices of the first shape; pairdcsp2 does the same for the
        /// second shape. Entries supply pathLength and pathMidPoint.
        /// </summary>
        public PairwiseDescriptor[,] pairdcsp1 = null;
        public PairwiseDescriptor[,] pairdcsp2 = null;
        /// <summary>
        /// Read by FindNextPossibleCities as [candidate I, tour I, candidate J, tour J]; with
        /// pruning on, a value above 0.5 drops the candidate.
        /// </summary>
        public double[, , ,] pathDistMat = null;

        // Nearest Node
        private double bi;
        public double eta
        {
            get { return bi; }
            set { bi = value; }
        }


        private double bj;
        public double gamar
        {
            get { return bj; }
            set { bj = value; }
        }


        public class CityMap
        {

            public double[,] pheromone = null;

            public double[,] total = null;
            public double[,] distance = null;


            public CityMap() { }
        }

        CityMap cityMap = new CityMap();
        double initialPheromone = 1.0;

        City[] cities = null;
        int[] bestTour = null;

        Ant[] ants = null;

        bool useNearestNodeLocalTransformation = true;

        /// <summary>
        /// Does the whole search, so bestMatches holds the result once the constructor returns.
        /// maxProbeSteps is assigned first because the Ant constructor called from InitSystem reads
        /// it.
        /// </summary>
        public AntProbeSystem(FeaturePair[] nodes, PairwiseDescriptor[,] pd1, PairwiseDescriptor[,] pd2, int maxProbePathLength, double[, , ,] path_dist_mat, StochasticMatching.Options opt)
        {
            maxProbeSteps = maxProbePathLength;
            inputPairs = nodes;
            pairdcsp1 = pd1;
            pairdcsp2 = pd2;
            pathDistMat = path_dist_mat;

            SetParameters(opt);

            bestTour = new int[maxProbeSteps];

            InitSystem();
            Run();
        }

        public static Random randNumber = new Random();
        /// <summary>
        /// Uniform double in [low, uper).
        /// </summary>
        static public double rnd(int low, double uper)
        {
            double r = randNumber.NextDouble() * (uper - low) + low;
            return r;
        }

        /// <summary>
        /// Index in [0, uper), taken as Next() modulo uper; uper 0 throws a DivideByZeroException.
        /// </summary>
        static public int rnd(int uper)
        {
            return (randNumber.Next() % uper);
        }

        /// <summary>
        /// Root mean square of the differences, not the plain Euclidean length. For (0,0) and (3,4)
        /// the sum 25 is divided by n = 2 before the square root, giving about 3.54. v must be at
        /// least as long as u, and empty input gives NaN.
        /// </summary>
        static public double ComputeL2Distance(double[] u, double[] v)
        {
            int n = u.Length;
            double res = 0.0;

            for (int i = 0; i < n; i++)
            {
                double df = u[i] - v[i];
                res += df * df;
            }
            res /= n;

            return Math.Sqrt(res);
        }

        private void SetParameters(StochasticMatching.Options opt)
        {
            randomProbability = opt.randomProbability;

            numofIteration = opt.iterations;
            alpha = opt.decayRate;

            beta = opt.pheromoneImportance;
            rho = alpha;

            // nearest node
            eta = 0.25;
            gamar = -1;
        }


        /// <summary>
        /// Makes one city per input pair in input order, so cities[i].index equals i, and city j
        /// later becomes the start of ant j.
        /// </summary>
        private void CreateCities()
        {
            int n = inputPairs.Length;
            nCityCount = n;

            cities = new City[n];

            int cnt = 0;
            foreach (FeaturePair p in inputPairs)
            {
                City newCity = new City(p, cnt);

                newCity.nodeError = p.pairingCost;

                cities[cnt++] = newCity;
            }
        }


        /// <summary>
        /// Builds one greedy tour without pruning from a random start, using ant 0 as scratch. It
        /// then sets every city's pheromone to 1 / (tour cost × city count); a cost of 2.5 with 40
        /// cities gives 0.01, and a cost of zero would give infinity.
        /// </summary>
        private void InitializeCityPheromone()
        {
            int cityIndex = rnd(nCityCount);

            int antIndex = 0;
            Ant antTmp = ants[antIndex];
            City cityTmp = cities[cityIndex];
            antTmp.SetStartingCity(cityTmp);
            // Makes maxProbeSteps - 1 moves because the start already occupies tour[0].
            for (int j = 0; j < maxProbeSteps - 1; j++)
            {
                FindNextPossibleCities(antTmp, false);
                antTmp.ChooseNextNearestCity();
                antTmp.Move2NextCity();
            }

            Program.OutputText("Initial tour: ", true);
            OutputTourPath(antTmp);

            initialPheromone = 1.0 / (antTmp.currTourCost * nCityCount);

            Program.OutputText("initial pheromone: " + initialPheromone, true);
            Program.OutputText("-----------------------------------------------------------", true);

            foreach (City ct in cities)
            {
                ct.pheromone = initialPheromone;
            }
            // Clears ant 0 so that PlaceAnts can start it normally.
            antTmp.Reset();
        }

        private void CreateAnts()
        {
            // One ant per city, so every city serves as a start in every iteration.
            numofAnts = nCityCount;

            ants = new Ant[numofAnts];

            for (int j = 0; j < numofAnts; j++)
            {
                ants[j] = new Ant();
            }
        }

        private void PlaceAnts()
        {
            for (int j = 0; j < numofAnts; j++)
            {
                ants[j].SetStartingCity(cities[j]);
            }
        }

        /// <summary>
        /// The order matters: ants need maxProbeSteps and the cities, and pheromone seeding borrows
        /// ant 0 before PlaceAnts gives every ant its start.
        /// </summary>
        private void InitSystem()
        {
            CreateCities();
            CreateAnts();

            InitializeCityPheromone();

            PlaceAnts();
        }

        /// <summary>
        /// The global best tour and score are only compared and logged. bestMatches is built from
        /// the city pheromone left after the last iteration.
        /// </summary>
        private void Run()
        {
            double globalBestScore = double.MaxValue;
            City[] globalBestTour = null;

            int it = 0; // iteration index

            while (it++ < numofIteration)
            {
                for (int j = 0; j < numofAnts; j++)
                {
                    ants[j].Reset();
                }

                Program.OutputText("#iteration " + it + "... ", true);

                PlaceAnts();
                int numClosetAnts = 0;
                // Ants advance in lockstep, one step each per round. An ant with no admissible
                // candidate is deactivated and its step count recorded.
                for (int step = 0; step < maxProbeSteps - 1; step++)
                {
                    for (int j = 0; j < numofAnts; j++)
                    {
                        Ant antQ = ants[j];
                        if (antQ.active)
                        {
                            FindNextPossibleCities(antQ, true);
                            if (antQ.allowedCities.Count < 1)
                            {
                                // step counts the moves already made: an ant stuck at step 3 holds
                                // its start plus three chosen cities.
                                antQ.numOfVisitedCities = step;
                                antQ.active = false;

                                numClosetAnts++;
                            }
                            else
                            {
                                antQ.ChooseNextCity();
                                antQ.Move2NextCity();
                            }
                        }
                    }
                }

                int bestIndex = -1;
                double bestScore = double.MaxValue;

                // If every ant stopped early, the ant that got farthest wins, with ties going to
                // the lower index. Otherwise only ants that filled their whole tour compete, and
                // the lowest cost wins.
                if (numClosetAnts == numofAnts)
                {
                    Program.OutputText(" - no ant finish a complete tour ...", true);
                    int maxNumVisitedCities = 0;
                    for (int j = 0; j < numofAnts; j++)
                    {
                        int tmp = ants[j].numOfVisitedCities;
                        if (tmp > maxNumVisitedCities)
                        {
                            bestScore = ants[j].currTourCost;
                            maxNumVisitedCities = tmp;
                            bestIndex = j;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < numofAnts; j++)
                    {
                        if (ants[j].active && bestScore > ants[j].currTourCost)
                        {
                            bestScore = ants[j].currTourCost;
                            bestIndex = j;
                        }
                    }
                }


                // bestIndex stays -1, for example, when every ant stopped at step 0; then nothing
                // is deposited.
                if (bestIndex == -1)
                {
                    System.GC.Collect();
                    continue;
                }

                City[] iterTour = ants[bestIndex].tour;
                if (globalBestTour == null || globalBestScore > bestScore)
                {
                    Program.OutputText(" - global tour updated... ", true);
                    globalBestScore = bestScore;
                    globalBestTour = iterTour.Clone() as City[];
                }

                // The deposit shrinks as cost grows: bestScore 5 with 40 cities gives 0.005.
                double pheromone = 1.0 / (nCityCount * bestScore);
                Program.OutputText("iteration best tour: ", false);
                OutputTourPath(ants[bestIndex]);
                Program.OutputText("pheromone: " + pheromone + "\n\n", true);

                int n = iterTour.Length;
                for (int j = 0; j < n; j++)
                {
                    if (iterTour[j] != null)
                    {
                        City ctmp = iterTour[j];
                        // Only cities on the iteration's best tour change; all others keep their
                        // pheromone with no evaporation. With alpha 0.1, an old value of 0.01 and
                        // a deposit of 0.005 give 0.0095.
                        ctmp.pheromone = (1.0 - alpha) * ctmp.pheromone + alpha * pheromone;
                    }
                }

                System.GC.Collect();
            }

            Array.Sort(cities);

            bestMatches = new List<FeaturePair>();
            int n1 = pairdcsp1.GetLength(0);
            int n2 = pairdcsp2.GetLength(0);
            bool[] visited1 = new bool[n1];
            bool[] visited2 = new bool[n2];

            // Greedy one-to-one selection: a pair is kept only if no stronger pair has claimed its
            // first-shape feature or its second-shape feature.
            foreach(City ct in cities)
            {
                FeaturePair match = ct.couple;
                if (visited1[match.I.index] || visited2[match.J.index])
                    continue;

                visited1[match.I.index] = visited2[match.J.index] = true;
                bestMatches.Add(match);
            }
        }

        /// <summary>
        /// Logs the tour as (I, J) feature index pairs, skipping empty slots.
        /// </summary>
        private void OutputTourPath(Ant ant)
        {
            City[] iterTour = ant.tour;
            foreach (City c in iterTour)
            {
                if (c != null)
                    Program.OutputText("(" + c.couple.I.index + ", " + c.couple.J.index + ") --> ", false);
            }
            Program.OutputText("", true);
        }

        /// <summary>
        /// Rebuilds ant.allowedCities from scratch. Every city sharing no feature with the tour
        /// gets a totalError made of its own error, the disagreement in geodesic length, the
        /// pathDistMat term and a local rigidity term. With usePrunning, a candidate is dropped if
        /// any tour pair exceeds 0.5 in either of the first two tests.
        /// </summary>
        private void FindNextPossibleCities(Ant ant, bool usePrunning)
        {
            Dictionary<Feature, Feature> coupleSet = new Dictionary<Feature, Feature>();
            Dictionary<Feature, Feature> reversedCoupleSet = new Dictionary<Feature, Feature>();

            Dictionary<Feature, Feature> nearestFeatureSet = new Dictionary<Feature, Feature>();
            Dictionary<Feature, Feature> reversedNearestFeatureSet = new Dictionary<Feature, Feature>();

            City currCity = ant.currCity;

            // Maps first-shape features of the tour to their second-shape partners. Dictionary.Add
            // would throw on a repeated key, which the feature exclusion below prevents.
            foreach (City tmp in ant.tour)
            {
                City ctmp = tmp;
                if (ctmp != null)
                {
                    Feature t1 = ctmp.couple.I, t2 = ctmp.couple.J;
                    coupleSet.Add(t1, t2);
                    reversedCoupleSet.Add(t2, t1);
                }
                else break;
            }

            List<CityNode> nodeList = new List<CityNode>();
            foreach (City tmp in cities) // For each possible couple(t1, t2) in the word
            {
                City ctmp = tmp;
                // A candidate that reuses a first-shape or second-shape feature of the tour is
                // skipped, which keeps every tour one-to-one.
                if (coupleSet.ContainsKey(ctmp.couple.I) || coupleSet.ContainsValue(ctmp.couple.J))
                {
                    continue;
                }


                // kth is the tour length, at least 1 once a start is set, and it divides both
                // averages.
                int kth = coupleSet.Count;

                bool flag = true;
                double avgPathDiffRatio = 0.0;
                foreach (var itr in coupleSet)
                {
                    var kvp = itr;

                    PairwiseDescriptor d1 = pairdcsp1[ctmp.couple.I.index, kvp.Key.index];
                    PairwiseDescriptor d2 = pairdcsp2[ctmp.couple.J.index, kvp.Value.index];


                    var l1 = d1.pathLength;
                    var l2 = d2.pathLength;
                    // Relative difference against the mean: lengths 3 and 5 give 2 / 4 = 0.5,
                    // which still passes because only values above 0.5 prune.
                    var pathDiffRatio = Math.Abs(l1 - l2) / ((l1 + l2) / 2);

                    if (usePrunning && pathDiffRatio > 0.5)
                    {
                        flag = false;
                        break;
                    }

                    avgPathDiffRatio += pathDiffRatio;
                }
                if (usePrunning && !flag) continue;
                avgPathDiffRatio /= kth;



                double midPointDist = 0.0;
                foreach (var itr in coupleSet)
                {
                    var kvp = itr;

                    var dist = pathDistMat[ctmp.couple.I.index, kvp.Key.index, ctmp.couple.J.index, kvp.Value.index];

                    if (usePrunning && dist > 0.5)
                    {
                        flag = false;
                        break;
                    }

                    midPointDist += dist;
                }
                if (usePrunning && !flag) continue;
                midPointDist /= kth;


                double transformationLocalError = 0.0;

                // Needs three or more tour pairs before fitting a local map. Below that the term
                // stays 0 and adds exp(0) = 1 to the cost.
                if (coupleSet.Count >= 3)
                {
                    Vector3d pos1 = ctmp.couple.I.pos;
                    Vector3d pos2 = ctmp.couple.J.pos;
                    int cur_id1 = ctmp.couple.I.index;
                    int cur_id2 = ctmp.couple.J.index;

                    Matrix3d S1 = new Matrix3d();
                    Matrix3d S2 = new Matrix3d();
                    Matrix3d T1 = new Matrix3d();
                    Matrix3d T2 = new Matrix3d();

                    nearestFeatureSet.Clear();
                    reversedNearestFeatureSet.Clear();


                    int numofNearestCities = 4;

                    // nearest Node
                    if (useNearestNodeLocalTransformation)
                    {
                        Feature catmp = ctmp.couple.I, ca1tmp = ctmp.couple.J;
                        for (int j = 0, k = 0; j < catmp.adjacencyFeatures.Count && k < numofNearestCities; j++)
                        {
                            Feature xj = catmp.adjacencyFeatures[j];
                            if (coupleSet.Keys.Contains(xj))
                            {
                                nearestFeatureSet.Add(xj, coupleSet[xj]);
                                k++;
                            }
                        }

                        for (int j = 0, k = 0; j < ca1tmp.adjacencyFeatures.Count && k < numofNearestCities; j++)
                        {
                            Feature xj = ca1tmp.adjacencyFeatures[j];
                            if (reversedCoupleSet.Keys.Contains(xj))
                            {
                                reversedNearestFeatureSet.Add(xj, reversedCoupleSet[xj]);
                                k++;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the most recent tour entries are used, from kth - 1 down to
                        // index 1, so the start city is never among them.
                        int counter = 0;
                        for (int j = kth - 1; j>0 && counter < numofNearestCities; j--, counter++)
                        {
                            City nearestCities = ant.tour[j];
                            nearestFeatureSet.Add(nearestCities.couple.I, nearestCities.couple.J);

                            reversedNearestFeatureSet.Add(nearestCities.couple.J, nearestCities.couple.I);
                        }
                    }

                    foreach (var itr in nearestFeatureSet)
                    {
                        var kvp = itr;
                        Feature xj = kvp.Key;
                        Feature boxj = kvp.Value;

                        Vector3d vj1 = xj.pos - pos1;
                        Vector3d vj2 = boxj.pos - pos2;

                        // S1 pairs each first-shape offset with itself and S2 pairs second-shape
                        // offsets with first-shape ones, over both neighbour positions and path
                        // midpoints. S2 * S1.Inverse() therefore maps first-shape offsets toward
                        // second-shape offsets.
                        S1 += vj1.OuterCross(vj1);
                        S2 += vj2.OuterCross(vj1);

                        vj1 = pairdcsp1[cur_id1, xj.index].pathMidPoint - pos1;
                        vj2 = pairdcsp2[cur_id2, boxj.index].pathMidPoint - pos2;

                        S1 += vj1.OuterCross(vj1);
                        S2 += vj2.OuterCross(vj1);
                    }

                    foreach (var itr in reversedNearestFeatureSet)
                    {
                        var kvp = itr;
                        Feature xj = kvp.Value;
                        Feature boxj = kvp.Key;

                        Vector3d vj1 = xj.pos - pos1;
                        Vector3d vj2 = boxj.pos - pos2;

                        // The reversed set repeats the fit in the other direction, from
                        // second-shape offsets to first-shape offsets.
                        T1 += vj2.OuterCross(vj2);
                        T2 += vj1.OuterCross(vj2);

                        vj1 = pairdcsp1[cur_id1, xj.index].pathMidPoint - pos1;
                        vj2 = pairdcsp2[cur_id2, boxj.index].pathMidPoint - pos2;

                        T1 += vj2.OuterCross(vj2);
                        T2 += vj1.OuterCross(vj2);
                    }
                       

                    Matrix3d R = S2 * S1.Inverse();
                    Matrix3d OrthoR = R.OrthogonalFactor(0.1); // y = W * x, the inverse transfer R^(-1)
                    // The orthogonal factor is forced to a positive determinant, so a reflection
                    // does not count as a rigid fit.
                    if (OrthoR.Determinate() < 0)
                        OrthoR *= -1.0;

                    var S1S2toI_Error = Math.Abs(R.Determinate() - 1.0);
                    // Relative distance from the orthogonal factor. It is near 0 when the local
                    // map is close to a rotation and at most 1 by the triangle inequality; the
                    // tiny constant avoids dividing by zero.
                    var S1S2toI_Dist = (R - OrthoR).FrobeniusNorm();
                    var S1S2toI_norm = R.FrobeniusNorm() + OrthoR.FrobeniusNorm();
                    S1S2toI_Dist /= (S1S2toI_norm + 0.0000001);

                    // Keeps the larger error of the two directions.
                    if (S1S2toI_Dist > transformationLocalError)
                        transformationLocalError = S1S2toI_Dist;


                    R = T2 * T1.Inverse();
                    OrthoR = R.OrthogonalFactor(0.1); // y = W * x, the inverse transfer R^(-1)
                    if (OrthoR.Determinate() < 0)
                        OrthoR *= -1.0;

                    S1S2toI_Error = Math.Abs(R.Determinate() - 1.0);
                    S1S2toI_Dist = (R - OrthoR).FrobeniusNorm();
                    S1S2toI_norm = R.FrobeniusNorm() + OrthoR.FrobeniusNorm();
                    S1S2toI_Dist /= (S1S2toI_norm + 0.0000001);

                    if (S1S2toI_Dist > transformationLocalError)
                        transformationLocalError = S1S2toI_Dist;
                }

                // Example: nodeError 0.2, ratio 0.1, midpoint term 0.05 and a transformation error
                // of 0 give 0.2 + 0.1 + 0.05 + 1 = 1.35.
                var totalError = ctmp.nodeError + avgPathDiffRatio + midPointDist + Math.Exp(transformationLocalError);

                // The total error is the cost that ChooseNextCity and ChooseNextNearestCity add
                // to the tour.
                CityNode node = new CityNode(ctmp, totalError);

                nodeList.Add(node);
            }


            // An empty list here makes Run deactivate the ant.
            ant.allowedCities = nodeList;
        }
    }
}
