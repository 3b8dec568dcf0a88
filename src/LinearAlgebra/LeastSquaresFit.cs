/*
 * Finds the x that minimises |A x - B| for an m×n matrix A with m >= n, through the singular value
 * decomposition of a copy of A. A zero singular value adds nothing to x, as in SVD.svbksb.
 */

namespace Rendario.LinearAlgebra
{
    public class LeastSquaresFit
    {
        private Matrix A;

        public LeastSquaresFit(Matrix A)
        {
            this.A = A;
        }

        public Vector Solve(Vector B)
        {
            // svdcmp overwrites its input with U, so the solver gets a copy of A.
            SVDSolver svd = new SVDSolver(new Matrix(A));
            Vector X = new Vector(A.Columns());
            SVD.svbksb(svd.getUVectors(), svd.getSingularValues(), svd.getVVectors(), B, X);
            return X;
        }
    }
}
