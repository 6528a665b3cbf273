/*
 * Splits a mesh into parts along a skeleton built from the paths between feature points
 * (pairWisePathes). The path nodes are pooled, each gets a PCA stability score, and runs of stable
 * nodes become segments. Conflicting segments are thinned out greedily, then each kept segment
 * claims mesh faces by flood fill over face adjacency, walled off by the isolines at segment ends.
 * Leftover face regions become joint segments and small pieces are folded into neighbours. State
 * passes through fields in call order: allpaths, allnodes (with stability and neighbors),
 * allsegments, mergedSegments, finalSegments, with segFaceIndex mapping each face to a region
 * index.
 */
namespace IsolineSegmentation {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;

	using System.Drawing;

	using Tao.OpenGl;

	using MyGeometry;

	using System.ComponentModel;

	using Accord.Statistics.Analysis;

	public partial class IsolineSegmenter : MeshView.IMeshDisplay {
		/* ============================================================ */
		private int[] featurePoints;
		private int crtFPNumber = 0;

		private double avgEdgeDistance;
		private double avgAngleDistance;

		private const double volumeVarConstant = 1;

		#region Show properties

		private bool _displayNodesOnly = false;

		/// <summary>
		/// DrawPath reads this flag to draw only the node points, without the connecting lines.
		/// </summary>
		public bool showNodesOnly {
			get { return _displayNodesOnly; }
			set { _displayNodesOnly = value; }
		}

		private bool _displayPairwisePaths = false;

		public bool showPairwisePaths {
			get { return _displayPairwisePaths; }
			set { _displayPairwisePaths = value; }
		}

		private bool _displayOne2MultiPaths = false;

		public bool showOne2MultiPaths {
			get { return _displayOne2MultiPaths; }
			set { _displayOne2MultiPaths = value; }
		}

		private bool _displaySegments_All = false;

		public bool showSegments_All {
			get { return _displaySegments_All; }
			set { _displaySegments_All = value; }
		}

		private bool _displaySegments_Joint = false;

		public bool showSegments_Joint {
			get { return _displaySegments_Joint; }
			set { _displaySegments_Joint = value; }
		}

		private bool _displaySegments_Merged = false;

		public bool showSegments_Merged {
			get { return _displaySegments_Merged; }
			set { _displaySegments_Merged = value; }
		}

		private bool _displaySegments_Final = false;

		public bool showSegments_Final {
			get { return _displaySegments_Final; }
			set { _displaySegments_Final = value; }
		}

		private bool _displayFinalUnstableNodes = false;

		public bool showFinalUnstableNodes {
			get { return _displayFinalUnstableNodes; }
			set { _displayFinalUnstableNodes = value; }
		}

		#endregion

		private bool _displayFlag9 = false;
		private bool _displayFlag10 = false;
		private bool _displayFlag11 = false;
		private bool _displayFlag12 = false;
		private bool _displayFlag13 = false;
		private bool _displayFlag14 = false;
		private bool _displayFlag15 = false;

		#region diplay functions

		// compute all paths connecting at least two features points
		private void GetAllPaths() {
			// Leaves allpaths as it was when no pairwise paths have been computed.
			if (pairWisePathes == null)
				return;

			allpaths = new List<PairwisePath>();

			int fpNum = featurePoints.Length;
			// Visits each unordered feature-point pair once through the upper triangle (i < j), so
			// 4 feature points give 6 paths.
			for (int i=0; i<fpNum-1; ++i) {
				for (int j=i+1; j<fpNum; ++j) {
					allpaths.Add(pairWisePathes[i, j]);
				}
			}
		}

		// retreive all the nodes in paths
		private void GetAllNodes() {
			if (allpaths == null)
				return;
			allnodes = new List<GNode>();
			// A node object shared by several paths is added once per path, so allnodes can hold
			// the same reference more than once.
			foreach (PairwisePath path in allpaths) {
				allnodes.AddRange(path.points);
			}
		}

