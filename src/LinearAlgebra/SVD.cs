/*
 * Singular value decomposition of an m×n matrix, A = U·diag(w)·Vᵀ, plus routines that use the
 * result. svdcmp works in place: Householder reflections reduce A to bidiagonal form, and the
 * reflections are accumulated into V and into A, which becomes U. Shifted QR sweeps with plane
 * rotations then drive the superdiagonal to zero. svbksb, Invert and Det consume the U, w and V it
 * leaves. The loops count indices from 1 and subtract 1 at every array access.
 */
using System;

namespace Rendario.LinearAlgebra
{
    public static class SVD
    {
        internal const uint NR_END = 1;
        #region Singular Value Decomposition

        public static double SQR(double a)
        {
            return a*a;
        }

        // Macro from nr
        public static double SIGN(double a, double b)
        {
            // Returns |a| carrying the sign of b, with b == 0 treated as positive.
            return b >= 0 ? Math.Abs(a) : -Math.Abs(a);
        }

        /// <summary>
        /// Computes sqrt(a² + b²) by factoring out the larger magnitude, so the squares cannot
        /// overflow. For (3, 4), absb is larger, giving 4*sqrt(1 + 0.75²) = 4*1.25 = 5. Two zeros
        /// give 0 instead of 0/0.
        /// </summary>
        public static double pythag(double a, double b)
        {
            double absa = Math.Abs(a);
            double absb = Math.Abs(b);
            if (absa > absb) return absa*Math.Sqrt(1.0 + SQR(absb/absa));
            else return (absb == 0.0 ? 0.0 : absb*Math.Sqrt(1.0 + SQR(absa/absb)));
        }

