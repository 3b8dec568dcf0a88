/*
 * Solves the square system A x = B by Gaussian elimination, by LU decomposition or by singular
 * value decomposition, and inverts A through LU. The caller's matrix and vector are never
 * changed. A singular matrix throws ArithmeticException, except that the SVD solve treats a zero
 * singular value as LeastSquaresFit does.
 */
using System;

namespace Rendario.LinearAlgebra
{
    public class LinearSystemSolver
    {
        private Matrix A;

        public LinearSystemSolver(Matrix A)
        {
            this.A = A;
        }

        public Vector Solve(Vector B, SolverAlgorithm algorithm)
        {
            if (algorithm == SolverAlgorithm.GaussianElimination)
                return GaussianElimination(B);
            if (algorithm == SolverAlgorithm.LU)
            {
                Vector RowPermutation;
                Matrix L_U = DecomposeLU(out RowPermutation);
                return LU.Solve(L_U, B, RowPermutation);
            }
            return new LeastSquaresFit(A).Solve(B);
        }

        public Matrix Inverse()
        {
            Vector RowPermutation;
            Matrix L_U = DecomposeLU(out RowPermutation);
            return LU.Invert(A, L_U, RowPermutation);
        }

        private Matrix DecomposeLU(out Vector RowPermutation)
        {
            Matrix L_U = new Matrix(A.Rows(), A.Columns());
            RowPermutation = new Vector(A.Rows());
            LU.DecomposeLU(A, L_U, RowPermutation);
            return L_U;
        }

        /// <summary>
        /// Eliminates below the diagonal on copies of A and B, taking as pivot the row with the
        /// largest magnitude in the column, then substitutes back from the last row up.
        /// </summary>
        private Vector GaussianElimination(Vector B)
        {
            int n = A.Rows();
            Matrix M = new Matrix(A);
            Vector X = new Vector(B);
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < n; row++)
                {
                    if (Math.Abs(M[row][col]) > Math.Abs(M[pivot][col]))
                        pivot = row;
                }
                if (M[pivot][col] == 0)
                {
                    throw new ArithmeticException("Singular matrix");
                }

                Matrix.row qTemp = M[col];
                M[col] = M[pivot];
                M[pivot] = qTemp;
                double temp = X[col];
                X[col] = X[pivot];
                X[pivot] = temp;

                for (int row = col + 1; row < n; row++)
                {
                    double factor = M[row][col] / M[col][col];
                    for (int col2 = col; col2 < n; col2++)
                        M[row][col2] -= factor * M[col][col2];
                    X[row] -= factor * X[col];
                }
            }

            for (int row = n - 1; row >= 0; row--)
            {
                for (int col = row + 1; col < n; col++)
                    X[row] -= M[row][col] * X[col];
                X[row] /= M[row][row];
            }
            return X;
        }
    }
}