		// compute the stablity of each nodes
		// using pca
		private void ComputeNodesStability() {
			foreach (GNode node in allnodes) {
				// Feature-point endpoints (endingPointIndex != -1) are fully stable and get no
				// neighbour list, which is why MergeSegments checks neighbors for null.
				if (node.endingPointIndex != -1) {
					node.stability = 1;
					continue;
				}
				// Neighbours are all other nodes closer than this node's radius; MergeSegments
				// reuses this list to test whether two segments touch.
				node.neighbors = new List<GNode>();
				double r = node.radius;
				Vector3d nodepos = node.pos;
				List<Vector3d> poses = new List<Vector3d>();
				foreach (GNode nd in allnodes) {
					if (node == nd)
						continue;
					if ((nd.pos - nodepos).Length() < r) {
						node.neighbors.Add(nd);
						poses.Add(nd.pos);
					}
				}

				int vertNum = poses.Count;
				// With fewer than two neighbours there is no spread to analyse, so the node gets
				// stability 0 and counts as unstable.
				if (vertNum < 2) {
					node.stability = 0;
					continue;
				}

				double[,] vertCoords = new double[vertNum, 3];
				int temp = 0;
				foreach (Vector3d p in poses) {
					vertCoords[temp, 0] = p.x;
					vertCoords[temp, 1] = p.y;
					vertCoords[temp, 2] = p.z;
					temp++;
				}
				// PCA runs on the centred neighbour positions only; the node's own position is not
				// among them.
				PrincipalComponentAnalysis pcaOpt = new PrincipalComponentAnalysis(vertCoords, PrincipalComponentAnalysis.AnalysisMethod.Center);
				pcaOpt.Compute();

				if (pcaOpt.Components.Count < 3) {
					Program.OutputText(" < 3 principle axies found!", true);
					throw new System.Exception();
				}

				double val1 = pcaOpt.Components[0].EigenValue;
				double val2 = pcaOpt.Components[1].EigenValue;
				double val3 = pcaOpt.Components[2].EigenValue;

				double sum = val1 + val2 + val3;

				// Stability is the largest eigenvalue's share of the total, between 1/3
				// (neighbours spread evenly in 3D) and 1 (neighbours on a line); eigenvalues 8, 1,
				// 1 give 0.8.
				node.stability = Math.Max(val3, Math.Max(val1, val2)) / sum;
			}

			// Starts at 1 because no stability exceeds 1.
			double minVal = 1.0;
			foreach (GNode node in allnodes) {
				double val = node.stability;
				if (val < minVal) {
					minVal = val;
				}
			}
			// Colours map stability onto [0,1] across the range from the minimum to 1: with
			// minimum 0.4 a node at 0.7 gives 0.5, which is not above 0.5, so blue = 127.
			double maxVal = 1 - minVal;
			foreach (GNode node in allnodes) {
				double val = node.stability;
				double temp = val - minVal;
				double curval = temp / maxVal;
				byte red = 0, green = 0, blue = 0;
				if (curval > 0.5) {
					red = (byte)(curval * 255);
				} else {
					blue = (byte)((1.0 - curval) * 255);
				}
				node.color = Color.FromArgb(red, green, blue);
			}
		}

		// retreive all nodes whose stability < threshold
		private void GetUnstableNodes() {
			List<GNode> nodes = new List<GNode>();
			foreach (GNode node in allnodes) {
				// Strictly below the threshold counts as unstable; a node equal to it is stable.
				if (node.stability < options.StabilityThreshold) {
					nodes.Add(node);
				}
			}
			unstableNodes = nodes.ToArray();
		}

		// split paths into segments according to their stability
		// a segment containing less than 2 nodes will be removed
		private void DividsIntoSegments() {
			if (allpaths == null)
				return;

			List<Segment> temp = new List<Segment>();
			foreach (PairwisePath path in allpaths) {
				int n = path.points.Count;
				int i = 0;
				// Each outer pass starts a run at the current node whatever its stability, then
				// extends it with following stable nodes. At the first unstable node it skips the
				// whole unstable stretch, and the next run starts after it. Stabilities 0.9, 0.8,
				// 0.2, 0.1, 0.7, 0.9 with threshold 0.5 give runs [0,1] and [4,5].
				while (i < n) {
					GNode node = path.points[i];
					double sum = 0;
					List<GNode> pointList = new List<GNode>();
					pointList.Add(node);
					sum += node.stability;
					while (++i < n) {
						node = path.points[i];
						// an unstable node
						if (node.stability < options.StabilityThreshold) {
							do {
							} while (++i < n && path.points[i].stability < options.StabilityThreshold);
							break;
						} else {
							pointList.Add(node);
							sum += node.stability;
						}
					}

					// Drops one-node runs, such as a single stable node between two unstable
					// stretches.
					if (pointList.Count < 2)
						continue;

					temp.Add(new Segment(pointList, sum));
				}
			}

			this.allsegments = temp.ToArray();
			// The order comes from Segment's own comparison, and MergeSegments keeps earlier
			// segments first, so this sort sets which segments survive.
			System.Array.Sort<Segment>(this.allsegments);
		}