        // ported to c# from nr 
        public static void svdcmp(Matrix a, Vector w, Matrix v)
        {
            // a must be m×n, w must hold n entries and v must be n×n before the call. Afterwards a
            // holds U (m×n), w holds the singular values in no particular order, and v holds V
            // itself, not its transpose.
            int m = a.Rows();
            int n = a.Columns();

            int flag, i, its, j, jj, k, l = 0, nm= 0;
            double anorm, c, f, g, h, s, scale, x, y, z;
            // rv1 holds the superdiagonal of the bidiagonal form; rv1[0] is always zero.
            Vector rv1 = new Vector(n);
            g = scale = anorm = 0.0;

            // Householder stage. For column i, one reflection zeroes the entries below the
            // diagonal, then a reflection on row i zeroes the entries right of the superdiagonal.
            // The reflection vectors stay in a, and the diagonal and superdiagonal go to w and
            // rv1.
            for (i = 1;i <= n; i++)
            {
                l = i + 1;
                rv1[i - 1] = scale*g;
                g = s = scale = 0.0;
                if (i <= m)
                {
                    // The column is divided by the sum of its absolute values before squaring and
                    // multiplied back afterwards, which keeps s in range for very large or very
                    // small entries.
                    for (k = i; k <= m; k++)
                        scale += Math.Abs(a[k - 1][i - 1]);
                    if (scale != 0.0)
                    {
                        for (k = i; k <= m; k++)
                        {
                            a[k - 1][i - 1] /= scale;
                            s += a[k - 1][i - 1]*a[k - 1][i - 1];
                        }
                        f = a[i - 1][i - 1];
                        // g takes the sign opposite to f, so f - g adds magnitudes instead of
                        // cancelling them.
                        g = -SIGN(Math.Sqrt(s), f);
                        h = f*g - s;
                        a[i - 1][i - 1] = f - g;
                        for (j = l; j <= n; j++)
                        {
                            s = 0.0;
                            for (k = i; k <= m; k++)
                                s += a[k - 1][i - 1]*a[k - 1][j - 1];

                            f = s/h;
                            for (k = i; k <= m; k++)
                                a[k - 1][j - 1] += f*a[k - 1][i - 1];
                        }

                        for (k = i; k <= m; k++)
                            a[k - 1][i - 1] *= scale;
                    }
                }
                w[i - 1] = scale*g;
                g = s = scale = 0.0;
                if (i <= m && i != n)
                {
                    for (k = l; k <= n; k++)
                        scale += Math.Abs(a[i - 1][k - 1]);
                    if (scale != 0.0)
                    {
                        for (k = l; k <= n; k++)
                        {
                            a[i - 1][k - 1] /= scale;
                            s += a[i - 1][k - 1]*a[i - 1][k - 1];
                        }
                        f = a[i - 1][l - 1];
                        g = -SIGN(Math.Sqrt(s), f);
                        h = f*g - s;
                        a[i - 1][l - 1] = f - g;
                        for (k = l; k <= n; k++)
                            rv1[k - 1] = a[i - 1][k - 1]/h;
                        for (j = l; j <= m; j++)
                        {
                            s = 0.0;
                            for (k = l; k <= n; k++)
                                s += a[j - 1][k - 1]*a[i - 1][k - 1];
                            for (k = l; k <= n; k++)
                                a[j - 1][k - 1] += s*rv1[k - 1];
                        }

                        for (k = l; k <= n; k++)
                            a[i - 1][k - 1] *= scale;
                    }
                }

                // anorm tracks the largest |w| + |rv1| over all columns and later serves as the
                // scale for deciding when a value is negligible.
                anorm = Math.Max(anorm,
                                 Math.Abs(w[i - 1]) + Math.Abs(rv1[i - 1]));
            }

            // g and l are set at the end of each iteration for the next one, so the iterations
            // must run from i = n downward.
            for (i = n; i >= 1; i--) // accumulation of right-hand transformation
            {
                if (i < n)
                {
                    if (g != 0.0)
                    {
                        for (j = l; j <= n; j++)
                            // double division to avoid possible underflow
                            v[j - 1][i - 1] = (a[i - 1][j - 1]/a[i - 1][l - 1])/g;
                        for (j = l; j <= n; j++)
                        {
                            s = 0.0;
                            for (k = l; k <= n; k++)
                                s += a[i - 1][k - 1]*v[k - 1][j - 1];
                            for (k = l; k <= n; k++)
                                v[k - 1][j - 1] += s*v[k - 1][i - 1];
                        }
                    }
                    for (j = l; j <= n; j++)
                        v[i - 1][j - 1] = v[j - 1][i - 1] = 0.0;
                }
                v[i - 1][i - 1] = 1.0;
                g = rv1[i - 1];
                l = i;
            }

            // U is formed in place in a from the stored column reflections, for the first min(m,
            // n) columns only. A zero w[i-1] leaves that column zero except for the 1 added on the
            // diagonal.
            for (i = Math.Min(m, n); i >= 1; i--) // accumulation of left-hand transformations
            {
                l = i + 1;
                g = w[i - 1];
                for (j = l; j <= n; j++)
                    a[i - 1][j - 1] = 0.0;
                if (g != 0.0)
                {
                    g = 1.0/g;
                    for (j = l; j <= n; j++)
                    {
                        s = 0.0;
                        for (k = l; k <= m; k++)
                            s += a[k - 1][i - 1]*a[k - 1][j - 1];
                        // double division to avoid underflow
                        f = (s/a[i - 1][i - 1])*g;
                        for (k = i; k <= m; k++)
                            a[k - 1][j - 1] += f*a[k - 1][i - 1];
                    }
                    for (j = i; j <= m; j++)
                        a[j - 1][i - 1] *= g;
                }
                else
                {
                    for (j = i; j <= m; j++)
                        a[j - 1][i - 1] = 0.0;
                }
                ++a[i - 1][i - 1];
            }

            // QR stage. Singular values are finished from the last one down; each gets up to 30
            // shift sweeps, and an Exception is thrown if one does not converge.
            for (k = n; k >= 1; k--) // diaginalization of bidiagonal form
            {
                for (its = 1; its <= 30; its++)
                {
                    flag = 1;

                    // Scans down for a split, where |x| + anorm == anorm means x is below double
                    // precision relative to anorm. Because rv1[0] is zero, the scan always stops
                    // at l = 1 before w[nm-1] could be read with nm = 0.
                    for (l = k; l >= 1; l--)
                    {
                        nm = l - 1;
                        if ((double) (Math.Abs(rv1[l - 1]) + anorm) == anorm)
                        {
                            flag = 0;
                            break;
                        }
                        if ((double) (Math.Abs(w[nm - 1]) + anorm) == anorm)
                            break;
                    }

                    // flag still being 1 means w[nm-1] is negligible. Rotations then zero rv1
                    // entries l through k, updating columns nm and i of U.
                    if (flag != 0)
                    {
                        c = 0.0;
                        s = 1.0;
                        for (i = l; i <= k; i++)
                        {
                            f = s*rv1[i - 1];
                            rv1[i - 1] = c*rv1[i - 1];
                            if ((double) (Math.Abs(f) + anorm) == anorm)
                                break;
                            g = w[i - 1];
                            h = pythag(f, g);
                            w[i - 1] = h;
                            h = 1.0/h;
                            c = g*h;
                            s = -f*h;
                            for (j = 1; j <= m; j++)
                            {
                                y = a[j - 1][nm - 1];
                                z = a[j - 1][i - 1];
                                a[j - 1][nm - 1] = y*c + z*s;
                                a[j - 1][i - 1] = z*c - y*s;
                            }
                        }
                    }
                    z = w[k - 1];

                    // l == k means rv1[k-1] is negligible, so w[k-1] is final.
                    if (l == k) // convergence
                    {
                        // Negating V's column keeps A = U·diag(w)·Vᵀ true after w[k-1] changes
                        // sign.
                        if (z < 0.0)
                        {
                            w[k - 1] = -z; // make singular value nonnegative

                            for (j = 1; j <= n; j++)
                                v[j - 1][k - 1] = -v[j - 1][k - 1];
                        }
                        break;
                    }
                    if (its == 30)
                    {
                        throw (new Exception(
							"no convergence in 30 svdcmp iterations"));
                    }

                    // The shift comes from the trailing 2×2 block of the bidiagonal submatrix
                    // l..k; f and g start the first rotation.
                    x = w[l - 1];
                    nm = k - 1;
                    y = w[nm  - 1];
                    g = rv1[nm - 1];
                    h = rv1[k - 1];
                    f = ((y - z)*(y + z) + (g - h)*(g + h))/(2.0*h*y);
                    g = pythag(f, 1.0);
                    f = ((x - z)*(x + z) + h*((y/(f + SIGN(g, f))) - h))/x;

                    double c1 = 1.0, s1 = 1.0;

                    // Each pass applies one rotation to columns j and j+1 of V, then another to
                    // the same columns of U, pushing the fill-in element down the diagonal.
                    for (j = l; j <= nm; j++)
                    {
                        i = j + 1;
                        g = rv1[i - 1];
                        y = w[i - 1];
                        h = s1*g;
                        g = c1*g;
                        z = pythag(f, h);
                        rv1[j - 1] = z;
                        c1 = f/z;
                        s1 = h/z;
                        f = x*c1 + g*s1;
                        g = g*c1 - x*s1;
                        h = y*s1;
                        y = y*c1;
                        for (jj = 1; jj <= n; jj++)
                        {
                            x = v[jj - 1][j - 1];
                            z = v[jj - 1][i - 1];
                            v[jj - 1][j - 1] = x*c1 + z*s1;
                            v[jj - 1][i - 1] = z*c1 - x*s1;
                        }
                        z = pythag(f, h);
                        w[j - 1] = z;
                        // When z is 0 the rotation angle is arbitrary, so c1 and s1 keep their
                        // values from the previous rotation.
                        if (z != 0.0)
                        {
                            z = 1.0/z;
                            c1 = f*z;
                            s1 = h*z;
                        }
                        f = (c1*g) + (s1*y);
                        x = (c1*y) - (s1*g);
                        for (jj = 1; jj <= m; jj++)
                        {
                            y = a[jj - 1][j - 1];
                            z = a[jj - 1][i - 1];
                            a[jj - 1][j - 1] = y*c1 + z*s1;
                            a[jj - 1][i - 1] = z*c1 - y*s1;
                        }
                    }

                    // After the sweep, rv1[l-1] is zeroed and the last superdiagonal and diagonal
                    // entries take the updated f and x.
                    rv1[l - 1] = 0.0;
                    rv1[k - 1] = f;
                    w[k - 1] = x;
                }
            }
        }

