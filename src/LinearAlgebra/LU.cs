/*
 * Solves square linear systems by LU decomposition with scaled partial pivoting. DecomposeLU packs
 * both factors into one matrix: the multipliers of the unit lower factor sit below the diagonal,
 * and the upper factor sits on and above it. It records the row swaps in a permutation vector and
 * returns a sign. Solve, Invert and Det take that packed matrix together with its permutation or
 * sign, so DecomposeLU must run first. The Get* methods unpack it into separate L, U and
 * permutation matrices.
 */
using System;

namespace Rendario.LinearAlgebra
{
    internal static class LU
    {
        #region Decomposition and Sustitution

        //
        // Performs LU decomposition of a matrix A :
        // Puts result in LU, returns the permuation occurred in RowPermutation
        // You can recontruct the matricies via functions GetPermutation, GetLowerTriangular, GetUpperTriangular
        //
        public static int DecomposeLU(Matrix A, Matrix LU, Vector RowPermutation)
        {
            // Find largest element in each row for scale
            int n = A.Rows();
            // VV[row] is 1 over the largest magnitude in that row, so pivots are chosen by size
            // relative to their own row. For rows {3, 100} and {2, 3}, VV is 0.01 and 1/3, and
            // column 0 scores 0.03 against 0.667, so row 1 is picked even though 3 > 2.
            Vector VV = new Vector(n);

            // initialize matricies
            for (int row = 0; row < n; row++)
            {
                // LU must already be n×n and RowPermutation must hold n entries, because both are
                // written by index. RowPermutation starts as the identity and ends up holding, at
                // position i, the original index of the row that now sits there.
                RowPermutation[row] = row;
                for (int col = 0; col < n; col++)
                    LU[row][col] = A[row][col];
            }

            for (int row = 0; row < n; row++)
            {
                double large = 0.0;
                double temp;
                for (int col = 0; col < n; col++)
                {
                    temp = Math.Abs(LU[row][col]);
                    if (temp > large)
                        large = temp;
                }
                // An all-zero row can never yield a pivot, so it is rejected before elimination
                // starts.
                if (large == 0)
                {
                    throw new ArithmeticException("Singular matrix");
                }
                VV[row] = 1.0 / large;
            }

            // sign flips once per row swap and is returned so that Det can correct the product of
            // the diagonal.
            int sign = 1;
            int maximum_row = 0;
            for (int col = 0; col < n; col++)
            {
                // find max value (pivot element) for this column
                double large = 0.0;
                double temp;
                maximum_row = col;
                // Only rows at or below the diagonal are candidates, because the rows above are
                // already finished.
                for (int row = col; row < n; row++)
                {
                    temp = VV[row] * Math.Abs(LU[row][col]);
                    if (temp > large)
                    {
                        large = temp;
                        maximum_row = row;
                    }
                }

                // swap rows
                if (col != maximum_row)
                {
                    double temp2 = RowPermutation[col];
                    RowPermutation[col] = RowPermutation[maximum_row];
                    RowPermutation[maximum_row] = temp2;
                    // The swap exchanges the row arrays themselves; qTemp keeps the first array
                    // while both slots are reassigned.
                    Matrix.row qTemp = LU[col];
                    LU[col] = LU[maximum_row];
                    LU[maximum_row] = qTemp;
                    sign = -sign;
                    // The scale of the row moved down from position col goes with it. VV[col] is
                    // not needed again, because later columns only scan rows below col.
                    VV[maximum_row] = VV[col];
                }
                // A zero pivot after pivoting means the column is zero from col downward, so the
                // matrix is singular.
                if (LU[col][col] == 0)
                {
                    throw new ArithmeticException("Singular matrix");
                }

                for (int row = col + 1; row < n; row++)
                {
                    Matrix.row qTemp = LU[row];
                    // The multiplier is stored in place below the diagonal, where it becomes the L
                    // entry, and is then used to eliminate the rest of the row.
                    temp = qTemp[col] = qTemp[col] / LU[col][col];
                    for (int col2 = col + 1; col2 < n; col2++)
                        LU[row][col2] -= temp*LU[col][col2];
                }
            }
            return sign;
        }

        /// <summary>
        /// Solves L y = B, where L is the lower part of the packed matrix with an implied unit
        /// diagonal, so no division is needed. Entries on and above the diagonal are never read.
        /// </summary>
        private static Vector ForwardSub(Matrix L, Vector B)
        {
            Vector result = new Vector(B.Count);
            for (int row = 0; row < L.Rows(); row++)
            {
                double sum = 0;
                for (int col = 0; col < row; col++)
                    sum = sum + result[col]*L[row][col];
                result[row] = B[row] - sum;
            }
            return result;
        }