		// merge segments which are overlapped or adjacent in mesh
		private void MergeSegments() {
			int n = allsegments.Length;
			Program.OutputText("-total segments: " + n, true);

			// Symmetric conflict matrix; flags[i,j] is true when segments i and j share a
			// feature-point end or lie close together.
			bool[,] flags = new bool[n, n];

			for (int i = 0; i < n - 1; ++i) {
				List<GNode> p1 = allsegments[i].points;
				int i_1 = p1[0].endingPointIndex;
				int i_2 = p1[p1.Count - 1].endingPointIndex;
				for (int j = i + 1; j < n; ++j) {
					p1 = allsegments[i].points;
					List<GNode> p2 = allsegments[j].points;
					int j_1 = p2[0].endingPointIndex;
					int j_2 = p2[p2.Count - 1].endingPointIndex;

					// Two segments ending at the same feature point always conflict.
					if (i_1 != -1) {
						if (j_1 == i_1 || j_2 == i_1) {
							flags[j, i] = flags[i, j] = true;
							continue;
						}
					}

					if (i_2 != -1) {
						if (j_1 == i_2 || j_2 == i_2) {
							flags[j, i] = flags[i, j] = true;
							continue;
						}
					}

					// Swaps so that p2 is the shorter node list; the overlap test counts its
					// nodes.
					if (p1.Count < p2.Count) {
						List<GNode> temp = p1;
						p1 = p2;
						p2 = temp;
					}

					bool flag = false;
					// Conflict when at least a third of the shorter segment's nodes (and at least
					// 1) have a neighbour in the longer one; 7 nodes give a threshold of 2.
					int threshold = Math.Max(1, p2.Count / 3);
					int count = 0;
					foreach (GNode node in p2) {
						if (node.neighbors != null) {
							foreach (GNode nd in node.neighbors) {
								if (p1.Contains(nd)) {
									count++;
									break;
								}
							}
						}
						if (count >= threshold) {
							flag = true;
							break;
						}
					}
					flags[j, i] = flags[i, j] = flag;
				}
			}

			// Greedy pick in sorted order: a segment is kept only if it conflicts with none
			// already kept. With only 0–1 conflicting among three segments, 0 and 2 are kept.
			List<int> indices = new List<int>();
			bool[] set = new bool[n];
			for (int i = 0; i < n; ++i) {
				bool flag = false;
				foreach (int idx in indices) {
					int j = idx;
					if (flags[i, j]) {
						flag = true;
						break;
					}
				}
				if (!flag) {
					indices.Add(i);
				}
			}

			int k = indices.Count;
			mergedSegments = new Segment[k];
			for (int i = 0; i < k; ++i) {
				int j = indices[i];
				mergedSegments[i] = allsegments[j];
				int length = mergedSegments[i].points.Count;
				int i_1 = mergedSegments[i].points[0].endingPointIndex;
				int i_2 = mergedSegments[i].points[length - 1].endingPointIndex;
				// Logs each kept segment's index in allsegments with its end feature-point
				// indices.
				Program.OutputText(j + " (" + i_1 + ", " + i_2 + ")  -- ", false);
			}

			Program.OutputText("", true);
			Program.OutputText("- merged segments: " + k, true);
		}

