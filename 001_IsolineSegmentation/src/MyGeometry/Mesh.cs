/*
 * Loads a triangle mesh from OBJ or OFF text into flat arrays, splitting polygons into fans, then
 * optionally centres and scales it. From the positions it derives adjacency lists, face and vertex
 * normals, and face centroids. Transform moves every vertex and recomputes the derived geometry,
 * but keeps the adjacency, which depends only on the face indices. The shape diameter function is
 * computed lazily by casting rays from face centroids through a bounding volume tree that is built
 * on the first cast; Transform discards both the tree and the cached values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MyGeometry
{
    /// <summary>
    /// A triangle mesh held in flat arrays (3 doubles per vertex or face, 3 indices per face),
    /// read from Wavefront OBJ or OFF text. The arrays are the live ones: callers pin them and
    /// hand them to OpenGL.
    /// </summary>
    public class Mesh
    {
        /// <summary>
        /// Set in Initialize from the array lengths.
        /// </summary>
        private int vertexCount;
        private int faceCount;
        private double[] vertexPos;
        private double[] vertexNormal;
        private double[] faceNormal;
        /// <summary>
        /// Face centroids, 3 doubles per face, in face order.
        /// </summary>
        private double[] dualVertexPos;
        /// <summary>
        /// Three 0-based vertex indices per face.
        /// </summary>
        private int[] faceIndex;
        /// <summary>
        /// One byte per vertex, all 0 after loading.
        /// </summary>
        private byte[] flag;
        private int[][] adjVV;
        private int[][] adjVF;
        private int[][] adjFF;
        /// <summary>
        /// Cached per-face SDF; it stays null until faceSDF is read and is reset by Transform.
        /// </summary>
        private double[] sdf = null;

        /// <summary>
        /// Corners of the bounding box, recomputed after normalization and after Transform.
        /// </summary>
        public Vector3d maxCoord;
        public Vector3d minCoord;

        public int VertexCount { get { return vertexCount; } }
        public int FaceCount { get { return faceCount; } }
        public double[] VertexPos { get { return vertexPos; } }
        public double[] VertexNormal { get { return vertexNormal; } }
        public double[] FaceNormal { get { return faceNormal; } }
        public double[] DualVertexPos { get { return dualVertexPos; } }
        public int[] FaceIndex { get { return faceIndex; } }
        public byte[] Flag { get { return flag; } }
        public int[][] AdjVV { get { return adjVV; } }
        public int[][] AdjVF { get { return adjVF; } }
        /// <summary>For each face, the faces that share one of its edges.</summary>
        public int[][] AdjFF { get { return adjFF; } }

        /// <summary>
        /// Reads a mesh in the format the suffix names ("obj" or "off", any case), then centres it
        /// and scales it into the unit box, the space the view's camera shows.
        /// </summary>
        public Mesh(StreamReader sr, string suffix)
        {
            // Any suffix other than "off" is read as OBJ.
            if (suffix.ToLower() == "off")
                ReadOff(sr);
            else
                ReadObj(sr);
            // This constructor always normalizes.
            Initialize(true);
        }

        /// <summary>Reads an OBJ mesh; with normalize false its coordinates stay as in the file.</summary>
        public Mesh(StreamReader sr, bool normalize)
        {
            ReadObj(sr);
            Initialize(normalize);
        }

        private static double Parse(string s)
        {
            // The invariant culture makes "0.5" parse with a dot whatever the system locale.
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        private void ReadObj(StreamReader sr)
        {
            List<double> pos = new List<double>();
            List<int> faces = new List<int>();
            char[] delimiters = { ' ', '\t' };
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                string[] tokens = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines are skipped, and lines other than "v" and "f" (normals, texture
                // coordinates, comments) are ignored.
                if (tokens.Length == 0) continue;
                if (tokens[0] == "v")
                {
                    // Only three coordinates per vertex are read; any further token on the line is
                    // ignored.
                    for (int i = 1; i <= 3; i++)
                        pos.Add(Parse(tokens[i]));
                }
                else if (tokens[0] == "f")
                {
                    // A polygon is split into a fan; "v/vt/vn" keeps the vertex index, and a
                    // negative index counts back from the last vertex read.
                    int[] idx = new int[tokens.Length - 1];
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        int v = int.Parse(tokens[i].Split('/')[0]);
                        // OBJ indices are 1-based. Example: after 10 vertices, "-1" gives 10 +
                        // (-1) = 9 (the last vertex), and "3" gives 2.
                        idx[i - 1] = v < 0 ? pos.Count / 3 + v : v - 1;
                    }
                    // Fan split: "f 1 2 3 4" gives triangles (0, 1, 2) and (0, 2, 3); a face with
                    // fewer than three indices adds nothing.
                    for (int i = 1; i + 1 < idx.Length; i++)
                    {
                        faces.Add(idx[0]); faces.Add(idx[i]); faces.Add(idx[i + 1]);
                    }
                }
            }
            vertexPos = pos.ToArray();
            faceIndex = faces.ToArray();
        }

        private void ReadOff(StreamReader sr)
        {
            List<string> tokens = new List<string>();
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                // Text after '#' is a comment and is dropped.
                int comment = line.IndexOf('#');
                if (comment >= 0) line = line.Substring(0, comment);
                // All tokens are pooled into one list, so how the OFF data is spread over lines
                // does not matter.
                tokens.AddRange(line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            int t = 0;
            // The "OFF" keyword is optional and matched in any case.
            if (tokens[t].ToUpper() == "OFF") t++;
            int nv = int.Parse(tokens[t++]);
            int nf = int.Parse(tokens[t++]);
            t++; // edge count
            vertexPos = new double[nv * 3];
            for (int i = 0; i < nv * 3; i++)
                vertexPos[i] = Parse(tokens[t++]);
            List<int> faces = new List<int>();
            for (int i = 0; i < nf; i++)
            {
                int n = int.Parse(tokens[t++]);
                int[] idx = new int[n];
                for (int j = 0; j < n; j++)
                    idx[j] = int.Parse(tokens[t++]);
                for (int j = 1; j + 1 < n; j++)
                {
                    faces.Add(idx[0]); faces.Add(idx[j]); faces.Add(idx[j + 1]);
                }
            }
            faceIndex = faces.ToArray();
        }

        private void Initialize(bool normalize)
        {
            vertexCount = vertexPos.Length / 3;
            faceCount = faceIndex.Length / 3;
            flag = new byte[vertexCount];
            ComputeBoundingBox();
            // Centring and dividing by the largest extent put the longest side in [-0.5, 0.5].
            // Example: a box with x in [0, 4] and y in [0, 2] has centre (2, 1) and scale 4,
            // giving x in [-0.5, 0.5] and y in [-0.25, 0.25].
            if (normalize && vertexCount > 0)
            {
                Vector3d center = (maxCoord + minCoord) / 2;
                Vector3d d = maxCoord - minCoord;
                double scale = Math.Max(d.x, Math.Max(d.y, d.z));
                // If all vertices coincide the extent is zero; a scale of 1 keeps the division
                // finite.
                if (scale == 0) scale = 1;
                for (int i = 0; i < vertexCount * 3; i++)
                    vertexPos[i] = (vertexPos[i] - center[i % 3]) / scale;
                ComputeBoundingBox();
            }
            // Normals, centroids and adjacency come after normalization, so the geometric ones
            // read the final positions.
            BuildAdjacency();
            ComputeFaceNormals();
            ComputeVertexNormals();
            ComputeDualPositions();
        }

        private void ComputeBoundingBox()
        {
            // Starting from the extreme values lets the first vertex set both corners; with no
            // vertices the box stays inverted.
            maxCoord = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            minCoord = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            for (int i = 0; i < vertexCount; i++)
            {
                Vector3d p = new Vector3d(vertexPos, i * 3);
                maxCoord = Vector3d.Max(maxCoord, p);
                minCoord = Vector3d.Min(minCoord, p);
            }
        }

        private void BuildAdjacency()
        {
            List<int>[] vv = new List<int>[vertexCount];
            List<int>[] vf = new List<int>[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                vv[i] = new List<int>();
                vf[i] = new List<int>();
            }
            Dictionary<long, List<int>> edgeFaces = new Dictionary<long, List<int>>();
            for (int f = 0; f < faceCount; f++)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = faceIndex[f * 3 + k], b = faceIndex[f * 3 + (k + 1) % 3];
                    // A face is added once per corner, so vf[a] lists each face around a once
                    // unless that face repeats a vertex.
                    vf[a].Add(f);
                    // Neighbours are recorded in both directions, so an edge seen by only one face
                    // still links both ends; Contains keeps each neighbour listed once.
                    if (!vv[a].Contains(b)) vv[a].Add(b);
                    if (!vv[b].Contains(a)) vv[b].Add(a);
                    // The key is unique per undirected edge because the larger index is below
                    // vertexCount. Example: with vertexCount 100, edge (7, 3) or (3, 7) gives 3 *
                    // 100 + 7 = 307.
                    long key = (long)Math.Min(a, b) * vertexCount + Math.Max(a, b);
                    List<int> list;
                    if (!edgeFaces.TryGetValue(key, out list))
                        edgeFaces[key] = list = new List<int>();
                    list.Add(f);
                }
            }
            adjVV = new int[vertexCount][];
            adjVF = new int[vertexCount][];
            for (int i = 0; i < vertexCount; i++)
            {
                adjVV[i] = vv[i].ToArray();
                adjVF[i] = vf[i].ToArray();
            }
            adjFF = new int[faceCount][];
            for (int f = 0; f < faceCount; f++)
            {
                List<int> ff = new List<int>();
                for (int k = 0; k < 3; k++)
                {
                    int a = faceIndex[f * 3 + k], b = faceIndex[f * 3 + (k + 1) % 3];
                    // Every edge of f was registered in the first pass, so the lookup always finds
                    // a list, and f itself is skipped in it.
                    foreach (int g in edgeFaces[(long)Math.Min(a, b) * vertexCount + Math.Max(a, b)])
                        if (g != f && !ff.Contains(g)) ff.Add(g);
                }
                adjFF[f] = ff.ToArray();
            }
        }

        private Vector3d Corner(int f, int k)
        {
            // Position of corner k (0 to 2) of face f.
            return new Vector3d(vertexPos, faceIndex[f * 3 + k] * 3);
        }

        private void ComputeFaceNormals()
        {
            faceNormal = new double[faceCount * 3];
            for (int f = 0; f < faceCount; f++)
            {
                // The normal comes from the cross product of two edges, so its side follows the
                // corner order. A degenerate face (len 0) keeps the zero vector.
                Vector3d n = (Corner(f, 1) - Corner(f, 0)).Cross(Corner(f, 2) - Corner(f, 0));
                double len = n.Length();
                if (len > 0) n = n / len;
                faceNormal[f * 3] = n.x; faceNormal[f * 3 + 1] = n.y; faceNormal[f * 3 + 2] = n.z;
            }
        }

        /// <summary>Vertex normals: the area-weighted mean of the normals of the faces around.</summary>
        private void ComputeVertexNormals()
        {
            vertexNormal = new double[vertexCount * 3];
            for (int f = 0; f < faceCount; f++)
            {
                // The cross product is left unnormalized; its length is twice the face area, which
                // weights each face's share.
                Vector3d n = (Corner(f, 1) - Corner(f, 0)).Cross(Corner(f, 2) - Corner(f, 0));
                for (int k = 0; k < 3; k++)
                {
                    int v = faceIndex[f * 3 + k];
                    vertexNormal[v * 3] += n.x; vertexNormal[v * 3 + 1] += n.y; vertexNormal[v * 3 + 2] += n.z;
                }
            }
            for (int i = 0; i < vertexCount; i++)
            {
                Vector3d n = new Vector3d(vertexNormal, i * 3);
                double len = n.Length();
                // A vertex with no faces keeps a zero normal.
                if (len > 0) n = n / len;
                vertexNormal[i * 3] = n.x; vertexNormal[i * 3 + 1] = n.y; vertexNormal[i * 3 + 2] = n.z;
            }
        }

        /// <summary>The dual vertex of a face is its centroid.</summary>
        private void ComputeDualPositions()
        {
            dualVertexPos = new double[faceCount * 3];
            for (int f = 0; f < faceCount; f++)
            {
                Vector3d c = (Corner(f, 0) + Corner(f, 1) + Corner(f, 2)) / 3;
                dualVertexPos[f * 3] = c.x; dualVertexPos[f * 3 + 1] = c.y; dualVertexPos[f * 3 + 2] = c.z;
            }
        }

        public double ComputeFaceArea(int f)
        {
            // Half the length of the edge cross product.
            return (Corner(f, 1) - Corner(f, 0)).Cross(Corner(f, 2) - Corner(f, 0)).Length() / 2;
        }

        /// <summary>Applies an affine transformation to every vertex, then updates normals and centroids.</summary>
        public void Transform(Matrix4d m)
        {
            for (int i = 0; i < vertexCount; i++)
            {
                // Each position is lifted to w = 1 so the matrix's translation column applies.
                Vector3d p = (m * new Vector4d(new Vector3d(vertexPos, i * 3), 1)).XYZ();
                vertexPos[i * 3] = p.x; vertexPos[i * 3 + 1] = p.y; vertexPos[i * 3 + 2] = p.z;
            }
            ComputeBoundingBox();
            ComputeFaceNormals();
            ComputeVertexNormals();
            ComputeDualPositions();
            // The SDF values and the ray tree were built from the old positions, so they are
            // cleared and rebuilt on next use.
            sdf = null;
            faceOrder = null;
        }

        /// <summary>
        /// Numbers the connected groups of flagged vertices 1, 2, 3, ... in Flag, so that each
        /// group of a selection gets a colour of its own; unflagged vertices stay 0.
        /// </summary>
        public void GroupingFlags()
        {
            // Group numbers go into a separate array, so during the fill any nonzero flag only
            // marks membership.
            byte[] group = new byte[vertexCount];
            byte count = 0;
            Stack<int> stack = new Stack<int>();
            for (int i = 0; i < vertexCount; i++)
            {
                if (flag[i] == 0 || group[i] != 0) continue;
                count++;
                // The byte wraps after 255 groups. Skipping 0 keeps later groups marked, though
                // they then reuse earlier numbers.
                if (count == 0) count = 1;
                group[i] = count;
                // Depth-first flood fill along AdjVV, passing only through flagged vertices.
                stack.Push(i);
                while (stack.Count > 0)
                {
                    int v = stack.Pop();
                    foreach (int w in adjVV[v])
                        if (flag[w] != 0 && group[w] == 0)
                        {
                            group[w] = count;
                            stack.Push(w);
                        }
                }
            }
            // Overwrites the flags; unflagged vertices were never assigned, so they stay 0.
            Array.Copy(group, flag, vertexCount);
        }

        /// <summary>
        /// The shape diameter function of each face: the robust mean length of rays cast from the
        /// face centroid into the mesh, within a 60 degree cone around the inward normal. Computed
        /// on first use.
        /// </summary>
        public double[] faceSDF
        {
            get
            {
                if (sdf == null) sdf = ComputeSDF();
                return sdf;
            }
        }

        private double[] ComputeSDF()
        {
            // Each face casts 1 + 3 * 8 = 25 rays.
            const int rings = 3, raysPerRing = 8;
            double[] result = new double[faceCount];
            double diag = (maxCoord - minCoord).Length();
            for (int f = 0; f < faceCount; f++)
            {
                // Negating the stored face normal aims the central ray to the other side of the
                // face from where that normal points.
                Vector3d n = -new Vector3d(faceNormal, f * 3);
                Vector3d origin = new Vector3d(dualVertexPos, f * 3);
                // u is perpendicular to n. The x axis is crossed unless n lies nearly along it, in
                // which case y is used, avoiding a near-zero cross product; w completes the frame.
                Vector3d u = Math.Abs(n.x) < 0.9 ? new Vector3d(1, 0, 0).Cross(n).Normalize() : new Vector3d(0, 1, 0).Cross(n).Normalize();
                Vector3d w = n.Cross(u);
                List<double> lengths = new List<double>();
                double t = RayHit(origin, n, f);
                if (t > 0) lengths.Add(t);
                for (int r = 1; r <= rings; r++)
                {
                    // Rings at 20, 40 and 60 degrees from n.
                    double theta = Math.PI / 3 * r / rings;
                    for (int k = 0; k < raysPerRing; k++)
                    {
                        double phi = 2 * Math.PI * k / raysPerRing;
                        // A direction on a cone of half-angle theta around n, with phi stepping 45
                        // degrees.
                        Vector3d dir = n * Math.Cos(theta) + (u * Math.Cos(phi) + w * Math.Sin(phi)) * Math.Sin(theta);
                        t = RayHit(origin, dir, f);
                        if (t > 0) lengths.Add(t);
                    }
                }
                if (lengths.Count == 0)
                {
                    // When no ray hits anything, the bounding box diagonal is used instead.
                    result[f] = diag;
                    continue;
                }
                // Keeps the lengths within one standard deviation of the median.
                lengths.Sort();
                // For an even count this is the upper median. Example: lengths {1, 1, 1, 5} give
                // median 1, mean 2 and population sd √3 ≈ 1.73, so 5 is dropped and the result is
                // 1.
                double median = lengths[lengths.Count / 2];
                double mean = 0, var = 0;
                foreach (double l in lengths) mean += l;
                mean /= lengths.Count;
                foreach (double l in lengths) var += (l - mean) * (l - mean);
                double sd = Math.Sqrt(var / lengths.Count);
                double sum = 0;
                int cnt = 0;
                foreach (double l in lengths)
                    if (Math.Abs(l - median) <= sd) { sum += l; cnt++; }
                result[f] = cnt > 0 ? sum / cnt : median;
            }
            return result;
        }

        // A bounding volume tree over the faces, built on the first ray cast: node k has the box
        // boxMin[k]..boxMax[k] and either two children or a range of the face order.
        private List<Vector3d> boxMin, boxMax;
        /// <summary>
        /// Parallel lists indexed by node number; -1 in nodeLeft marks a leaf.
        /// </summary>
        private List<int> nodeLeft, nodeRight, nodeStart, nodeCount;
        /// <summary>
        /// A permutation of face indices whose contiguous ranges belong to leaves; null means the
        /// tree is not built.
        /// </summary>
        private int[] faceOrder;

        /// <summary>
        /// Builds the node for faceOrder[start .. start + count) and returns its index; the root is
        /// created first, so it is node 0.
        /// </summary>
        private int BuildTree(int start, int count)
        {
            Vector3d lo = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            Vector3d hi = -lo;
            // The box encloses every corner of the faces in the range.
            for (int i = start; i < start + count; i++)
                for (int k = 0; k < 3; k++)
                {
                    lo = Vector3d.Min(lo, Corner(faceOrder[i], k));
                    hi = Vector3d.Max(hi, Corner(faceOrder[i], k));
                }
            int node = boxMin.Count;
            boxMin.Add(lo); boxMax.Add(hi);
            nodeLeft.Add(-1); nodeRight.Add(-1); nodeStart.Add(start); nodeCount.Add(count);
            // Ranges of up to 4 faces stay leaves.
            if (count > 4)
            {
                Vector3d d = hi - lo;
                // Picks the longest side of the box.
                int axis = d.x > d.y ? (d.x > d.z ? 0 : 2) : (d.y > d.z ? 1 : 2);
                // Sorting the range by centroid coordinate and splitting at count / 2 gives halves
                // that differ by at most one; for example, 9 faces split into 4 and 5.
                Array.Sort(faceOrder, start, count, Comparer<int>.Create((a, b) => dualVertexPos[a * 3 + axis].CompareTo(dualVertexPos[b * 3 + axis])));
                int half = count / 2;
                int left = BuildTree(start, half);
                int right = BuildTree(start + half, count - half);
                // The children are linked after recursion, because their indices are known only
                // then.
                nodeLeft[node] = left; nodeRight[node] = right;
            }
            return node;
        }

        /// <summary>Distance along the ray to the nearest other face it hits, or -1.</summary>
        private double RayHit(Vector3d o, Vector3d d, int skip)
        {
            // The tree is built lazily on the first ray; Transform clears faceOrder to force a
            // rebuild.
            if (faceOrder == null)
            {
                boxMin = new List<Vector3d>(); boxMax = new List<Vector3d>();
                nodeLeft = new List<int>(); nodeRight = new List<int>(); nodeStart = new List<int>(); nodeCount = new List<int>();
                faceOrder = new int[faceCount];
                for (int f = 0; f < faceCount; f++) faceOrder[f] = f;
                BuildTree(0, faceCount);
            }
            double best = double.MaxValue;
            Stack<int> stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                int node = stack.Pop();
                // slab test of the ray against the node's box, up to the best hit so far
                double tmin = 0, tmax = best;
                for (int k = 0; k < 3 && tmin <= tmax; k++)
                {
                    // When d[k] is 0 these divisions are not used; the branch below handles that
                    // axis instead.
                    double t1 = (boxMin[node][k] - o[k]) / d[k], t2 = (boxMax[node][k] - o[k]) / d[k];
                    if (d[k] == 0)
                    {
                        // A ray parallel to this slab but outside it misses; tmin = MaxValue
                        // forces tmin > tmax.
                        if (o[k] < boxMin[node][k] || o[k] > boxMax[node][k]) tmin = double.MaxValue;
                        continue;
                    }
                    tmin = Math.Max(tmin, Math.Min(t1, t2));
                    tmax = Math.Min(tmax, Math.Max(t1, t2));
                }
                // The ray misses this box, or enters it only beyond the best hit.
                if (tmin > tmax) continue;
                if (nodeLeft[node] >= 0)
                {
                    stack.Push(nodeLeft[node]);
                    stack.Push(nodeRight[node]);
                    continue;
                }
                for (int i = nodeStart[node]; i < nodeStart[node] + nodeCount[node]; i++)
                {
                    int f = faceOrder[i];
                    // Skips the face the ray starts from.
                    if (f == skip) continue;
                    Vector3d a = Corner(f, 0);
                    Vector3d e1 = Corner(f, 1) - a, e2 = Corner(f, 2) - a;
                    // Möller–Trumbore test: barycentric coordinates bu, bv and the distance t come
                    // from triple products.
                    Vector3d p = d.Cross(e2);
                    double det = e1.Dot(p);
                    // A ray nearly parallel to the triangle's plane is skipped.
                    if (Math.Abs(det) < 1e-12) continue;
                    Vector3d s = o - a;
                    double bu = s.Dot(p) / det;
                    if (bu < 0 || bu > 1) continue;
                    Vector3d q = s.Cross(e1);
                    double bv = d.Dot(q) / det;
                    if (bv < 0 || bu + bv > 1) continue;
                    double t = e2.Dot(q) / det;
                    // t > 1e-9 ignores hits at or behind the origin; t is measured in multiples of
                    // d.
                    if (t > 1e-9 && t < best) best = t;
                }
            }
            // Returns -1 when no face is hit.
            return best == double.MaxValue ? -1 : best;
        }
    }
}
