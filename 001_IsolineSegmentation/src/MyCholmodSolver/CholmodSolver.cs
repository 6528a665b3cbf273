using System;

using CSparse;
using CSparse.Double.Factorization;
using CSparse.Ordering;
using CSparse.Storage;

namespace MyCholmodSolver
{
    /// <summary>
    /// Sparse least-squares solver for A^T A x = B, built on the sparse Cholesky factorization of
    /// CSparse. A is an m x n matrix filled entry by entry, B is the n x k right side of the
    /// normal equations, and a matrix C (n x k) adds C C^T to A^T A (update) or removes it
    /// (downdate) while keeping the factorization. Dense arrays passed by pointer are column-major.
    /// Call order: InitializeMatrixA, Add_Coef, InitializeMatrixB, InitializeSolver, SetFinalPack,
    /// Factorize, then Linear_Solve; InitializeMatrixC, AddCoef_C and UpdateFactorization modify
    /// the factorization afterwards, and SetCoef_B edits the right side between solves.
    /// </summary>
    public class CholmodSolver
    {
        // A is gathered as triplets, so repeated (i, j) entries are summed when it is compressed.
        private CoordinateStorage<double> matrixA;
        // Column-major n x k right side of the normal equations (or m x k, see Linear_Solve).
        private double[] matrixB;
        private int rowsB, colsB;
        // Update matrix C, also gathered as triplets so that AddCoef_C accumulates.
        private CoordinateStorage<double> matrixC;

        // Compressed A, the normal matrix A^T A (kept equal to what the factor represents, with
        // every update and downdate applied), the fill-reducing ordering and its inverse.
        private CompressedColumnStorage<double> compressedA;
        private CompressedColumnStorage<double> normalMatrix;
        private int[] order, orderInverse;
        private SparseCholesky factor;
        private int finalPack;

        /// <summary>
        /// Drops the matrices and the factorization. The solver must be set up again from
        /// InitializeMatrixA before it can be used.
        /// </summary>
        public void Release()
        {
            matrixA = null;
            matrixB = null;
            matrixC = null;
            compressedA = null;
            normalMatrix = null;
            order = orderInverse = null;
            factor = null;
            rowsB = colsB = 0;
        }

        /// <summary>
        /// Starts an empty m x n matrix A, one row per equation and one column per unknown.
        /// </summary>
        public void InitializeMatrixA(int m, int n)
        {
            if (m < 1 || n < 1)
                throw new ArgumentException("Matrix A must have at least one row and one column.");
            matrixA = new CoordinateStorage<double>(m, n, Math.Max(16, 4 * m));
            compressedA = null;
            normalMatrix = null;
            factor = null;
        }

        /// <summary>
        /// Adds v to A(i, j); adding to the same entry again sums the values.
        /// </summary>
        public void Add_Coef(int i, int j, double v)
        {
            if (matrixA == null)
                throw new InvalidOperationException("InitializeMatrixA must be called first.");
            CheckIndex(i, matrixA.RowCount, j, matrixA.ColumnCount);
            matrixA.At(i, j, v);
        }

        /// <summary>
        /// Copies the right side B (rows x cols, column-major). With rows equal to the column
        /// count of A it is the right side A^T b of the normal equations; with rows equal to the
        /// row count of A it is b itself (see Linear_Solve).
        /// </summary>
        public unsafe void InitializeMatrixB(double* b, int rows, int cols)
        {
            if (rows < 1 || cols < 1)
                throw new ArgumentException("Matrix B must have at least one row and one column.");
            rowsB = rows;
            colsB = cols;
            matrixB = new double[rows * cols];
            for (int k = 0; k < matrixB.Length; k++)
                matrixB[k] = b[k];
        }

        /// <summary>
        /// Sets B(i, j) to v, replacing the previous value.
        /// </summary>
        public void SetCoef_B(int i, int j, double v)
        {
            if (matrixB == null)
                throw new InvalidOperationException("InitializeMatrixB must be called first.");
            CheckIndex(i, rowsB, j, colsB);
            matrixB[j * rowsB + i] = v;
        }

        /// <summary>
        /// Checks that A and B are present and clears any factorization left from before, so the
        /// next Factorize starts from the current A.
        /// </summary>
        public void InitializeSolver()
        {
            if (matrixA == null)
                throw new InvalidOperationException("InitializeMatrixA must be called first.");
            if (matrixB == null)
                throw new InvalidOperationException("InitializeMatrixB must be called first.");
            compressedA = null;
            normalMatrix = null;
            order = orderInverse = null;
            factor = null;
            finalPack = 0;
        }

        /// <summary>
        /// Chooses how later updates reach the factor. With 0 (the default) a C whose columns
        /// each hold at most one nonzero is applied in place as rank-one updates of L; any other
        /// value treats the factor as final, and every update refactorizes A^T A from scratch.
        /// </summary>
        public void SetFinalPack(int pack)
        {
            finalPack = pack;
        }

        /// <summary>
        /// Forms A^T A from the current A and computes its Cholesky factor with a minimum-degree
        /// ordering. Returns false when A^T A is not positive definite (A has not full column
        /// rank); there is then no factorization to solve with.
        /// </summary>
        public bool Factorize()
        {
            if (matrixA == null)
                throw new InvalidOperationException("InitializeMatrixA must be called first.");

            compressedA = CompressedColumnStorage<double>.OfIndexed(matrixA, false);
            normalMatrix = compressedA.Transpose().Multiply(compressedA);
            order = AMD.Generate(normalMatrix, ColumnOrdering.MinimumDegreeAtPlusA);
            orderInverse = new int[order.Length];
            for (int k = 0; k < order.Length; k++)
                orderInverse[order[k]] = k;

            factor = TryFactorize(normalMatrix);
            return factor != null;
        }