        /// <summary>
        /// Solves U x = B from the last row up, using the packed matrix's diagonal and upper part;
        /// the multipliers below the diagonal are never read.
        /// </summary>
        private static Vector BackSub(Matrix U, Vector B)
        {
            Vector result = new Vector(B.Count);
            for (int row = U.Rows() - 1; row >= 0; row--)
            {
                double sum = 0;
                // The loop includes col == row, but result[row] is still zero at that point, so
                // that term adds nothing.
                for (int col = U.Rows() - 1; col >= row; col--)
                    sum = sum + result[col]*U[row][col];
                result[row] = (B[row] - sum)/U[row][row];
            }
            return result;
        }

        /// <summary>
        /// Builds result[i] = V[RowPermutation[i]], which puts B into the row order the
        /// decomposition ended with.
        /// </summary>
        private static Vector PermuteRows(Vector V, Vector RowPermutation)
        {
            Vector result = new Vector(V.Count);
            for (int i = 0; i < V.Count; i++)
                result[i] = V[(int) RowPermutation[i]];
            return result;
        }

        #endregion

        #region LinearAlgebraLibrary

        /// <summary>
        /// The determinant of the original matrix is the product of the packed diagonal times the
        /// swap sign. For example, diagonal 2 and 3 with one swap gives 2*3*(-1) = -6.
        /// </summary>
        public static double Det(Matrix U, int sign)
        {
            double det = 1;
            for (int i = 0; i < U.Rows(); i++)
                det *= U[i][i];
            det *= sign;
            return det;
        }

        public static Vector Solve(Matrix L_U, Vector B, Vector RowPermutation)
        {
            // solution is based on
            // M =LU
            // Mx = b
            // LUx = b
            // where b = PermuteRows(Y)
            // and permute is a function that interchanges rows of vector Y according to RowPermutation
            // let Ux = q,
            // and solve Lq = PermuteRows(b) for q
            // then solve Ux = q for x

            // LUx = b
            Vector PermutedB, Q;
            // B must be permuted first, because the factors describe the row-swapped matrix.
            PermutedB = PermuteRows(B, RowPermutation);
            Q = ForwardSub(L_U, PermutedB);
            return BackSub(L_U, Q);
        }

        /// <summary>
        /// Solves once for each column of the identity; column j of the inverse is the solution for
        /// the j-th unit vector. A is read only for its dimensions.
        /// </summary>
        public static Matrix Invert(Matrix A, Matrix L_U, Vector RowPermutation)
        {
            Matrix Inverse = new Matrix(A.Rows(), A.Columns());
            Matrix I = new Matrix(A.Rows(), A.Columns());
            I.ToIdentity();
            Vector ColumnVector = new Vector(A.Columns());
            Vector Xj;
            for (int col = 0; col < A.Columns(); col++)
            {
                for (int row = 0; row < A.Rows(); row++)
                    ColumnVector[row] = I[row][col];
                Xj = LU.Solve(L_U, ColumnVector, RowPermutation);
                for (int row = 0; row < A.Rows(); row++)
                    Inverse[row][col] = Xj[row];
            }
            return Inverse;
        }

        public static Matrix GetLowerTriangular(Matrix LU)
        {
            int n = LU.Rows();
            // Starts from a copy of the packed matrix, sets the diagonal to 1 and clears
            // everything above it, leaving the multipliers below.
            Matrix L = new Matrix(LU);
            for (int diag = 0; diag < n; diag++)
            {
                L[diag][diag] = 1.0;
                for (int col = 0; col < diag; col++)
                    L[col][diag] = 0.0;
            }
            return L;
        }

        /// <summary>
        /// Row i of the result is row RowPermutation[i] of the identity, so that the result times
        /// the original matrix gives the row order the decomposition ended with.
        /// </summary>
        public static Matrix GetPermutation(Vector RowPermutation)
        {
            int n = RowPermutation.Count;
            Matrix E = new Matrix(n, n);
            E.ToIdentity();
            for (int row = 0; row < n; row++)
            {
                E[row][row] = 0.0;
                E[row][(int) RowPermutation[row]] = 1.0;
            }
            return E;
        }

        /// <summary>
        /// Copies the packed matrix and clears everything below the diagonal, leaving the upper
        /// factor.
        /// </summary>
        public static Matrix GetUpperTriangular(Matrix LU)
        {
            int n = LU.Rows();
            Matrix U = new Matrix(LU);
            for (int col = 0; col < n; col++)
            {
                for (int row = col + 1; row < n; row++)
                    U[row][col] = 0.0;
            }
            return U;
        }

        #endregion
    }
}