        /// <summary>
        /// Solves A x = b as x = V·diag(1/w)·Uᵀ·b, treating 1/w as 0 wherever w is exactly 0. b
        /// needs m entries, and x must already hold n entries because it is written by index.
        /// </summary>
        public static void svbksb(Matrix u, Vector w, Matrix v, Vector b, Vector x)
        {
            int m = u.Rows();
            int n = u.Columns();
            int jj, j, i;
            double s;

            Vector tmp = new Vector(n);
            for (j = 1; j <= n; j++)
            {
                s = 0.0;
                if (w[j - 1] != 0.0)
                {
                    for (i = 1; i <= m; i++)
                        s += u[i - 1][j - 1]*b[i - 1];
                    s /= w[j - 1];
                }
                tmp[j - 1] = s;
            }

            for (j = 1; j <= n; j++)
            {
                s = 0.0;
                for (jj = 1; jj <= n; jj++)
                    s += v[j - 1][jj - 1]*tmp[jj - 1];
                x[j - 1] = s;
            }
        }

        /// <summary>
        /// Forms the pseudo-inverse V·diag(1/w)·Uᵀ as an n×m matrix. Singular values below epsilon
        /// contribute nothing instead of a large 1/w.
        /// </summary>
        public static Matrix Invert(Matrix U, Vector W, Matrix V, double epsilon)
        {
            /* 
			    Problem: Dimensions of A will be M x N, M >=Ncol(A)>= N.  */
            int m = U.Rows();
            int n = U.Columns();

            Matrix result = new Matrix(n, m);

            /* Set up diag(w) */
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                {
                    if (W[i] >= epsilon)
                    {
                        // Entry [i][j] is Uᵀ[i][j] scaled by 1/W[i]; for example, W[i] = 2 and
                        // U[j][i] = 0.5 give 0.25.
                        result[i][j] = U[j][i]/W[i];
                    }
                    else
                    {
                        result[i][j] = 0.0;
                    }
                }
            return V*result;
        }

        /// <summary>
        /// Multiplies only the singular values above epsilon; values at or below it are left out of
        /// the product. For a square matrix the product of singular values equals the absolute
        /// determinant, so no sign is recovered. For example, W = {3, 2, 1e-12} with epsilon 1e-9
        /// gives 6.
        /// </summary>
        public static double Det(Vector W, double epsilon)
        {
            if (W.Count == 0)
                return 1;
            double det = 1;
            for (int i = 0; i < W.Count; i++)
                if (W[i] > epsilon)
                    det *= W[i];
            return det;
        }

        #endregion
    }
}
