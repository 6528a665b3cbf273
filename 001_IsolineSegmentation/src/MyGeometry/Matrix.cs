/*
 * Provides small dense matrices for 3D geometry, stored as flat row-major arrays behind a [row,
 * col] indexer. Matrix3d supplies a determinant, transpose, cofactor inverse and Frobenius norm,
 * and OrthogonalFactor combines these in an iteration. Matrix4d holds homogeneous transforms built
 * by TranslationMatrix and RotationMatrix, combined by multiplication and applied to Vector4d
 * column vectors. The arithmetic operations build new matrices rather than changing their
 * operands.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// A 3x3 matrix of doubles, row-major: [row, col].
    /// </summary>
    public class Matrix3d
    {
        /// <summary>
        /// Entry [row, col] lives at e[row * 3 + col]; for example, [1, 2] is e[5].
        /// </summary>
        private double[] e = new double[9];

        public Matrix3d() { }
        /// <summary>
        /// Copies the first 9 entries of arr, read row by row.
        /// </summary>
        public Matrix3d(double[] arr) { Array.Copy(arr, e, 9); }
        /// <summary>
        /// Copies the entries, so the two matrices do not share an array.
        /// </summary>
        public Matrix3d(Matrix3d m) { Array.Copy(m.e, e, 9); }
        /// <summary>The matrix whose columns are c0, c1 and c2.</summary>
        public Matrix3d(Vector3d c0, Vector3d c1, Vector3d c2)
        {
            for (int i = 0; i < 3; i++)
            {
                this[i, 0] = c0[i];
                this[i, 1] = c1[i];
                this[i, 2] = c2[i];
            }
        }

        public double this[int row, int col]
        {
            get { return e[row * 3 + col]; }
            set { e[row * 3 + col] = value; }
        }

        public static Matrix3d IdentityMatrix()
        {
            Matrix3d m = new Matrix3d();
            m[0, 0] = m[1, 1] = m[2, 2] = 1;
            return m;
        }

        public double Determinate()
        {
            // Cofactor expansion along the first row.
            return this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1])
                 - this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0])
                 + this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]);
        }

        public Matrix3d Transpose()
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = this[j, i];
            return m;
        }

        /// <summary>The inverse by cofactors; a singular matrix gives infinities or NaN.</summary>
        public Matrix3d Inverse()
        {
            Matrix3d m = new Matrix3d();
            double det = Determinate();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    // Cyclic indexing takes rows j+1, j+2 and columns i+1, i+2 (mod 3). This
                    // yields the signed cofactor of entry (j, i) without a separate sign factor,
                    // so m is the adjugate divided by det. Example: i = 0, j = 1 takes rows 2, 0
                    // and columns 1, 2, giving e[2,1]e[0,2] - e[2,2]e[0,1], the cofactor of (1,
                    // 0).
                    int r0 = (j + 1) % 3, r1 = (j + 2) % 3, c0 = (i + 1) % 3, c1 = (i + 2) % 3;
                    m[i, j] = (this[r0, c0] * this[r1, c1] - this[r0, c1] * this[r1, c0]) / det;
                }
            return m;
        }

        public double FrobeniusNorm()
        {
            double s = 0;
            for (int i = 0; i < 9; i++)
                s += e[i] * e[i];
            return Math.Sqrt(s);
        }

        /// <summary>
        /// The orthogonal factor of the polar decomposition, by the iteration Q = (Q + Q^-T) / 2,
        /// stopped once a step changes Q by less than eps (Frobenius norm).
        /// </summary>
        public Matrix3d OrthogonalFactor(double eps)
        {
            // q starts as this matrix itself, but each step creates new matrices, so this one is
            // not changed.
            Matrix3d q = this;
            // Runs at most 100 steps; if eps is never reached, the last iterate is returned.
            for (int iter = 0; iter < 100; iter++)
            {
                // Example: diag(2, 0.5, 1) becomes diag(1.25, 1.25, 1), then diag(1.025, 1.025,
                // 1), approaching the identity.
                Matrix3d next = (q + q.Inverse().Transpose()) * 0.5;
                double change = (next - q).FrobeniusNorm();
                q = next;
                if (change < eps)
                    break;
            }
            return q;
        }

        public static Matrix3d operator +(Matrix3d a, Matrix3d b)
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 9; i++) m.e[i] = a.e[i] + b.e[i];
            return m;
        }
        public static Matrix3d operator -(Matrix3d a, Matrix3d b)
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 9; i++) m.e[i] = a.e[i] - b.e[i];
            return m;
        }
        /// <summary>
        /// Only the matrix-times-scalar order is defined.
        /// </summary>
        public static Matrix3d operator *(Matrix3d a, double s)
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 9; i++) m.e[i] = a.e[i] * s;
            return m;
        }
        /// <summary>
        /// Entry (i, j) is row i of a times column j of b.
        /// </summary>
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j];
            return m;
        }
        /// <summary>
        /// Treats v as a column vector: each component of the result is a row of a dotted with v.
        /// </summary>
        public static Vector3d operator *(Matrix3d a, Vector3d v)
        {
            return new Vector3d(a[0, 0] * v.x + a[0, 1] * v.y + a[0, 2] * v.z,
                                a[1, 0] * v.x + a[1, 1] * v.y + a[1, 2] * v.z,
                                a[2, 0] * v.x + a[2, 1] * v.y + a[2, 2] * v.z);
        }
    }

    /// <summary>
    /// A 4x4 matrix of doubles, row-major: [row, col].
    /// </summary>
    public class Matrix4d
    {
        /// <summary>
        /// Entry [row, col] lives at e[row * 4 + col].
        /// </summary>
        private double[] e = new double[16];

        public Matrix4d() { }
        /// <summary>
        /// Reads 16 entries, row by row.
        /// </summary>
        public Matrix4d(double[] arr) { Array.Copy(arr, e, 16); }
        /// <summary>Embeds a 3x3 matrix in the upper left, with 1 at [3, 3].</summary>
        public Matrix4d(Matrix3d m)
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    this[i, j] = m[i, j];
            // The rest of the fourth row and column stays 0, so the result carries no translation.
            this[3, 3] = 1;
        }

        public double this[int row, int col]
        {
            get { return e[row * 4 + col]; }
            set { e[row * 4 + col] = value; }
        }

        /// <summary>The entries row by row.</summary>
        public double[] ToArray() { return (double[])e.Clone(); }

        /// <summary>
        /// Keeps only the upper-left 3x3 block, dropping the translation column and the fourth row.
        /// </summary>
        public Matrix3d ToMatrix3d()
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = this[i, j];
            return m;
        }

        public Matrix4d Transpose()
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    m[i, j] = this[j, i];
            return m;
        }

        public static Matrix4d IdentityMatrix()
        {
            Matrix4d m = new Matrix4d();
            m[0, 0] = m[1, 1] = m[2, 2] = m[3, 3] = 1;
            return m;
        }

        public static Matrix4d TranslationMatrix(Vector3d t)
        {
            Matrix4d m = IdentityMatrix();
            // The translation sits in the last column, so it moves points given with w = 1 and
            // leaves vectors with w = 0 unchanged.
            m[0, 3] = t.x; m[1, 3] = t.y; m[2, 3] = t.z;
            return m;
        }

        /// <summary>The rotation by angle (radians) about axis, counter-clockwise looking down the axis.</summary>
        public static Matrix4d RotationMatrix(Vector3d axis, double angle)
        {
            // The axis is normalized first, so its length does not affect the rotation.
            Vector3d a = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            Matrix4d m = IdentityMatrix();
            // Axis-angle (Rodrigues) form. Example: axis z and angle π/2 give m[0,1] = -1 and
            // m[1,0] = 1, so the x axis maps to the y axis.
            m[0, 0] = t * a.x * a.x + c; m[0, 1] = t * a.x * a.y - s * a.z; m[0, 2] = t * a.x * a.z + s * a.y;
            m[1, 0] = t * a.x * a.y + s * a.z; m[1, 1] = t * a.y * a.y + c; m[1, 2] = t * a.y * a.z - s * a.x;
            m[2, 0] = t * a.x * a.z - s * a.y; m[2, 1] = t * a.y * a.z + s * a.x; m[2, 2] = t * a.z * a.z + c;
            return m;
        }

        /// <summary>
        /// With column vectors, (a * b) * v applies b first and then a.
        /// </summary>
        public static Matrix4d operator *(Matrix4d a, Matrix4d b)
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++)
                        s += a[i, k] * b[k, j];
                    m[i, j] = s;
                }
            return m;
        }

        public static Vector4d operator *(Matrix4d a, Vector4d v)
        {
            Vector4d r = new Vector4d();
            for (int i = 0; i < 4; i++)
                r[i] = a[i, 0] * v.x + a[i, 1] * v.y + a[i, 2] * v.z + a[i, 3] * v.w;
            return r;
        }
    }
}
