/*
 * Tests Matrix, Vector, the linear solvers, the eigen solver and the SVD routines on small systems
 * that can be checked by hand. MatrixOf, VectorOf and AssertMatrix are internal so that
 * FitterTests can build inputs with them too. Matrices are indexed m[row][col] and sized through
 * Rows() and Columns(). System3 with right-hand side (8, -11, -3) has the solution (2, 3, -1) (row
 * 1 gives 4 + 3 + 1 = 8). It is reused by every solver, the inverse and the SVD routines, so each
 * must reach the same answer.
 */
using System;
using Rendario.LinearAlgebra;
using Xunit;

namespace Rendario.Tests
{
    public class LinearAlgebraTests
    {
        internal static Matrix MatrixOf(double[,] values)
        {
            // Rows and columns come from the array's two dimensions, and every cell is copied in.
            var m = new Matrix(values.GetLength(0), values.GetLength(1));
            for (int row = 0; row < m.Rows(); row++)
                for (int col = 0; col < m.Columns(); col++)
                    m[row][col] = values[row, col];
            return m;
        }

        internal static Vector VectorOf(params double[] values)
        {
            // Vector supports AddRange, so it is built empty and then filled with the values in
            // order.
            var v = new Vector();
            v.AddRange(values);
            return v;
        }

        internal static void AssertMatrix(double[,] expected, Matrix actual, int precision = 9)
        {
            // The shape is checked first, so a wrong size fails on the count instead of on an
            // out-of-range index.
            Assert.Equal(expected.GetLength(0), actual.Rows());
            Assert.Equal(expected.GetLength(1), actual.Columns());
            for (int row = 0; row < actual.Rows(); row++)
                for (int col = 0; col < actual.Columns(); col++)
                    Assert.Equal(expected[row, col], actual[row][col], precision);
        }

        private static readonly double[,] System3 = { { 2, 1, -1 }, { -3, -1, 2 }, { -2, 1, 2 } };

        [Fact]
        public void MatrixAndVectorProducts()
        {
            var a = MatrixOf(new double[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } });
            var b = MatrixOf(new double[,] { { 1, 0, 2 }, { 0, 1, 3 } });
            // A 3 x 2 times a 2 x 3 gives a 3 x 3. The top right entry is (1, 2) dotted with (2,
            // 3), which is 8.
            AssertMatrix(new double[,] { { 1, 2, 8 }, { 3, 4, 18 }, { 5, 6, 28 } }, a * b);
            AssertMatrix(new double[,] { { 1, 3, 5 }, { 2, 4, 6 } }, a.Transpose());
            AssertMatrix(new double[,] { { 2, 4 }, { 6, 8 }, { 10, 12 } }, 2 * a);
            AssertMatrix(new double[,] { { 2, 4 }, { 6, 8 }, { 10, 12 } }, a + a);
            AssertMatrix(new double[,] { { 0, 0 }, { 0, 0 }, { 0, 0 } }, a - a);
            // (1, 2) gives 1 + 4 = 5, 3 + 8 = 11 and 5 + 12 = 17.
            Assert.Equal(new[] { 5.0, 11, 17 }, a * VectorOf(1, 2));

            var u = VectorOf(1, 2, 3);
            var v = VectorOf(4, 5, 6);
            Assert.Equal(32, u.Dot(v));
            // The cross product is (2*6 - 3*5, 3*4 - 1*6, 1*5 - 2*4) = (-3, 6, -3).
            Assert.Equal(new[] { -3.0, 6, -3 }, u.CrossProduct(v));
            Assert.Equal(new[] { 5.0, 7, 9 }, u + v);
            Assert.Equal(new[] { 3.0, 3, 3 }, v - u);
            Assert.Equal(new[] { 0.5, 1, 1.5 }, u / 2);
            Assert.Equal(5, VectorOf(3, 4).Magnitude());
            // Entry [i][j] of the outer product is u[i] * v[j], so (1, 2) and (3, 4) give [[3, 4],
            // [6, 8]].
            AssertMatrix(new double[,] { { 3, 4 }, { 6, 8 } }, VectorOf(1, 2).OuterProduct(VectorOf(3, 4)));
        }

