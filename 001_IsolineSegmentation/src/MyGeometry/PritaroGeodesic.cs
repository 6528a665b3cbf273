using System;
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>
    /// Approximate geodesic distances on a triangle mesh: shortest paths in a graph whose nodes
    /// are the vertices plus subdivisionLevel evenly spaced points on each edge, every two nodes
    /// on the border of a face joined by their straight distance across the face. Level 0 gives
    /// distances along the mesh edges; higher levels come closer to the true geodesics.
    /// </summary>
    public class PritaroGeodesic
    {
        private Mesh mesh;
        private int nodeCount;
        private List<KeyValuePair<int, double>>[] graph;

        public PritaroGeodesic(Mesh mesh, int subdivisionLevel)
        {
            this.mesh = mesh;
            int level = Math.Max(0, subdivisionLevel);
            int vn = mesh.VertexCount;
            List<Vector3d> pos = new List<Vector3d>();
            for (int i = 0; i < vn; i++)
                pos.Add(new Vector3d(mesh.VertexPos, i * 3));
            Dictionary<long, int> edgeStart = new Dictionary<long, int>();
            List<List<int>> faceNodes = new List<List<int>>();
            int[] fi = mesh.FaceIndex;
            for (int f = 0; f < mesh.FaceCount; f++)
            {
                List<int> nodes = new List<int>();
                for (int k = 0; k < 3; k++)
                {
                    int a = fi[f * 3 + k], b = fi[f * 3 + (k + 1) % 3];
                    nodes.Add(a);
                    long key = (long)Math.Min(a, b) * vn + Math.Max(a, b);
                    int start;
                    if (!edgeStart.TryGetValue(key, out start))
                    {
                        start = pos.Count;
                        edgeStart[key] = start;
                        Vector3d pa = pos[Math.Min(a, b)], pb = pos[Math.Max(a, b)];
                        for (int s = 1; s <= level; s++)
                            pos.Add(pa + (pb - pa) * ((double)s / (level + 1)));
                    }
                    for (int s = 0; s < level; s++)
                        nodes.Add(start + s);
                }
                faceNodes.Add(nodes);
            }
            nodeCount = pos.Count;
            graph = new List<KeyValuePair<int, double>>[nodeCount];
            for (int i = 0; i < nodeCount; i++)
                graph[i] = new List<KeyValuePair<int, double>>();
            foreach (List<int> nodes in faceNodes)
                for (int i = 0; i < nodes.Count; i++)
                    for (int j = i + 1; j < nodes.Count; j++)
                    {
                        double d = (pos[nodes[i]] - pos[nodes[j]]).Length();
                        graph[nodes[i]].Add(new KeyValuePair<int, double>(nodes[j], d));
                        graph[nodes[j]].Add(new KeyValuePair<int, double>(nodes[i], d));
                    }
        }

        /// <summary>The distance from the source vertex to every vertex.</summary>
        public double[] GetGeodesicDistance(int source)
        {
            return GetGeodesicDistance(new int[] { source });
        }

        /// <summary>The distance from the nearest of the source vertices to every vertex.</summary>
        public double[] GetGeodesicDistance(int[] sources)
        {
            double[] dist = new double[nodeCount];
            for (int i = 0; i < nodeCount; i++) dist[i] = double.MaxValue;
            SortedSet<Tuple<double, int>> queue = new SortedSet<Tuple<double, int>>();
            foreach (int s in sources)
            {
                dist[s] = 0;
                queue.Add(Tuple.Create(0.0, s));
            }
            while (queue.Count > 0)
            {
                Tuple<double, int> top = queue.Min;
                queue.Remove(top);
                int u = top.Item2;
                foreach (KeyValuePair<int, double> e in graph[u])
                {
                    double nd = dist[u] + e.Value;
                    if (nd < dist[e.Key])
                    {
                        if (dist[e.Key] != double.MaxValue)
                            queue.Remove(Tuple.Create(dist[e.Key], e.Key));
                        dist[e.Key] = nd;
                        queue.Add(Tuple.Create(nd, e.Key));
                    }
                }
            }
            double[] result = new double[mesh.VertexCount];
            Array.Copy(dist, result, mesh.VertexCount);
            return result;
        }
    }
}
