// A working stand-in for the HungarianAlgorithm.Hungarian assignment solver that this program
// was written against. It solves the rectangular minimum-cost assignment problem with the
// Hungarian (Kuhn-Munkres) method in O(n^3), using row and column potentials on the matrix
// padded to square with zero costs. Only Solve, the member this program calls, is provided.
using System;

namespace HungarianAlgorithm
{
    /// <summary>
    /// Minimum-cost assignment of rows to columns of a rectangular cost matrix.
    /// </summary>
    public class Hungarian
    {
        /// <summary>
        /// Assigns each row to at most one column and each column to at most one row so that
        /// min(rows, cols) pairs are formed at the smallest total cost. cost holds rows x cols
        /// values in row-major order. match[r] receives the column assigned to row r, or -1 when
        /// the row stays unassigned (only when rows > cols). Returns the total cost of the
        /// assigned pairs. NaN and infinite costs are treated as larger than any finite total, so
        /// they are used only when no other assignment exists.
        /// </summary>
        public unsafe double Solve(double* cost, int rows, int cols, int* match)
        {
            for (int r = 0; r < rows; r++)
                match[r] = -1;
            if (rows <= 0 || cols <= 0)
                return 0;

            int n = Math.Max(rows, cols);

            // A value above any finite assignment total stands in for non-finite costs.
            double finiteSum = 0;
            for (int k = 0; k < rows * cols; k++)
                if (!double.IsNaN(cost[k]) && !double.IsInfinity(cost[k]))
                    finiteSum += Math.Abs(cost[k]);
            double big = 2 * finiteSum + 1;

            // Padded square matrix, 1-based; the padding rows or columns cost nothing.
            double[,] a = new double[n + 1, n + 1];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    double x = cost[r * cols + c];
                    a[r + 1, c + 1] = double.IsNaN(x) || double.IsInfinity(x) ? big : x;
                }

            // u and v are the row and column potentials: a[i, j] - u[i] - v[j] >= 0 throughout,
            // and equals 0 on every assigned pair. rowOf[j] is the row assigned to column j,
            // with column 0 a virtual column holding the row being inserted.
            double[] u = new double[n + 1];
            double[] v = new double[n + 1];
            int[] rowOf = new int[n + 1];
            int[] prev = new int[n + 1];
            double[] slack = new double[n + 1];
            bool[] visited = new bool[n + 1];

            for (int i = 1; i <= n; i++)
            {
                rowOf[0] = i;
                int col = 0;
                for (int j = 0; j <= n; j++)
                {
                    slack[j] = double.PositiveInfinity;
                    visited[j] = false;
                }

                // Grow a tree of tight edges from row i until it reaches a free column, shifting
                // the potentials by the smallest slack whenever the tree cannot grow.
                do
                {
                    visited[col] = true;
                    int row = rowOf[col];
                    double delta = double.PositiveInfinity;
                    int nextCol = 0;
                    for (int j = 1; j <= n; j++)
                    {
                        if (visited[j]) continue;
                        double reduced = a[row, j] - u[row] - v[j];
                        if (reduced < slack[j])
                        {
                            slack[j] = reduced;
                            prev[j] = col;
                        }
                        if (slack[j] < delta)
                        {
                            delta = slack[j];
                            nextCol = j;
                        }
                    }
                    for (int j = 0; j <= n; j++)
                    {
                        if (visited[j])
                        {
                            u[rowOf[j]] += delta;
                            v[j] -= delta;
                        }
                        else
                        {
                            slack[j] -= delta;
                        }
                    }
                    col = nextCol;
                } while (rowOf[col] != 0);

                // Flip the alternating path back to the virtual column.
                do
                {
                    int before = prev[col];
                    rowOf[col] = rowOf[before];
                    col = before;
                } while (col != 0);
            }

            double total = 0;
            for (int j = 1; j <= cols; j++)
            {
                int r = rowOf[j] - 1;
                if (r < rows)
                {
                    match[r] = j - 1;
                    total += cost[r * cols + j - 1];
                }
            }
            return total;
        }
    }
}