        /// <summary>
        /// Solves A^T A x = rhs for every column of B and writes the n x k solution to x
        /// (column-major). With rhsIsNormal true, B already is the n-row right side A^T b; with
        /// false, B is the m-row b and A^T b is formed here. Returns false, leaving x untouched,
        /// when there is no valid factorization.
        /// </summary>
        public unsafe bool Linear_Solve(double* x, bool rhsIsNormal)
        {
            if (factor == null || matrixB == null)
                return false;

            int n = normalMatrix.ColumnCount;
            int expectedRows = rhsIsNormal ? n : compressedA.RowCount;
            if (rowsB != expectedRows)
                throw new InvalidOperationException("Matrix B has " + rowsB + " rows, expected " + expectedRows + ".");

            double[] rhs = new double[n];
            double[] sol = new double[n];
            for (int j = 0; j < colsB; j++)
            {
                if (rhsIsNormal)
                {
                    Array.Copy(matrixB, j * rowsB, rhs, 0, n);
                }
                else
                {
                    // (A^T b)(c) is the dot product of column c of A with b.
                    int[] ap = compressedA.ColumnPointers;
                    int[] ai = compressedA.RowIndices;
                    double[] ax = compressedA.Values;
                    for (int c = 0; c < n; c++)
                    {
                        double s = 0;
                        for (int p = ap[c]; p < ap[c + 1]; p++)
                            s += ax[p] * matrixB[j * rowsB + ai[p]];
                        rhs[c] = s;
                    }
                }

                factor.Solve(rhs, sol);
                for (int i = 0; i < n; i++)
                    x[j * n + i] = sol[i];
            }
            return true;
        }

        /// <summary>
        /// Starts an empty update matrix C with rows equal to the size of A^T A and one column
        /// per update vector.
        /// </summary>
        public void InitializeMatrixC(int rows, int cols)
        {
            if (rows < 1 || cols < 1)
                throw new ArgumentException("Matrix C must have at least one row and one column.");
            matrixC = new CoordinateStorage<double>(rows, cols, 16);
        }

        /// <summary>
        /// Adds v to C(i, j); values accumulate, so adding -v later cancels the entry.
        /// </summary>
        public void AddCoef_C(int i, int j, double v)
        {
            if (matrixC == null)
                throw new InvalidOperationException("InitializeMatrixC must be called first.");
            CheckIndex(i, matrixC.RowCount, j, matrixC.ColumnCount);
            matrixC.At(i, j, v);
        }

        /// <summary>
        /// Replaces A^T A by A^T A + C C^T (update true) or A^T A - C C^T (update false) and
        /// brings the factorization up to date. Returns false when the result is not positive
        /// definite; the matrix and its factorization are then left as they were before the call.
        /// </summary>
        public bool UpdateFactorization(bool update)
        {
            if (factor == null || matrixC == null)
                return false;

            int n = normalMatrix.ColumnCount;
            if (matrixC.RowCount != n)
                throw new InvalidOperationException("Matrix C has " + matrixC.RowCount + " rows, expected " + n + ".");

            var c = CompressedColumnStorage<double>.OfIndexed(matrixC, false);
            int[] cp = c.ColumnPointers;
            int[] ci = c.RowIndices;
            double[] cx = c.Values;

            // Entries that summed to zero contribute nothing, so they are left out.
            bool singleEntries = true;
            int vectors = 0;
            for (int j = 0; j < c.ColumnCount; j++)
            {
                int count = 0;
                for (int p = cp[j]; p < cp[j + 1]; p++)
                    if (cx[p] != 0) count++;
                if (count > 1) singleEntries = false;
                if (count > 0) vectors++;
            }
            if (vectors == 0)
                return true;

            var cct = c.Multiply(c.Transpose());
            if (!update)
            {
                double[] v = cct.Values;
                for (int p = 0; p < cct.NonZerosCount; p++)
                    v[p] = -v[p];
            }
            var previous = normalMatrix;
            var next = normalMatrix.Add(cct);

            if (finalPack == 0 && singleEntries)
            {
                // A vector with one nonzero lies inside the pattern of L, so CSparse can modify
                // the factor in place. The vector is given in the permuted order of the factor.
                bool ok = true;
                for (int j = 0; j < c.ColumnCount && ok; j++)
                {
                    for (int p = cp[j]; p < cp[j + 1]; p++)
                    {
                        if (cx[p] == 0) continue;
                        var w = CompressedColumnStorage<double>.OfIndexed(n, 1,
                            new[] { Tuple.Create(orderInverse[ci[p]], 0, cx[p]) });
                        ok = update ? factor.Update(w) : factor.Downdate(w);
                        break;
                    }
                }
                if (ok)
                {
                    normalMatrix = next;
                    return true;
                }
                // A failed step has already changed part of L, so the factor is rebuilt below.
            }

            var nextFactor = TryFactorize(next);
            if (nextFactor != null)
            {
                normalMatrix = next;
                factor = nextFactor;
                return true;
            }

            // The previous matrix was factorized before, so rebuilding it restores the old state
            // in case an in-place step above had modified L.
            factor = TryFactorize(previous);
            return false;
        }

        /// <summary>
        /// Cholesky factor of a symmetric matrix in the stored ordering, or null when the matrix
        /// is not positive definite.
        /// </summary>
        private SparseCholesky TryFactorize(CompressedColumnStorage<double> m)
        {
            try
            {
                return SparseCholesky.Create(m, order);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void CheckIndex(int i, int rows, int j, int cols)
        {
            if (i < 0 || i >= rows || j < 0 || j >= cols)
                throw new IndexOutOfRangeException("Entry (" + i + ", " + j + ") is outside the " + rows + " x " + cols + " matrix.");
        }
    }
}