		// compute the mesh regions corresponding to each segments
		private void ComputeSegmentations() {
			int faceNum = mesh.FaceCount;
			// bbs marks barrier faces crossed by end isolines; history marks faces already
			// claimed. Flood fills pass through neither.
			bool[] bbs = new bool[faceNum];
			segFaceIndex = new int[faceNum];
			for (int i = 0; i < faceNum; ++i) segFaceIndex[i] = -1;
			bool[] history = new bool[faceNum];
			int faceRegionIndex = 0;

			Queue<Segment> segQueue = new Queue<Segment>();
			foreach (Segment segment in mergedSegments) {
				segQueue.Enqueue(segment);
			}

			int count = 0;
			while (segQueue.Count > 0) {
				Segment seg = segQueue.Dequeue();
				int points_num = seg.points.Count;
				// Segments with at most 2 nodes are sent to the back so longer ones fill first.
				// count grows with each deferral, and deferring stops once it reaches the
				// remaining queue length, so the loop ends.
				if (points_num <= 2 && segQueue.Count > count) {
					count++;
					segQueue.Enqueue(seg);
					continue;
				}
				// End isolines are marked as barriers and stay marked for every later segment.
				int[] indices = new int[2] { 0, points_num - 1 };
				foreach (int i in indices) {
					GNode node = seg.points[i];
					if (node.isoline != null) {
						foreach (IsolineSegment iseg in node.isoline.segments) {
							bbs[iseg.FaceIndex] = true;
						}
					}
				}
				// The middle node's isoline seeds the fill. With 2 nodes the middle index is the
				// last node, whose isoline faces are barriers, so the seed is taken from a face
				// next to them instead.
				Isoline iso = seg.points[points_num / 2].isoline;
				int start_index = -1;
				if (iso != null) {
					if (points_num > 2) {
						foreach (IsolineSegment iseg in iso.segments) {
							if (bbs[iseg.FaceIndex] == false && history[iseg.FaceIndex] == false) {
								start_index = iseg.FaceIndex;
								break;
							}
						}
					} else {
						if (iso != null) {
							foreach (IsolineSegment iseg in iso.segments) {
								int face_index = iseg.FaceIndex;
								foreach (int i_2 in mesh.AdjFF[face_index]) {
									if (bbs[i_2] == false && history[i_2] == false) {
										start_index = i_2;
										break;
									}
								}
								if (start_index != -1) {
									break;
								}
							}
						}
					}
					if (start_index != -1) {
						// Breadth-first fill over AdjFF through faces that are neither barriers
						// nor claimed.
						Queue<int> queue = new Queue<int>();
						List<int> list = new List<int>();
						queue.Enqueue(start_index);
						list.Add(start_index);
						history[start_index] = true;
						while (queue.Count > 0) {
							int fIdx = queue.Dequeue();
							foreach (int fi2 in mesh.AdjFF[fIdx]) {
								if (history[fi2] == false && bbs[fi2] == false) {
									history[fi2] = true;
									queue.Enqueue(fi2);
									list.Add(fi2);
								}
							}
						}
						seg.faces = list;
					}
				}
				if (seg.faces == null)
					seg.faces = new List<int>();
				// The end isoline faces themselves join the segment unless they already carry a
				// region index.
				foreach (int i in indices) {
					iso = seg.points[i].isoline;
					if (iso != null) {
						foreach (IsolineSegment iseg in iso.segments) {
							start_index = iseg.FaceIndex;
							if (segFaceIndex[start_index] == -1)
								seg.faces.Add(start_index);
						}
					}
				}
				foreach (int idx in seg.faces) {
					segFaceIndex[idx] = faceRegionIndex;
				}
				// Region numbers follow the queue order, including deferrals.
				faceRegionIndex++;
			}

			// the remaining faces belongs joint segments
			jointSegments = new List<Segment>();
			// Each remaining connected component of unclaimed, non-barrier faces becomes a joint
			// segment.
			for (int i = 0; i < faceNum; ++i) {
				if (history[i] || bbs[i])
					continue;
				Queue<int> queue = new Queue<int>();
				List<int> list = new List<int>();
				queue.Enqueue(i);
				list.Add(i);
				history[i] = true;
				while (queue.Count > 0) {
					int temp = queue.Dequeue();
					foreach (int j in mesh.AdjFF[temp]) {
						if (!history[j] && !bbs[j]) {
							history[j] = true;
							queue.Enqueue(j);
							list.Add(j);
						}
					}
				}
				foreach (int face_index in list) {
					segFaceIndex[face_index] = faceRegionIndex;
				}
				faceRegionIndex++;
				Segment seg = new Segment(null, 0);
				seg.faces = list;
				jointSegments.Add(seg);
			}

			// Gives each joint one node at the mean of its faces' DualVertexPos entries, so it can
			// be drawn and linked like a path segment.
			foreach (Segment seg in jointSegments) {
				Vector3d center = new Vector3d(0, 0, 0);
				foreach (int i in seg.faces) {
					Vector3d p = new Vector3d(mesh.DualVertexPos, i * 3);
					center += p;
				}
				center /= seg.faces.Count;
				GNode node = new GNode (null, center, 0);
				seg.points = new List<GNode>();
				seg.points.Add (node);
			}

			// Segments under 5% of totalFaceArea are candidates for absorption.
			double ratio = 0.05;
			int NN = mergedSegments.Length + jointSegments.Count;
			Segment[] segs = new Segment[NN];
			int seg_count = 0;
			foreach (Segment seg in mergedSegments) {
				segs[seg_count++] = seg;
			}
			foreach (Segment seg in jointSegments) {
				segs[seg_count++] = seg;
			}
			// Set here because TryMergeSegment looks up neighbouring segments in finalSegments by
			// segFaceIndex.
			this.finalSegments = segs;

			foreach (Segment seg in segs) {
				double sum = 0;
				foreach (int i in seg.faces) {
					sum += faceAreas[i];
				}
				seg.sumFaceArea = sum;
			}

			Queue<Segment> tempQueue = new Queue<Segment> ();
			foreach (Segment seg in segs) {
				int pointCount = seg.points.Count;
				// Only segments with no feature-point end and at most 3 nodes qualify; one at 3%
				// of the area with 3 interior nodes is queued, one at 6% is not.
				if (seg.points [0].endingPointIndex != -1 || seg.points [pointCount - 1].endingPointIndex != -1 || seg.points.Count > 3) {
					continue;
				}
				double currentRatio = seg.sumFaceArea / totalFaceArea;
				if (currentRatio < ratio)
					tempQueue.Enqueue (seg);
			}
			while (tempQueue.Count > 0) {
				Segment seg = tempQueue.Dequeue ();
				// Skips segments already emptied by an earlier absorption.
				if (seg.faces.Count < 1)
					continue;
				TryMergeSegment (seg);
			}

			List<Segment> finals = new List<Segment>();
			faceRegionIndex = 0;
			// Renumbers regions 0..k-1 over the non-empty segments so that segFaceIndex indexes
			// the compacted finalSegments.
			foreach (Segment seg in segs) {
				if (seg.faces.Count > 0) {
					foreach (int i in seg.faces) {
						segFaceIndex[i] = faceRegionIndex;
					}
					finals.Add(seg);
					faceRegionIndex++;
				}
			}
			finalSegments = finals.ToArray();
			this.segRegionNum = faceRegionIndex;
			GetSegColor();
		}

