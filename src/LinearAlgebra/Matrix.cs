/*
 * Dense matrix of doubles stored as one array per row. Indexing a matrix yields a row wrapper that
 * shares that row's array, so m[r][c] reads and writes the matrix directly. Assigning a row
 * replaces the array reference rather than copying the values. The arithmetic operators and
 * Transpose always build new matrices, while ZeroArray and ToIdentity change this one in place.
 */
using System;

namespace Rendario.LinearAlgebra
{
    [Serializable]
    public class Matrix
    {
        private int columns_;
        /// <summary>
        /// data_[r] is the array for row r; every row is created with exactly columns_ elements.
        /// </summary>
        private double[][] data_;
        private int rows_;

        #region Constructors

        public Matrix(int rows, int columns)
        {
            rows_ = rows;
            columns_ = columns;
            data_ = new double[rows][];
            for (int row = 0; row < rows; row++)
                data_[row] = new double[columns];
        }

        /// <summary>
        /// Makes a deep copy: new row arrays are allocated and filled element by element, so later
        /// changes to either matrix do not reach the other.
        /// </summary>
        public Matrix(Matrix m)
            : this(m.Rows(), m.Columns())
        {
            for (int row = 0; row < m.Rows(); row++)
                for (int col = 0; col < m.Columns(); col++)
                    this[row][col] = m[row][col];
        }

        #endregion

        #region Accessor Methods
        /// <summary>
        /// Thin view over one row array. It holds no copy, so writes through it change the matrix
        /// the array came from.
        /// </summary>
        public class row
        {
            private double[] data_;

            public row(double[] data)
            {
                data_ = data;
            }
            public double this[int i]
            {
                get { return data_[i]; }
                set { data_[i] = value; }
            }
            public double[] get_row()
            {
                return data_;
            }

        }
        public row this[int i]
        {
            get
            {
                // Returns a fresh wrapper on every call, but always around the same underlying
                // array.
                return new row(data_[i]);
            }
            set
            {
                // Stores the given row's array itself. If that row came from another row of this
                // matrix, both indices share one array until one of them is reassigned.
                data_[i] = value.get_row();
            }
        }


        public int Rows()
        {
            return rows_;
        }

        public int Columns()
        {
            return columns_;
        }

        public void ZeroArray()
        {
            for (int row = 0; row < rows_; row++)
                for (int col = 0; col < columns_; col++)
                    data_[row][col] = 0.0;
        }

        public void ToIdentity()
        {
            for (int row = 0; row < rows_; row++)
            {
                for (int col = 0; col < columns_; col++)
                    data_[row][col] = 0.0;
                // Writes data_[row][row] for every row, so it expects at least as many columns as
                // rows.
                data_[row][row] = 1.0;
            }
        }

        public bool IsMatrixSymmetric()
        {
            if (rows_ != columns_)
                return false;
            // Compares exact double values with no tolerance. Only pairs with col >= row are
            // checked, which covers every mirrored pair.
            for (int row = 0; row < rows_ - 1; row++)
                for (int col = row; col < rows_; col++)
                    if (data_[row][col] != data_[col][row])
                        return false;
            return true;
        }

        public Matrix Transpose()
        {
            Matrix result = new Matrix(columns_, rows_);
            for (int row = 0; row < rows_; row++)
                for (int col = 0; col < columns_; col++)
                    result[col][row] = data_[row][col];
            return result;
        }

        #endregion

        #region Mathematical Operators

        public static Matrix operator *(Matrix A, Matrix B)
        {
            // The inner dimensions must match: an r×k matrix times a k×c matrix gives an r×c
            // result.
            if (A.Columns() != B.Rows())
            {
                throw new ArithmeticException(
                    "Mat1.rows must == Mat2.Cols AND Mat1.cols == Mat2.rows");
            }

            Matrix result = new Matrix(A.Rows(), B.Columns());
            for (int row = 0; row < A.Rows(); row++)
            {
                for (int col = 0; col < B.Columns(); col++)
                {
                    for (int i = 0; i < B.Rows(); i++)
                    {
                        // Accumulates into result, relying on a new Matrix starting at all zeros.
                        result[row][col] += A[row][i]*B[i][col];
                    }
                }
            }
            return result;
        }

        public static Vector operator *(Matrix A, Vector V)
        {
            // V's Count must equal the column count; the result has one entry per row.
            if (A.Columns() != V.Count)
            {
                throw new ArithmeticException("Mat1.rows must == Vec.Count");
            }

            Vector result = new Vector(A.Rows());
            for (int row = 0; row < A.Rows(); row++)
                for (int i = 0; i < V.Count; i++)
                    result[row] += A[row][i]*V[i];

            return result;
        }

        public static Matrix operator *(Matrix A, double C)
        {
            Matrix result = new Matrix(A.Rows(), A.Columns());
            // Adds onto a zero-filled result, so this is the same as assigning A[row][col]*C.
            for (int row = 0; row < A.Rows(); row++)
                for (int col = 0; col < A.Columns(); col++)
                    result[row][col] += A[row][col]*C;

            return result;
        }

        public static Matrix operator *(double C, Matrix A)
        {
            return A*C;
        }

        public static Matrix operator +(Matrix A, Matrix B)
        {
            // There is no dimension check. The result takes A's shape and B is indexed with it, so
            // B needs at least as many rows and columns as A.
            Matrix result = new Matrix(A.Rows(), A.Columns());
            for (int row = 0; row < A.Rows(); row++)
                for (int col = 0; col < A.Columns(); col++)
                    result[row][col] = A[row][col] + B[row][col];
            return result;
        }

        public static Matrix operator -(Matrix A, Matrix B)
        {
            Matrix result = new Matrix(A.Rows(), A.Columns());
            for (int row = 0; row < A.Rows(); row++)
                for (int col = 0; col < A.Columns(); col++)
                    result[row][col] = A[row][col] - B[row][col];
            return result;
        }

        #endregion

        #region To String

        /// <summary>
        /// Values are separated by single spaces and each row ends with CRLF. Numbers are formatted
        /// by String.Format using the current culture.
        /// </summary>
        public string ToMatrixString()
        {
            string result = "";
            for (int row = 0; row < rows_; row++)
            {
                for (int col = 0; col < columns_ - 1; col++)
                    result += String.Format("{0} ", data_[row][col]);
                result += String.Format("{0}\r\n", data_[row][columns_ - 1]);
            }
            return result;
        }

        #endregion
    }
}