        [Fact]
        public void MismatchedSizesThrow()
        {
            var a = MatrixOf(new double[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } });
            // Two 3 x 2 matrices cannot be multiplied, and a 3-vector does not fit two columns.
            Assert.Throws<ArithmeticException>(() => a * a);
            Assert.Throws<ArithmeticException>(() => a * VectorOf(1, 2, 3));
            Assert.Throws<ArithmeticException>(() => VectorOf(1, 2).Dot(VectorOf(1)));
            Assert.Throws<ArithmeticException>(() => VectorOf(1, 2).OuterProduct(VectorOf(1)));
            // The cross product needs three components, so two-component vectors must throw.
            Assert.Throws<ArithmeticException>(() => VectorOf(1, 2).CrossProduct(VectorOf(1, 2)));
            Assert.Throws<ArithmeticException>(() => VectorOf(1, 2) + VectorOf(1));
            Assert.Throws<ArithmeticException>(() => VectorOf(1, 2) - VectorOf(1));
        }

        [Theory]
        [InlineData(SolverAlgorithm.GaussianElimination)]
        [InlineData(SolverAlgorithm.LU)]
        [InlineData(SolverAlgorithm.SVD)]
        public void SolveGivesTheSameSolutionWithEveryAlgorithm(SolverAlgorithm algorithm)
        {
            var a = MatrixOf(System3);
            var b = VectorOf(8, -11, -3);
            // Every algorithm value gets the same system and must give (2, 3, -1) to 9 decimals.
            var x = new LinearSystemSolver(a).Solve(b, algorithm);
            Assert.Equal(2, x[0], 9);
            Assert.Equal(3, x[1], 9);
            Assert.Equal(-1, x[2], 9);
            // The caller's matrix and vector are left as they were.
            AssertMatrix(System3, a, 15);
            Assert.Equal(new[] { 8.0, -11, -3 }, b);
        }

        [Fact]
        public void InverseTimesMatrixIsIdentity()
        {
            var a = MatrixOf(System3);
            // The product of the inverse and the matrix must be the identity to 9 decimals.
            AssertMatrix(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, new LinearSystemSolver(a).Inverse() * a);
        }

        [Theory]
        [InlineData(SolverAlgorithm.GaussianElimination)]
        [InlineData(SolverAlgorithm.LU)]
        public void SingularMatrixThrows(SolverAlgorithm algorithm)
        {
            // Row 2 is twice row 1, so the matrix is singular; elimination, LU and Inverse must
            // all throw ArithmeticException.
            var solver = new LinearSystemSolver(MatrixOf(new double[,] { { 1, 2, 3 }, { 2, 4, 6 }, { 1, 0, 1 } }));
            Assert.Throws<ArithmeticException>(() => solver.Solve(VectorOf(1, 2, 3), algorithm));
            Assert.Throws<ArithmeticException>(() => solver.Inverse());
        }

        [Fact]
        public void EigenSolverSortsAndNormalises()
        {
            var a = MatrixOf(new double[,] { { 1, 2 }, { 3, 4 } });
            var solver = new EigenSolver(a);
            var values = solver.GetRealEigenValues();
            var vectors = solver.GetEigenVectors();
            // The trace is 5 and the determinant -2, so the eigenvalues are (5 ± sqrt 33) / 2,
            // about 5.372 and -0.372, and the larger comes first.
            Assert.Equal((5 + Math.Sqrt(33)) / 2, values[0], 9);
            Assert.Equal((5 - Math.Sqrt(33)) / 2, values[1], 9);
            for (int col = 0; col < 2; col++)
            {
                // Eigenvectors are stored as columns, so column col is read across both rows.
                var v = VectorOf(vectors[0][col], vectors[1][col]);
                Assert.Equal(1, v.Magnitude(), 12);
                // Each vector has unit length, and its component of larger magnitude is positive.
                Assert.True(Math.Abs(v[0]) > Math.Abs(v[1]) ? v[0] > 0 : v[1] > 0);
                var av = a * v;
                // A times v must equal the eigenvalue times v, component by component.
                Assert.Equal(values[col] * v[0], av[0], 9);
                Assert.Equal(values[col] * v[1], av[1], 9);
            }
        }

        [Fact]
        public void SvdRebuildsTheMatrix()
        {
            var values = new double[,] { { 3, 1 }, { 1, 3 }, { 0, 2 } };
            var svd = new SVDSolver(MatrixOf(values));
            var u = svd.getUVectors();
            var w = svd.getSingularValues();
            var v = svd.getVVectors();
            var diagonal = new Matrix(2, 2);
            diagonal[0][0] = w[0];
            diagonal[1][1] = w[1];
            // U times the diagonal of singular values times V transposed must rebuild the 3 x 2
            // input.
            AssertMatrix(values, u * diagonal * v.Transpose());
        }

        [Fact]
        public void SvdSolvesInvertsAndGivesDeterminant()
        {
            var u = MatrixOf(System3);
            var w = new Vector(3);
            var v = new Matrix(3, 3);
            // svdcmp fills w and v, and u is then passed on as the U factor to svbksb and Invert.
            // The original matrix is therefore rebuilt from System3 for the inverse check.
            SVD.svdcmp(u, w, v);

            var x = new Vector(3);
            // Back-substitution with the factors must give the same (2, 3, -1) as the direct
            // solvers.
            SVD.svbksb(u, w, v, VectorOf(8, -11, -3), x);
            Assert.Equal(2, x[0], 9);
            Assert.Equal(3, x[1], 9);
            Assert.Equal(-1, x[2], 9);

            AssertMatrix(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, SVD.Invert(u, w, v, 1e-12) * MatrixOf(System3));
            // The determinant of System3 is -1; the singular values give its magnitude.
            Assert.Equal(1, SVD.Det(w, 1e-12), 9);
        }
    }
}