		/// <summary>
		/// Collects the region indices of faces next to s, minus its own. With more than two
		/// neighbouring regions s is left alone; otherwise it is absorbed into the neighbour with
		/// the largest sumFaceArea.
		/// </summary>
		private void TryMergeSegment(Segment s) {
			Set<int> set = new Set<int>();
			foreach (int f1 in s.faces) {
				foreach (int f2 in mesh.AdjFF[f1]) {
					set.Add(segFaceIndex[f2]);
				}
			}
			set.Remove(segFaceIndex[s.faces[0]]);

			if (set.Count > 2)
				return;

			double tempArea = double.MinValue;
			Segment parentSeg = null;
			foreach (int i in set) {
				if (finalSegments[i].sumFaceArea > tempArea) {
					parentSeg = finalSegments[i];
					tempArea = finalSegments[i].sumFaceArea;
				}
			}

			if (parentSeg != null) {
				// The parent's region index is read from its first face.
				int parentIdx = segFaceIndex[parentSeg.faces[0]];
				foreach (int i in s.faces) {
					segFaceIndex[i] = parentIdx;
				}

				parentSeg.faces.AddRange(s.faces);

				// Joins the two node lists at their closest pair of ends. For example, if the two
				// start nodes are closest (d1), s's nodes are reversed and the parent's are
				// appended, so the two starts meet.
				if (s.points.Count >= 2) {
					List<GNode> selfPoints = s.points;
					List<GNode> parentPoints = parentSeg.points;
					List<GNode> list = new List<GNode>();
					double d1 = (selfPoints[0].pos - parentPoints[0].pos).Length();
					double d2 = (selfPoints[selfPoints.Count - 1].pos - parentPoints[0].pos).Length();
					double d3 = (selfPoints[0].pos - parentPoints[parentPoints.Count - 1].pos).Length();
					double d4 = (selfPoints[selfPoints.Count - 1].pos - parentPoints[parentPoints.Count - 1].pos).Length();

					if (d1 <= d2 && d1 < Math.Min(d3, d4)) {
						selfPoints.Reverse();
						selfPoints.AddRange(parentPoints);
						list = selfPoints;
					} else if (d2 < d1 && d2 < Math.Min(d3, d4)) {
						selfPoints.AddRange(parentPoints);
						list = selfPoints;
					} else if (d3 <= d4 && d3 < Math.Min(d2, d1)) {
						parentPoints.AddRange(selfPoints);
						list = parentPoints;
					} else {
						parentPoints.Reverse();
						selfPoints.AddRange(parentPoints);
						list = selfPoints;
					}

					parentSeg.points = list;
				}
				// Empties s so that later passes skip it on faces.Count.
				s.points = null;
				s.faces.Clear();
			}
		}

