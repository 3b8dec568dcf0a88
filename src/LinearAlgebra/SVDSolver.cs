/*
 * Wraps the singular value decomposition of one matrix and runs it lazily. The first call to any
 * getter runs SVD.svdcmp once, and later calls return the same U, V and singular values.
 */
using System;

namespace Rendario.LinearAlgebra
{
    [Serializable]
    public class SVDSolver
    {
        private Matrix U;
        private Matrix V;
        private Vector W;

        private bool isSolved;

        public SVDSolver(Matrix A)
        {
            // U holds the caller's matrix itself, not a copy, so the decomposition overwrites that
            // matrix with U.
            U = A;
            V = new Matrix(A.Columns(), A.Columns());
            W = new Vector(A.Columns());
        }

        public Matrix getUVectors()
        {
            if (!isSolved)
            {
                Solve();
            }
            return U;
        }

        public Matrix getVVectors()
        {
            if (!isSolved)
            {
                Solve();
            }
            return V;
        }

        public Vector getSingularValues()
        {
            if (!isSolved)
            {
                Solve();
            }
            return W;
        }

        private void Solve()
        {
            SVD.svdcmp(U, W, V);
            isSolved = true;
        }
    }
}
