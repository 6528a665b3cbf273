/*
 * Stores an m-by-n matrix as one dictionary per row, keyed by column, so only written entries take
 * space. An entry never written reads as 0 through the indexer. A row outside 0..m-1 throws from
 * the array access.
 */
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>A sparse matrix stored row by row; AddValueTo accumulates into an entry.</summary>
    public class SparseMatrix
    {
        private int m, n;
        private Dictionary<int, double>[] rows;

        public SparseMatrix(int m, int n)
        {
            this.m = m;
            this.n = n;
            rows = new Dictionary<int, double>[m];
            for (int i = 0; i < m; i++)
                rows[i] = new Dictionary<int, double>();
        }

        public int RowSize { get { return m; } }
        public int ColumnSize { get { return n; } }

        public void AddValueTo(int i, int j, double value)
        {
            double old;
            // TryGetValue leaves old at 0 when the column is absent, so the first add stores value
            // itself.
            rows[i].TryGetValue(j, out old);
            rows[i][j] = old + value;
        }

        public double this[int i, int j]
        {
            get
            {
                double v;
                rows[i].TryGetValue(j, out v);
                return v;
            }
        }
    }
}