		/// <summary>
		/// For each non-empty joint, finds its neighbouring regions. With fewer than 3 it takes
		/// over their faces. Its centre node is then added to the nearer end of each neighbour's
		/// path, linking the skeleton branches through the joint; bArray marks those neighbours.
		/// </summary>
		private void CompleteSkeleton() {
			int sn = finalSegments.Length;
			bool[] bArray = new bool[sn];

			foreach (Segment seg in jointSegments) {
				if (seg.faces.Count == 0)
					continue;

				Set<int> set = new Set<int>();
				foreach (int f1 in seg.faces) {
					foreach (int f2 in mesh.AdjFF[f1]) {
						set.Add(segFaceIndex[f2]);
					}
				}
				set.Remove(segFaceIndex[seg.faces[0]]);

				if (set.Count < 3) {
					int parentIdx = segFaceIndex[seg.faces[0]];
					foreach (int i in set) {
						Segment segment = finalSegments[i];
						foreach (int face in segment.faces) {
							segFaceIndex[face] = parentIdx;
						}
						seg.faces.AddRange(segment.faces);
						segment.faces.Clear();
					}
				}

				// The single centre node made for joints in ComputeSegmentations.
				GNode node = seg.points[0];
				foreach (int idx in set) {
					bArray[idx] = true;
					Segment s2 = finalSegments[idx];
					List<GNode> pathList = s2.points;
					double d1 = (pathList[0].pos - node.pos).Length();
					double d2 = (pathList[pathList.Count - 1].pos - node.pos).Length();
					if (d1 < d2) {
						pathList.Insert(0, node);
					} else {
						pathList.Insert(pathList.Count, node);
					}
				}
			}

			// Segments not touching any joint, and not joints themselves, may still be absorbed
			// into a neighbour.
			for (int i = 0; i < sn; ++i) {
				Segment seg = finalSegments[i];
				if (bArray[i]) {
					continue;
				}
				if (jointSegments.Contains(seg)) {
					continue;
				}
				this.TryMergeSegment(seg);
			}

			GetSegColor();

			// Rebuilds every faces list from segFaceIndex, so each face ends up in the segment its
			// region index names.
			foreach (Segment seg in finalSegments) {
				seg.faces.Clear();
			}

			for (int i = 0; i < mesh.FaceCount; ++i) {
				int idx = segFaceIndex[i];
				finalSegments[idx].faces.Add(i);
			}

			SegmentationStyle = ShowSegmentationStyle.By_Face;
		}

