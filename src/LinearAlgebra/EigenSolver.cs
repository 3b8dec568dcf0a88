/*
 * Eigenvalues and eigenvectors of a general real square matrix, computed by MathNet.Numerics. The
 * eigenvalues' real parts are sorted from largest to smallest and the eigenvectors are the columns
 * in that same order. Each eigenvector has unit length and its component of largest magnitude
 * positive, so that the vectors of similar matrices agree in sign.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Rendario.LinearAlgebra
{
    public class EigenSolver
    {
        private Vector eigenValues;
        private Matrix eigenVectors;

        public EigenSolver(Matrix A)
        {
            int n = A.Rows();
            double[,] data = new double[n, n];
            for (int row = 0; row < n; row++)
                for (int col = 0; col < n; col++)
                    data[row, col] = A[row][col];
            var evd = Matrix<double>.Build.DenseOfArray(data).Evd();

            int[] order = Enumerable.Range(0, n).OrderByDescending(i => evd.EigenValues[i].Real).ToArray();
            eigenValues = new Vector(n);
            eigenVectors = new Matrix(n, n);
            for (int col = 0; col < n; col++)
            {
                eigenValues[col] = evd.EigenValues[order[col]].Real;
                var v = evd.EigenVectors.Column(order[col]).Normalize(2);
                if (v[v.AbsoluteMaximumIndex()] < 0)
                    v = -v;
                for (int row = 0; row < n; row++)
                    eigenVectors[row][col] = v[row];
            }
        }

        public Vector GetRealEigenValues()
        {
            return eigenValues;
        }

        public Matrix GetEigenVectors()
        {
            return eigenVectors;
        }
    }
}
