/*
 * Picks pairs of mesh vertices that score as symmetric and votes for the faces lying between them.
 * It also splits the vertices on either side of a face strip into two fronts and colors vertex
 * labels. Sampling thins local extrema of a per-vertex field into featurePoints and samplePoints,
 * with featurePoints first, so a sample index below featurePoints.Length is also a feature index.
 * PairingSamplePoints needs sdfHistogram, samplePoints, featurePoints and sampleGeoDistance
 * already filled; it sets featurePairs and initialFeaturePairs. FindSymmetry then filters those by
 * stroke vertices, describes the survivors and votes on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace IsolineSegmentation
{
	public partial class IsolineSegmenter : MeshView.IMeshDisplay
	{
		/// <summary>
		/// Splits the faces touching a face strip into its two sides and returns, for each side,
		/// the vertices of those faces that are not on the strip. The two ends of the strip are its
		/// first and last faces.
		/// </summary>
		void GetFronts(List<int> faceStrip, out List<int>[] fronts)
		{ 
			// A single face has no separate start and end, so at least two are required.
			if(faceStrip.Count<2)
				throw new Exception();

			// Marks strip faces first; it is reused further down to mark the walkable boundary
			// faces instead.
			var crtValidFaces = new bool[mesh.FaceCount];
			int crtf;
		   
			//set all the valid faces
			foreach(int f in faceStrip)
			{
				crtf = f;
				crtValidFaces[crtf] = true;
			}


			
			var validRegion = new bool[mesh.FaceCount];
			var groups = new List<List<int>>();
			//voronoi for the two sub regions
			var boundaryArray = new Set<int>();
			int ii;

			//search all it's 1-ring neibors faces that don't belong  to the set 
			foreach (int f in faceStrip)
			{
				// FaceIndex holds three vertex indices per face, so face f starts at 3*f.
				ii = f * 3;
				for (int n = 0; n < 3; n++)
				{
					int crtVert = mesh.FaceIndex[ii + n];

					// Faces around each strip vertex that are not themselves strip faces form the
					// ring of faces touching the strip.
					foreach(int neighFace in mesh.AdjVF[crtVert])
					{
						crtf = neighFace;
						if (!crtValidFaces[crtf]) //it's not a stripe faces
						{
							boundaryArray.Add(crtf);
						} 
					}// end of for each neighbor faces
				} //end of three vertices
			}


			// Removing the edge-neighbors of both end faces cuts that ring at the two ends, so the
			// flood fill below normally falls apart into the two sides.
			int f1 = faceStrip[0];
			int f2 = faceStrip[faceStrip.Count - 1];

			foreach(int neigh in mesh.AdjFF[f1])
			{
				crtf = neigh;
				boundaryArray.Remove(crtf);
			}

			foreach(int neigh in mesh.AdjFF[f2])
			{
				crtf = neigh;
				boundaryArray.Remove(crtf);
			}

			//mark strips faces as visited
			foreach (int f in faceStrip)
			{
				crtf = f;
				// Strip faces are pre-marked as visited so they never join a region. Clearing
				// their flag and setting it on boundary faces leaves only boundary faces walkable;
				// the removed end neighbors stay unwalkable.
				validRegion[crtf] = true;
				crtValidFaces[crtf] = false;
			}

			foreach (int f in boundaryArray)
			{
				crtf = f;
				crtValidFaces[crtf] = true;
			}

			// Flood fill over face adjacency restricted to boundary faces; each seed not yet
			// reached starts a new connected group.
			foreach (int seed in boundaryArray)
			{
				crtf = seed;
				if (!validRegion[crtf])
				{
					validRegion[crtf] = true;
					var queue = new Queue<int>();
					var region = new List<int>();
					queue.Enqueue(crtf);
					region.Add(crtf);
					int id;
					while (queue.Count > 0)
					{
						id = queue.Dequeue();
						foreach (int neigh_id in mesh.AdjFF[id])
						{
							if (crtValidFaces[neigh_id] && (!validRegion[neigh_id]))
							{
								validRegion[neigh_id] = true;
								queue.Enqueue(neigh_id);
								region.Add(neigh_id);
							}
						}
					}
					groups.Add(region);
				}
			}

	
			// Fewer than two groups means the strip did not separate the surrounding faces into
			// two sides.
			if(groups.Count<2)
			{
				Program.OutputText(" --- error!  irregular voronoi boundary found!! ", true);
				throw new Exception();
			}
			
			// Keeps the two largest groups. For sizes 5, 9 and 3 this picks 9 and then 5. The
			// strict comparison keeps the earlier group on a tie.
			if(groups.Count>2)
			{
				var tempgroups = new List<List<int>>();
				for(int i=0; i<groups.Count && (tempgroups.Count< 2); i++)
				{
					List<int> maxGroup=null;
					int maxVal = -1;
					foreach(var group in groups)
					{
						if(maxVal<group.Count && (!tempgroups.Contains(group)))
						{
							maxVal = group.Count;
							maxGroup = group;
						}
					}
					
					if(maxGroup != null)
						tempgroups.Add(maxGroup);
				}

				groups = tempgroups;
			}

			// Any vertex used by a strip face is left out of both fronts.
			bool[] usedVtx = new bool[mesh.VertexCount];
			foreach(int f in faceStrip)
			{
				crtf = f;
				ii = crtf * 3;
				for(int n=0; n<3; n++)
				{
					int vert = mesh.FaceIndex[ii + n]; 
					usedVtx[vert] = true;
				}
			}

			// Front i is built from the vertices of group i's faces that are not on the strip.
			fronts = new List<int>[2];
			for(int i=0; i<2; i++)
			{
				var group = groups[i];
				var vset = new Set<int>();
				foreach(int findex in group)
				{
					crtf = findex;
					ii = crtf * 3;
					for(int n=0; n<3; n++)
					{
						int vert = mesh.FaceIndex[ii + n]; 
						if(!usedVtx[vert])
						{
							vset.Add(vert);
						}

					}
				}
				fronts[i] = vset.ToList();
			}//end of each front
		}


		/// <summary>
		/// Gives each vertex label in vertexIndices one random color and writes three doubles per
		/// vertex into vtxDisplayColor.
		/// </summary>
		private void ComputeVertexColors()
		{
			vtxDisplayColor = new double[mesh.VertexCount * 3];
			// The highest label sizes the palette, so a highest label of 4 needs 5 colors, indexed
			// 0 to 4.
			byte total = (byte)0;
			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (total < vertexIndices[i])
					total = vertexIndices[i];
			}

			System.Drawing.Color[] colors = new System.Drawing.Color[total + 1];
			// An unseeded Random gives different colors on each call. Next(0, 255) returns 0 to
			// 254.
			Random rand = new Random();
			for (int i = 0; i <= total; i++)
				colors[i] = System.Drawing.Color.FromArgb(rand.Next(0, 255), rand.Next(0, 255), rand.Next(0, 255));
			for (int i = 0; i < mesh.VertexCount; i++)
			{
				int index = i * 3;
				int crtstep = vertexIndices[i];
				// Channels are divided by 255 into the 0 to 1 range, in R, G, B order at i*3.
				vtxDisplayColor[index] = (double)colors[crtstep].R / 255.0;
				vtxDisplayColor[index + 1] = (double)colors[crtstep].G / 255.0;
				vtxDisplayColor[index + 2] = (double)colors[crtstep].B / 255.0;
			}
		}

		/// <summary>
		/// Keeps the given list itself as vertexOnStrokes, which GetCandidatePairs reads later, and
		/// prints its vertices.
		/// </summary>
		public void GetVrtOnStroke(List<int> strokePoints)
		{
			vertexOnStrokes = strokePoints;

			foreach(int vert in vertexOnStrokes)
			{
				Program.OutputText(vert + " ", false);
			}
			Program.OutputText("",true);
		}

		/// <summary>
		/// Stores the two fronts before FrontsPropagation runs, then colors vertices from
		/// vertexIndices afterwards.
		/// </summary>
		public void ApplyPropagation(List<int> front1, List<int> front2)
		{
			this.front1 = front1;
			this.front2 = front2;	
			
			FrontsPropagation();
			ComputeVertexColors();
		}

		/// <summary>
		/// The later steps run in this order only when GetCandidatePairs leaves at least one pair;
		/// otherwise crtPairNumber is not reset.
		/// </summary>
		public void FindSymmetry()
		{
			GetCandidatePairs();

			if(featurePairs.Length>0)
			{
				ComputeAllPairwiseDiscriptors(featurePairs);

				PairwiseVoting();

				GetVertexVotes();

				crtPairNumber = 0;
			}
		}

		/// <summary>
		/// Same sampling as SampleSurface but seeded from local extrema of gaussianCurvature
		/// instead of an SDF entropy field.
		/// </summary>
		void SampleSurface_old()
		{
			int nVert = mesh.VertexCount;
			var allVertAdded = new bool[nVert];

			int nFace = mesh.FaceCount;
			// K is SampleSize*6 and the division is integer before the root. For 20000 faces and
			// SampleSize 100: 40000/600 = 66, sqrt is about 8.1, so kring is 8. Never below 2.
			int K = options.SampleSize * 6;
			int kring = (int)Math.Sqrt((double)(nFace * 2 / K));
			if (kring < 2)
				kring = 2;

			var featureDists = new List<FeatureDistanceRecord>();
			var gaussianCurvature = this.gaussianCurvature;
			for (int i = 0; i < nVert; i++)
			{
				// The first neighbor fixes the direction. Only vertices strictly above, or
				// strictly below, every neighbor are kept, so both maxima and minima pass. A
				// vertex equal to its first neighbor is skipped, and each vertex needs at least
				// one neighbor.
				double val = gaussianCurvature[i] - (gaussianCurvature[mesh.AdjVV[i][0]]);
				if (val == 0)
					continue;
				int sign = (val > 0) ? 1 : -1;

				bool isLocalMax = true;
				foreach(int j in mesh.AdjVV[i])
				{
					double valj = gaussianCurvature[i] - (gaussianCurvature[j]);
					if ((valj * sign) <= 0)
					{
						isLocalMax = false;
						break;
					}
				}

				if (isLocalMax)
				{
					featureDists.Add(new FeatureDistanceRecord(i, gaussianCurvature[i]));
				}
			}
			featureDists.Sort();

			Program.OutputText("max gaussian points: " + featureDists.Count, true);

			// Walks the sorted extrema. An unmarked one marks its k-ring but not itself, so any
			// later vertex inside that ring is skipped.
			foreach (var pair in featureDists)
			{
				int sampleVrt = pair.index;
				if (!allVertAdded[sampleVrt])
				{
					var neighbors = GetNeighbors(sampleVrt, kring);
					foreach (int vertex in neighbors)
					{
						int vv = vertex;
						allVertAdded[vv] = true;
					}
				}
			}

			// Fills the gaps with ordinary vertices in index order, using the same k-ring
			// thinning.
			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (!allVertAdded[i])
				{
					var neighbors = GetNeighbors(i, kring);
					foreach (int vertex in neighbors)
					{
						int vv = vertex;
						allVertAdded[vv] = true;
					}
				}
			}

			// Vertices never marked are exactly the ones that were selected; they become the
			// feature points.
			var fpoints = new List<int>();
			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (!allVertAdded[i])
					fpoints.Add(i);
			}
			featurePoints = fpoints.ToArray();

			// Second round at half the radius, for example 8 to 4. Feature points also mark
			// themselves, so only new vertices can remain unmarked.
			allVertAdded = new bool[nVert];
			kring = kring / 2;
			foreach (int id in featurePoints)
			{
				int sampleVrt = id;
				allVertAdded[sampleVrt] = true;
				var neighbors = GetNeighbors(sampleVrt, kring);
				foreach (int vertex in neighbors)
				{
					int vv = vertex;
					allVertAdded[vv] = true;
				}
			}

			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (!allVertAdded[i])
				{
					var neighbors = GetNeighbors(i, kring);
					foreach (int vertex in neighbors)
					{
						int vv = vertex;
						allVertAdded[vv] = true;
					}
				}
			}

			var sample = new List<int>();
			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (!allVertAdded[i])
					sample.Add(i);
			}
			// samplePoints starts with every feature point in the same order, followed by the
			// denser extra samples.
			fpoints.AddRange(sample);

			samplePoints = fpoints.ToArray();

			Program.OutputText("smaple points: " + fpoints.Count, true);
			GC.Collect();
			Program.OutputText("feature points: " + featurePoints.Length, true);
		}

		/// <summary>
		/// Like SampleSurface_old, but its field is the entropy of each vertex's 6-entry SDF
		/// profile. That profile table is also stored for later pairing.
		/// </summary>
		void SampleSurface()
		{
			int nVert = mesh.VertexCount;
			var allVertAdded = new bool[nVert];

			int nFace = mesh.FaceCount;
			int K = options.SampleSize * 6;
			int kring = (int)Math.Sqrt((double)(nFace * 2 / K));
			if (kring < 2)
				kring = 2;

			var featureDists = new List<FeatureDistanceRecord>();
			var vertices = new int[nVert];
			for (int i = 0; i < nVert; i++)
				vertices[i] = i;
			// Passing the identity array makes row v of sdfHistogram belong to vertex v, which
			// PairingSamplePoints indexes by vertex id.
			this.sdfHistogram = GetVerttexSDFHistogram(vertices, 6);
			var vertenty = new double[nVert];
			for (int i = 0; i < nVert; i++)
			{
				vertenty[i] = ComputeEntropy(sdfHistogram[i]);
			}
			// The name is kept from the curvature version; the values are entropies.
			var gaussianCurvature = vertenty;
			for (int i = 0; i < nVert; i++)
			{
				double val = gaussianCurvature[i] - (gaussianCurvature[mesh.AdjVV[i][0]]);
				if (val == 0)
					continue;
				int sign = (val > 0) ? 1 : -1;

				bool isLocalMax = true;
				foreach (int j in mesh.AdjVV[i])
				{
					double valj = gaussianCurvature[i] - (gaussianCurvature[j]);
					if ((valj * sign) <= 0)
					{
						isLocalMax = false;
						break;
					}
				}

				if (isLocalMax)
				{
					featureDists.Add(new FeatureDistanceRecord(i, gaussianCurvature[i]));
				}
			}
			featureDists.Sort();

			Program.OutputText("maximun entropy points: " + featureDists.Count, true);

			// The two thinning rounds below match SampleSurface_old step for step.
			foreach (var pair in featureDists)
			{
				int sampleVrt = pair.index;
				if (!allVertAdded[sampleVrt])
				{
					var neighbors = GetNeighbors(sampleVrt, kring);
					foreach (int vertex in neighbors)
					{
						int vv = vertex;
						allVertAdded[vv] = true;
					}
				}
			}

			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (!allVertAdded[i])
				{
					var neighbors = GetNeighbors(i, kring);
					foreach (int vertex in neighbors)
					{
						int vv = vertex;
						allVertAdded[vv] = true;
					}
				}
			}

			var fpoints = new List<int>();
			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (!allVertAdded[i])
					fpoints.Add(i);
			}
			featurePoints = fpoints.ToArray();

			allVertAdded = new bool[nVert];
			kring = kring / 2;
			foreach (int id in featurePoints)
			{
				int sampleVrt = id;
				allVertAdded[sampleVrt] = true;
				var neighbors = GetNeighbors(sampleVrt, kring);
				foreach (int vertex in neighbors)
				{
					int vv = vertex;
					allVertAdded[vv] = true;
				}
			}

			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (!allVertAdded[i])
				{
					var neighbors = GetNeighbors(i, kring);
					foreach (int vertex in neighbors)
					{
						int vv = vertex;
						allVertAdded[vv] = true;
					}
				}
			}

			var sample = new List<int>();
			for (int i = 0; i < mesh.VertexCount; i++)
			{
				if (!allVertAdded[i])
					sample.Add(i);
			}
			fpoints.AddRange(sample);

			samplePoints = fpoints.ToArray();

			Program.OutputText("smaple points: " + fpoints.Count, true);
			GC.Collect();
			Program.OutputText("feature points: " + featurePoints.Length, true);
		}

		/// <summary>
		/// Sums -v*ln(v) over the entries. For {0.5, 0.5} this gives ln 2, about 0.693.
		/// </summary>
		double ComputeEntropy(double[] h)
		{
			double val = 0;
			foreach (double v in h)
				val += -v * Math.Log(v);
			return val;
		}

		/// <summary>
		/// Breadth-first search over vertex adjacency that returns every vertex within kring edges
		/// of s, excluding s.
		/// </summary>
		Set<int> GetNeighbors(int s, int kring)
		{
			Set<int> neighbors = new Set<int>();
			var allB_L = new bool[mesh.VertexCount];
			var queue = new Queue<int>();
			queue.Enqueue(s);
			neighbors.Add(s);

			allB_L[s] = true;
			// Each pass expands exactly one ring. New vertices wait in tobeAdded until the current
			// ring is drained.
			for (int k = 0; k < kring; k++)
			{
				var tobeAdded = new List<int>();
				while (queue.Count > 0)
				{
					int v0 = queue.Dequeue();
					foreach (int v1 in mesh.AdjVV[v0])
					{
						if (!allB_L[v1])
						{
							allB_L[v1] = true;
							neighbors.Add(v1);
							tobeAdded.Add(v1);
						}
					}
				}

				foreach (int v in tobeAdded)
				{
					queue.Enqueue(v);
				}
			}

			// The start vertex is removed, so kring 0 returns an empty result.
			neighbors.Remove(s);
			return neighbors;
		}

		/// <summary>
		/// Row r holds the geodesic distances from featurePoints[r] to the mesh, in featurePoints
		/// order. Progress is printed every 10 rows.
		/// </summary>
		void ComputeSampleGeodists()
		{
			int nv = featurePoints.Length;
			sampleGeoDistance = new double[nv][];
			int count = 0;
			foreach (int i in featurePoints)
			{
				sampleGeoDistance[count++] = geo.GetGeodesicDistance(i);
				if (count % 10 == 0)
					Program.OutputText(count + " ", false);
			}
			Program.OutputText("", true);
		}

		/// <summary>
		/// For each given vertex, grows rings of vertices and records, per ring, the mean faceSDF
		/// over the faces first reached from that ring. The result is K values per vertex.
		/// </summary>
		double[][] GetVerttexSDFHistogram(int[] vrts, int K)
		{
			int nvrts = vrts.Length;
			var L = new double[nvrts][];
			for (int i = 0; i < nvrts; i++)
				L[i] = new double[K];

			for (int i = 0; i < nvrts; i++)
			{
				var allV_visited = new bool[mesh.VertexCount];
				var allF_visited = new bool[mesh.FaceCount];


				var queue = new Queue<int>();
				queue.Enqueue(vrts[i]);
				allV_visited[vrts[i]] = true;
				int k = 0;
				// Ring k's vertices are expanded into queue2 while their not-yet-counted faces are
				// averaged.
				while(true)
				{
					var queue2 = new List<int>();
					double sum = 0;
					int count = 0;
					while (queue.Count > 0)
					{
						int vi = queue.Dequeue();
						foreach(int vj in mesh.AdjVV[vi])
						{
							if (!allV_visited[vj])
							{
								allV_visited[vj] = true;
								queue2.Add(vj);
							}
						}

						foreach(int f in mesh.AdjVF[vi])
						{
							if (! allF_visited[f])
							{
								allF_visited[f] = true;
								sum += faceSDF[f];
								count ++;
							}
						}
					 }

					// Ring 0 is the vertex itself, so entry 0 is the mean SDF of its surrounding
					// faces. Each face is counted in only the first ring that reaches it.
					L[i][k++] = sum / count;
					if (k >= K)
						break;

					foreach (int vj in queue2)
					{
						queue.Enqueue(vj);
					}
				}

			}
			return L;
		}


		/// <summary>
		/// Pairs sample points whose SDF profiles are close, then keeps only pairs of feature
		/// points that lie far enough apart. Does nothing when faceSDF is null.
		/// </summary>
		void PairingSamplePoints()
		{
			if (faceSDF == null)
				return;
			int numPoints = samplePoints.Length;
			int numVrts = featurePoints.Length;
			var pairList = new List<VertexPair>();

			// Every unordered pair i<j is compared; 50 sample points give 1225 comparisons.
			for (int i = 0; i < numPoints-1; i++)
			{
				var hi = sdfHistogram[samplePoints[i]];
				for (int j = i + 1; j < numPoints; j++)
				{
					var hj = sdfHistogram[samplePoints[j]];
					double diff = AntProbeSystem.ComputeL2Distance(hi, hj);
					if (diff < options.Threshold_Similarity)
					{
						// Indices are positions in samplePoints, not vertex ids. votes temporarily
						// holds the profile distance.
						var pair = new VertexPair(i,j);
						pair.votes = diff;
						pairList.Add(pair);
					}
				}
			}

			samplePairs = pairList.ToArray();

			// The largest geodesic distance over all feature rows is used as the scale for the
			// ratio below.
			double maxGeo = double.MinValue;
			foreach (var g in sampleGeoDistance)
				foreach (double v in g)
					if (v > maxGeo)
						maxGeo = v;

			var finalPairs = new List<VertexPair>();
			int maximunValid = 0;
			foreach (var pair in samplePairs)
			{
				// Indices below featurePoints.Length are feature points, because samplePoints
				// starts with them. That makes pair.I a valid row and featurePoints[pair.J] its
				// column vertex.
				if (pair.I < numVrts && pair.J < numVrts)
				{
					double geodist = sampleGeoDistance[pair.I][featurePoints[pair.J]];
					// Pairs with a relative distance under the threshold are dropped. With maxGeo
					// 10 and a threshold of 0.3, a pair 2 apart (0.2) is dropped.
					if ((geodist / maxGeo) < options.Threshold_GeodistRatio)
						continue;

					finalPairs.Add(pair);
					maximunValid++;
				}
			}
			featurePairs = finalPairs.ToArray();

			// featurePairs gets an array copy, while initialFeaturePairs keeps the list that
			// GetCandidatePairs starts from each time.
			initialFeaturePairs = finalPairs;
			GC.Collect();
			Program.OutputText(maximunValid + "  candidate pairs out of  " + (numPoints * (numPoints - 1) / 2), true);
		}

		/// <summary>
		/// For each feature point, computes descriptors for up to 10 of its pairs and keeps the
		/// pair with the highest descriptor symmetry. Those winners replace featurePairs.
		/// </summary>
		void GetTopPairDescriptors()
		{
			int nvts = featurePoints.Length;
			pairDescriptors = new PairwiseDescriptor[nvts, nvts];
			allPairwiseIsolines = new List<Isoline>[nvts, nvts];
			allPairwiseFields = new double[nvts, nvts][];
			var container = new List<VertexPair>[nvts];
			for (int i = 0; i < nvts; i++)
			{
				container[i] = new List<VertexPair>();
			}

			// Each pair is listed under both of its endpoints.
			foreach (var pair in featurePairs)
			{
				int i = pair.I;
				int j = pair.J;
				container[i].Add(pair);
				container[j].Add(pair);
			}

			int K = 10;
			var tobeAdded = new List<VertexPair>();
			foreach(var list in container)
			{
				list.Sort();
				// Only the first 10 entries after the VertexPair sort are evaluated, which bounds
				// the number of harmonic solves per point.
				int count = Math.Min(list.Count, K);
				double symmetry = double.MinValue;
				PairwiseDescriptor bestDesc = null;
				VertexPair topPair = null;

				for(int i=0; i<count; i++)
				{
					var crtp = list[i];
					var desc = ComputePairDescriptor(crtp);
					if (symmetry < desc.symmetry)
					{
						topPair = crtp;
						bestDesc = desc;
						symmetry = desc.symmetry;
					}
				}

				// A pair that wins for both of its points is added twice. A point with no pairs
				// adds nothing.
				if (topPair != null)
				{
					int x = topPair.I;
					int y = topPair.J;
					pairDescriptors[x, y] = bestDesc;
					tobeAdded.Add(topPair);
				}
			}
			featurePairs = tobeAdded.ToArray();

			Program.OutputText("top pairs: " + featurePairs.Length, true);
		}

		/// <summary>
		/// Solves a harmonic field between the two feature vertices and turns its isolines into
		/// radius and entropy sequences. It then builds a descriptor from those sequences, the path
		/// length and vect.
		/// </summary>
		PairwiseDescriptor ComputePairDescriptor(VertexPair pq)
		{
			int i = pq.I;
			int j = pq.J;

			int s0 = featurePoints[i];
			int s1 = featurePoints[j];

			var seed0 = new Set<int>();
			var seed1 = new Set<int>();

			seed0.Add(s0);
			seed1.Add(s1);

			double[] field = null;
			// hasHarmonic chooses between UpdateHarmonic_Cholmod and ComputeHarmonic_Cholmod for
			// the same two seeds.
			if (hasHarmonic)
				field = UpdateHarmonic_Cholmod(seed0, seed1, null);
			else
				field = ComputeHarmonic_Cholmod(seed0, seed1);

			IsolineSegmenter.IsolineSegment[][] isolineSegments = null;
			FindIsolinesFromField(out isolineSegments, field, true);
			var allLines = new List<Isoline>();
			int count = 0;

			// Each isoline is wrapped with a running index in extraction order.
			foreach (var iso in isolineSegments)
			{
				var crt = new Isoline(iso, count++, 0);
				allLines.Add(crt);
			}

			ComputeIsolinesProperties(allLines);
			var radiusSeq = GetIsolineRadiusDistributions(allLines);
			var entropySeq = GetIsolineEntropyDistributions(allLines);
			// The self-symmetry errors of the radius and entropy sequences are summed into one
			// score.
			var radiusError = ComputeSelfSymmetry(radiusSeq);
			var entropyError = ComputeSelfSymmetry(entropySeq);
			var selfsym = entropyError + radiusError;
			int mnum = radiusSeq.Length;

			List<GNode> path;
			Vector3d vect;
			double geoDist = GetPairDistance(i, j, allLines, out path, out vect);

			var pairDesc = new PairwiseDescriptor(allLines, geoDist, selfsym, vect);
			// The field, descriptors and paths are cached only when the algorithm is not
			// IntrinsicSymmetry.
			if (options.Algo != Algorithm.IntrinsicSymmetry)
			{
				allPairwiseFields[i, j] = field;
				pairDescriptors[i, j] = pairDesc;
				pairDescriptors[i, j].pathRadius = radiusSeq;
				pairDescriptors[i, j].pathEntropy = entropySeq;

				var radiusSeq2 = new double[mnum];
				var entropySeq2 = new double[mnum];
				var lines2 = new Isoline[mnum];

				// Stores reversed copies under (j, i). With mnum 4, entry 0 goes to 3 and entry 3
				// to 0.
				for (int l = 0; l < mnum; l++)
				{
					radiusSeq2[mnum - l - 1] = radiusSeq[l];
					entropySeq2[mnum - l - 1] = entropySeq[l];
					lines2[mnum - l - 1] = allLines[l];
				}
				pairDescriptors[j, i] = new PairwiseDescriptor(lines2.ToList(), geoDist, selfsym, vect);
				pairDescriptors[j, i].pathRadius = radiusSeq2;
				pairDescriptors[j, i].pathEntropy = entropySeq2;
				pairWisePathes[i, j] = new PairwisePath(i, j, path);

				// The reversed path goes from j back to i.
				var path2 = new List<GNode>();
				int cnt = path.Count;
				for (int l = 0; l < cnt; l++)
				{
					path2.Add(path[(cnt - 1) - l]);
				}
				pairWisePathes[j, i] = new PairwisePath(j, i, path2);


			}

			return pairDesc;
		}

		/// <summary>
		/// Keeps initial pairs whose two vertices have different labels and that lie at about the
		/// same geodesic distance from every stroke vertex.
		/// </summary>
		void GetCandidatePairs()
		{
			//validation with other strokes
			int numOthers = vertexOnStrokes.Count;
			var geoDist = new double[numOthers][];
			int count = 0;
			foreach (int s in vertexOnStrokes)
			{
				geoDist[count++] = geo.GetGeodesicDistance(s);
			}

			var finalPairs = new List<VertexPair>();
			foreach (var pairs in initialFeaturePairs)
			{
				int i1 = featurePoints[pairs.I];
				int i2 = featurePoints[pairs.J];
				// Both vertices carrying the same vertexIndices label rejects the pair.
				if (vertexIndices[i1] == vertexIndices[i2])
					continue;

				bool isConsistent = true;
				for (int i = 0; i < numOthers; i++)
				{
					double dist1 = geoDist[i][i1];
					double dist2 = geoDist[i][i2];
					// The relative difference is 0 for equal distances. Distances 3 and 5 give 2/8
					// = 0.25, which fails a 0.2 threshold. With no stroke vertices, every pair
					// with different labels passes.
					double symmetry = Math.Abs(dist1 - dist2) / (dist1 + dist2);
					if (symmetry > options.Threshold_SupportingDistance)
					{
						isConsistent = false;
						break;
					}
				}
				if (isConsistent)
				{
						finalPairs.Add(pairs);
				}

			}
			featurePairs = finalPairs.ToArray();
			Program.OutputText("candidate pairs " + featurePairs.Length, true);

		}


		/// <summary>
		/// Normalizes the symmetry of the pairs, keeps the top pairs per point and weights them by
		/// geodesic span. It then builds each pair's bisector through the faces and re-scores pairs
		/// by how many votes their bisector faces collect.
		/// </summary>
		void PairwiseVoting()
		{
			double minVal = double.MaxValue;
			double maxVal = double.MinValue;
			double maxVar = double.MinValue;
			double maxGeo = double.MinValue;
			foreach (var pair in featurePairs)
			{
				int i = pair.I;
				int j = pair.J;
				// Stores each pair's radius variation; maxVar is only printed.
				var radiusPoint = GetIsolineRadiusDistributions(pairDescriptors[i, j].lines);
				var variation = ComputeVariation(radiusPoint);
				
				double geoDist = sampleGeoDistance[i][featurePoints[j]];
				double dist = pairDescriptors[i,j].symmetry;
					

				pairDescriptors[i,j].variation = variation;

				

				if (dist < minVal)
					minVal = dist;
				if (dist > maxVal)
					maxVal = dist;
				if (geoDist > maxGeo)
					maxGeo = geoDist;
				if (variation > maxVar)
					maxVar = variation;

			}
			Program.OutputText("max varition: " + maxVar, true);

			// Min-max normalization to 0 to 1: with min 2 and max 6, a symmetry of 3 becomes 0.25.
			// A near-zero range maps all values to 0.
			double range = maxVal - minVal;
			if (range < 1e-6)
				range = 1;
			foreach (var pair in featurePairs)
			{
				int i = pair.I;
				int j = pair.J;
				double dist = pairDescriptors[i,j].symmetry;
				dist = (dist - minVal) / range;
				pairDescriptors[i,j].symmetry = pair.votes = dist;
			}

			//select the top K symmetry
			int Num = featurePoints.Length;
			var container = new List<VertexPair>[Num];
			for (int i = 0; i < Num; i++)
			{
				container[i] = new List<VertexPair>();
			}

			// visited is reset so a pair shared by two points' lists is added only once below.
			foreach (var pair in featurePairs)
			{
				int i = pair.I;
				int j = pair.J;
				container[i].Add(pair);
				container[j].Add(pair);
				pair.visited = false;
			}

			var tobeAdded = new List<VertexPair>();
			double mean_sym = 0;
			int mean_count = 0;
			foreach (var list in container)
			{
				if (list == null)
					continue;
				list.Sort();
				int count = list.Count;
				if (count > 0)
				{
					mean_sym += list[count - 1].votes;
					mean_count++;
				}
				// Takes the last TopK entries of each sorted list, and the last entry's votes
				// feeds the mean.
				for (int i = 0; i < options.TopK; i++)
				{
					int index = count - 1 - i;
					if (index < 0)
						break;
					if (!list[index].visited)
					{
						list[index].visited = true;
						tobeAdded.Add(list[index]);
					}
				}
			}
			featurePairs = tobeAdded.ToArray();
			mean_sym /= mean_count;

			// Gaussian width from the mean of the best normalized symmetry per point: a mean of
			// 0.5 gives sigma 0.5, so a symmetry of 0.5 keeps exp(-0.5), about 0.61, of its
			// weight. When every best symmetry is 0, so are all of them, and any width keeps their
			// full weight.
			double sigma = 2 * mean_sym * mean_sym;
			if (sigma == 0)
				sigma = 1;
			Program.OutputText("final pairs: " + featurePairs.Length, true);
			Program.OutputText("mean symmetry:  " + mean_sym, true);
			foreach (var pair in featurePairs)
			{
				int i = pair.I;
				int j = pair.J;

				double symmetry = pairDescriptors[i, j].symmetry;	// [0,1]
				double variation = pairDescriptors[i, j].variation;	// [0, +inf] 
				double geoDist = sampleGeoDistance[i][featurePoints[j]]; // [0, +inf]
				double exp = Math.Exp(-symmetry*symmetry / sigma);

				// Geodesic span scaled by a Gaussian of symmetry. A span ratio of 0.8 with
				// symmetry 0.5 and sigma 0.5 gives 0.8*0.61, about 0.49.
				double vote = geoDist / maxGeo * exp;
				// The vote overwrites the descriptor's symmetry, so later reads of symmetry see
				// this vote.
				pairDescriptors[i, j].votes = 
				pairDescriptors[i, j].symmetry = vote;
				pair.votes = vote;
				
			}

			int nFaces = mesh.FaceCount;
			this.faceVotes = new double[nFaces];

			foreach (var pair in featurePairs)
			{
				int i = pair.I;
				int j = pair.J;

				var sampledPath = new List<IsolineSegment>();

				var smoothedPath = pairDescriptors[i, j].lines;
				//from pxi to pxj 
				var fset = new Set<int>();
				// Vertices of the faces crossed by the first isoline, one end of the pair, are the
				// sources for the distance field toward that end.
				foreach(IsolineSegment seg in smoothedPath[0].segments)
				{
					int ii = seg.FaceIndex * 3;
					for(int k=0; k<3; k++)
					{
						fset.Add(mesh.FaceIndex[ii+k]);
					}
				}
				var distToPxi = geo.GetGeodesicDistance(fset.ToArray());

				fset = new Set<int>();
				foreach (IsolineSegment seg in smoothedPath[smoothedPath.Count - 1].segments)
				{
					int ii = seg.FaceIndex * 3;
					for (int k = 0; k < 3; k++)
					{
						fset.Add(mesh.FaceIndex[ii + k]);
					}
				}
				var distToPxj = geo.GetGeodesicDistance(fset.ToArray());

				// A face edge whose endpoints differ in sign of dI - dJ contains a point at equal
				// distance from both ends.
				for (int findex = 0; findex < nFaces; findex++)
				{
					int ii = findex * 3;
					double[] deltaGeo = new double[3];
					for (int k = 0; k < 3; k++)
					{
						deltaGeo[k] = (distToPxi[mesh.FaceIndex[ii + k]] - distToPxj[mesh.FaceIndex[ii + k]]);
					}

					Vector3d inter1=new Vector3d(), inter2=new Vector3d();
					bool hasIntersec = false;
					int interCount = 0;
					for (int k = 0; k < 3; k++)
					{
						int k2 = (k + 1) % 3;
						if (deltaGeo[k] * deltaGeo[k2] < 0)
						{
							hasIntersec = true;
							Vector3d e1 = new Vector3d(mesh.VertexPos, mesh.FaceIndex[ii + k] * 3);
							Vector3d e2 = new Vector3d(mesh.VertexPos, mesh.FaceIndex[ii + k2] * 3);
							double length = (e1 - e2).Length();
							double dist = 0;
							if (deltaGeo[k] < 0)
							{
								dist = (distToPxj[mesh.FaceIndex[ii + k2]] - distToPxi[mesh.FaceIndex[ii + k]]);
							}
							else
								dist = (distToPxi[mesh.FaceIndex[ii + k2]] - distToPxj[mesh.FaceIndex[ii + k]]);

							// With distances taken as linear along the edge, equating both sides
							// gives the fraction s. For a length of 2 and equal end distances,
							// dist is 0 and s is 0.5, the midpoint from e1 toward e2.
							double s = (length + dist) / (2 * length);

							// The first crossing fills inter1 and any later one fills inter2.
							if (interCount == 0)
							{
								interCount++;
								inter1 = e2 * (s) + e1 * (1 - s);
							}
							else
							{
								inter2 = e2 * (s) + e1 * (1 - s);
							}
						}
					}//end of three segments

					if (hasIntersec)
					{
						if (interCount < 1)
							throw new Exception();
						IsolineSegment iseg = new IsolineSegment(findex, inter1, inter2);
						sampledPath.Add(iseg);
					}
				}

				pairDescriptors[i, j].voronioBoundary = new Isoline(sampledPath.ToArray(), 0, 0);
			}

			// Each face on a pair's bisector accumulates that pair's vote.
			foreach (var pair in featurePairs)
			{
				int i = pair.I;
				int j = pair.J;
				var segments = pairDescriptors[i,j].voronioBoundary.segments;
				var votes = pairDescriptors[i,j].symmetry;
				foreach (var seg in segments)
				{
					this.faceVotes[seg.FaceIndex] += votes;
				}

			}
			// A pair is re-scored by summing faceVotes along its bisector, so bisectors shared
			// with other strong pairs rank higher.
			foreach (var pair in featurePairs)
			{
				int i = pair.I;
				int j = pair.J;
				var pdsp = pairDescriptors[i,j];
				var segments = pdsp.voronioBoundary.segments;
				double votes = 0;
				for (int f = 0; f < segments.Length; votes += faceVotes[segments[f++].FaceIndex]) ;

				pair.votes = votes;
			}

			// The final order follows the VertexPair comparison on these summed votes.
			Array.Sort(featurePairs);
		}

		/// <summary>
		/// Returns 0 for negative x and e^x otherwise, so it jumps from 0 to 1 at x = 0.
		/// </summary>
		public double Penalty(double x)
		{
			if (x < 0)
				return 0;
			else
				return Math.Exp(x);
		}

	}



	
}