		// merge all nodes which were closed
		// to find parallel structures
		private void MergeUnstableNodes() {
			if (unstableNodes == null)
				return;

			// Sorts with GNode's own comparison, which sets which node seeds each cluster.
			Array.Sort<GNode>(this.unstableNodes);
			List<GNode> list = new List<GNode>();
			foreach (GNode node in unstableNodes) {
				bool flag = false;
				foreach (GNode nd in list) {
					double d = (node.pos - nd.pos).Length();
					// A node joins the first cluster within either radius. The radius becomes (d +
					// r1 + r2)/2, so radii 1 and 1 at d = 0.5 give 1.25.
					if (d < node.radius || d < nd.radius) {
						nd.radius = (d + node.radius + nd.radius) / 2;
						// Running mean: the left operand reads the old count and the denominator
						// the incremented one, so a cluster of one at A absorbing B moves to
						// (A+B)/2.
						nd.pos = (nd.mergeCount * nd.pos + node.pos) / (++nd.mergeCount);
						flag = true;
						break;
					}
				}
				if (!flag) {
					// Clusters are new GNode objects, so the unstable nodes keep their positions.
					GNode newnode = new GNode(node.isoline, node.pos, node.radius);
					newnode.mergeCount = 1;
					list.Add(newnode);
				}
			}
			this.finalUnstableNodes = list.ToArray();
		}

		private void DrawPairwisePaths() {
			if (pairWisePathes == null)
				return;
			int n = featurePoints.Length;
			for (int i = 0; i < n - 1; ++i) {
				for (int j=i+1; j < n; ++j) {
					if (pairWisePathes [i, j] != null) {						
						List<GNode> path = pairWisePathes[i, j].points;
						DrawPath(path);
					}
				}
			}
		}

		private void DrawAllSegments() {
			if (allsegments == null)
				return;
			foreach (Segment seg in allsegments) {
				DrawPath(seg.points);
			}
		}

		private void DrawJointSegments() {
			if (jointSegments == null)
				return;
			foreach (Segment seg in jointSegments) {
				DrawPath(seg.points);
			}
		}

		private void DrawMergedSegments() {
			if (mergedSegments == null)
				return;
			foreach (Segment seg in mergedSegments) {
				DrawPath(seg.points);
			}
		}

		private void DrawFinalSegments() {
			if (finalSegments == null)
				return;
			foreach (Segment seg in finalSegments) {
				DrawPath(seg.points);
			}
		}

		private void DrawPath(List<GNode> path) {
			if (path == null)
				return;

			#region draw nodes and paths

			// Draws nodes as 10-pixel points in their stability colours.
			Gl.glPointSize(10);
			Gl.glBegin(Gl.GL_POINTS);
			foreach (GNode node in path) {
				Color c = node.color;
				Gl.glColor3ub(c.R, c.G, c.B);
				Vector3d p = node.pos;
				Gl.glVertex3d(p.x, p.y, p.z);
			}
			Gl.glEnd();
			Gl.glPointSize(1); // default point size

			if (showNodesOnly) // if show nodes only
				return;


			// Joins consecutive nodes with fixed green line segments.
			Gl.glColor3ub(0, 128, 64);
			Gl.glBegin(Gl.GL_LINES);
			int m = path.Count;
			for (int i = 0; i < m - 1; ++i) {
				Vector3d p = path[i].pos;
				Vector3d q = path[i + 1].pos;
				Gl.glVertex3d(p.x, p.y, p.z);
				Gl.glVertex3d(q.x, q.y, q.z);
			}
			Gl.glEnd();

			#endregion
		}

		private void DrawFinalUnstbleNodes() {
			if (finalUnstableNodes == null)
				return;
			// Draws cluster centres as blue points, without lines.
			Gl.glPointSize(10);
			Gl.glColor3ub(0, 0, 220);
			Gl.glBegin(Gl.GL_POINTS);
			foreach (GNode node in finalUnstableNodes) {
				Vector3d p = node.pos;
				Gl.glVertex3d(p.x, p.y, p.z);
			}
			Gl.glEnd();
			Gl.glPointSize(1);
		}

