// A small working stand-in for Accord.NET's Accord.Statistics.Analysis.PrincipalComponentAnalysis,
// which is not available as a package here. It has only the members this program calls: the
// constructor with AnalysisMethod.Center, Compute() and Components[i].EigenValue. The
// eigenvalues are those of the sample covariance of the rows, largest first.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Accord.Statistics.Analysis
{
    /// <summary>
    /// Principal component analysis of a data matrix whose rows are observations and whose
    /// columns are dimensions.
    /// </summary>
    public class PrincipalComponentAnalysis
    {
        /// <summary>
        /// How the data is prepared before the covariance is taken; Center subtracts the mean of
        /// each column.
        /// </summary>
        public enum AnalysisMethod
        {
            Center = 0,
        }

        private readonly double[,] data;
        private readonly AnalysisMethod method;

        public PrincipalComponentAnalysis(double[,] data, AnalysisMethod method)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.data = data;
            this.method = method;
            Components = new ReadOnlyCollection<PrincipalComponent>(new PrincipalComponent[0]);
        }

        /// <summary>
        /// One component per data column, ordered by decreasing eigenvalue. Empty until Compute
        /// has run.
        /// </summary>
        public ReadOnlyCollection<PrincipalComponent> Components { get; private set; }

        /// <summary>
        /// Centers the columns, forms the sample covariance (divided by rows - 1) and fills
        /// Components with its eigenvalues.
        /// </summary>
        public void Compute()
        {
            int rows = data.GetLength(0);
            int cols = data.GetLength(1);

            double[] mean = new double[cols];
            if (method == AnalysisMethod.Center)
            {
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < cols; j++)
                        mean[j] += data[i, j];
                for (int j = 0; j < cols; j++)
                    mean[j] /= Math.Max(rows, 1);
            }

            double[,] cov = new double[cols, cols];
            double divisor = rows > 1 ? rows - 1 : 1;
            for (int a = 0; a < cols; a++)
                for (int b = a; b < cols; b++)
                {
                    double s = 0;
                    for (int i = 0; i < rows; i++)
                        s += (data[i, a] - mean[a]) * (data[i, b] - mean[b]);
                    cov[a, b] = cov[b, a] = s / divisor;
                }

            double[] values = SymmetricEigenvalues(cov);
            Array.Sort(values);
            Array.Reverse(values);

            var list = new List<PrincipalComponent>(cols);
            foreach (double v in values)
                list.Add(new PrincipalComponent(v));
            Components = new ReadOnlyCollection<PrincipalComponent>(list);
        }

        /// <summary>
        /// Eigenvalues of a symmetric matrix by cyclic Jacobi rotations; the matrix is copied.
        /// </summary>
        private static double[] SymmetricEigenvalues(double[,] m)
        {
            int n = m.GetLength(0);
            double[,] a = (double[,])m.Clone();

            for (int sweep = 0; sweep < 100; sweep++)
            {
                double off = 0, total = 0;
                for (int p = 0; p < n; p++)
                    for (int q = 0; q < n; q++)
                    {
                        total += a[p, q] * a[p, q];
                        if (p != q) off += a[p, q] * a[p, q];
                    }
                if (off <= 1e-30 * total || off == 0)
                    break;

                for (int p = 0; p < n - 1; p++)
                    for (int q = p + 1; q < n; q++)
                    {
                        if (a[p, q] == 0) continue;

                        // The rotation angle zeroes a[p, q]: t = tan(theta), chosen as the
                        // smaller root so the rotation stays stable.
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double c = 1 / Math.Sqrt(t * t + 1);
                        double s = t * c;

                        for (int k = 0; k < n; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < n; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                        }
                    }
            }

            double[] values = new double[n];
            for (int i = 0; i < n; i++)
                values[i] = a[i, i];
            return values;
        }
    }

    /// <summary>
    /// One principal component; only its eigenvalue (the variance along it) is kept.
    /// </summary>
    public class PrincipalComponent
    {
        public PrincipalComponent(double eigenValue)
        {
            EigenValue = eigenValue;
        }

        public double EigenValue { get; private set; }
    }
}