		private void GetSDF() {
			faceSDF = mesh.faceSDF;
			this.NormalizeData(faceSDF);

			if (faceSDF == null)
				return;

			// Each vertex SDF is the mean of its adjacent faces' normalized values; faces at 0.2,
			// 0.4 and 0.6 give 0.4.
			int vertNum = mesh.VertexCount;
			vertexSDF = new double[vertNum];
			for (int i=0; i<vertNum; ++i) {
				double value = 0;
				foreach (int j in mesh.AdjVF[i]) {
					value += faceSDF[j];
				}
				vertexSDF[i] = value / mesh.AdjVF[i].Length;
			}
		}

		#endregion

		/* ============================================================ */
		private void InitGeoMesh() {
			if (geo == null) {
				// Built once and reused on later calls.
				this.geo = new PritaroGeodesic(mesh, options.GeodesicSubdivisionLevel);
			}
		}

		/// <summary>
		/// Dijkstra on the dual graph, where faces are nodes and edges between adjacent faces are
		/// weighted by the distance between their DualVertexPos entries. It grows from t and stops
		/// once every neighbour of s has been expanded, since s's distance is then final.
		/// </summary>
		private List<int> GetDualPath(int s, int t) {

			int dualVN = mesh.FaceCount;

			Node[] nodes = new Node[dualVN];
			PriorityQueue queue = new PriorityQueue();

			nodes[t] = new Node(t);
			nodes[t].Distance = 0;
			bool[] flags = new bool[dualVN];

			queue.Insert(nodes[t]);
			flags[t] = true;

			int temp = 0;

			while (!queue.IsEmpty()) {
				Node f = (Node)queue.DeleteMin();
				Vector3d p = new Vector3d(mesh.DualVertexPos, f.Index * 3);
				foreach (int i in mesh.AdjFF[f.Index]) {
					Vector3d q = new Vector3d(mesh.DualVertexPos, i * 3);
					double distance = (p - q).Length() + f.Distance;
					if (i == s) {
						temp++;
					}

					if (nodes[i] == null)
						nodes[i] = new Node(i);
					if (distance < nodes[i].Distance) {
						nodes[i].Distance = distance;
						nodes[i].parent = nodes[f.Index];
						if (flags[i])
							queue.Update(nodes[i]);
						else {
							queue.Insert(nodes[i]);
							flags[i] = true;
						}
					}
				}
				// temp counts how many expanded faces had s as a neighbour.
				if (temp == mesh.AdjFF[s].Length) {
					break;
				}
			}

			// t must have no parent so the backward walk stops before it.
			nodes[t].parent = null; // root reset
			List<int> list = new List<int>();
			// Follows parents from s's parent toward t, leaving out both ends: for s-a-b-t it
			// returns [a, b].
			Node node = nodes[s].parent;
			while (node.parent != null) {
				list.Add(node.Index);
				node = node.parent;
			}
			return list;
		}

		/// <summary>
		/// Computes geodesic distances from every vertex of front1 and front2. Each vertex is
		/// labelled 1 when its mean distance to front1 exceeds its mean distance to front2, that is
		/// when it is nearer front2; ties give 0. Means 3.0 and 2.0 give 1.
		/// </summary>
		private void FrontsPropagation() {
			int idx = 0;
			frontsGeodistances1 = new double[front1.Count][];
			foreach (int i in front1) {
				frontsGeodistances1[idx++] = this.geo.GetGeodesicDistance(i);
			}

			frontsGeodistances2 = new double[front2.Count][];
			idx = 0;
			foreach (int i in front2) {
				frontsGeodistances2[idx++] = this.geo.GetGeodesicDistance(i);
			}

			vertexIndices = new byte[mesh.VertexCount];
			for (int i = 0; i < mesh.VertexCount; ++i) {
				double avgValue1 = 0;
				int front_count = front1.Count;
				for (int j = 0; j < front_count; ++j) {
					avgValue1 += frontsGeodistances1[j][i];
				}
				avgValue1 /= front_count;

				double avgValue2 = 0;
				front_count = front2.Count;
				for (int j = 0; j < front_count; ++j) {
					avgValue2 += frontsGeodistances2[j][i];
				}
				avgValue2 /= front_count;

				vertexIndices[i] = (avgValue1 > avgValue2 ? (byte)1 : (byte)0);
			}
		}		
	}
}
