/*
 * Vector of doubles built on List<double>, so it keeps list behaviour such as Add and a Count that
 * can change. The constructors fill positions with zeros so indexing works at once. Every
 * arithmetic operator returns a new vector and checks lengths wherever two vectors meet.
 */
using System;
using System.Collections.Generic;

namespace Rendario.LinearAlgebra
{
    [Serializable]
    public class Vector : List<double>
    {
        #region Constructors

        public Vector()
        {
        }

        /// <summary>
        /// Reserves capacity first, then adds size zeros; a List indexer throws unless an element
        /// already exists at that position.
        /// </summary>
        public Vector(int size) : base(size)
        {
            for (int i = 0; i < size; i++)
                Add(0.0);
        }

        /// <summary>
        /// Copies the values, so the new vector does not share storage with v.
        /// </summary>
        public Vector(Vector v) : this(v.Count)
        {
            for (int i = 0; i < Count; i++)
                this[i] = v[i];
        }

        #endregion

        #region Public Methods

        public int Size()
        {
            return Count;
        }
        public string ToVectorString()
        {
            string result = "";
            for (int i = 0; i < Count; i++)
            {
                result += String.Format("{0} ", this[i]);
            }
            return result;
        }

        /// <summary>
        /// Sums the pairwise products; two empty vectors give 0.
        /// </summary>
        public double Dot(Vector V2)
        {
            if (Count != V2.Count)
            {
                throw new ArithmeticException(
                    "Dot product require vectors have same number of elements");
            }

            double result = 0;
            for (int i = 0; i < Count; i++)
            {
                result += this[i]*V2[i];
            }
            return result;
        }

        /// <summary>
        /// Builds a Count×Count matrix with entry [row][col] = this[row]*V2[col]. For example,
        /// (1,2) with (3,4) gives rows (3,4) and (6,8). Both lengths must be equal.
        /// </summary>
        public Matrix OuterProduct(Vector V2)
        {
            if (Count != V2.Count)
            {
                throw new ArithmeticException(
                    "Dot product require vectors have same number of elements");
            }

            Matrix result = new Matrix(Count, Count); // result = this*V2'

            for (int row = 0; row < Count; row++)
                for (int col = 0; col < V2.Count; col++)
                    result[row][col] = V2[col]*this[row];
            return result;
        }

        /// <summary>
        /// Euclidean length: the square root of the sum of squares.
        /// </summary>
        public double Magnitude()
        {
            double result = 0;
            for (int i = 0; i < Count; i++)
                result += this[i]*this[i];
            return Math.Sqrt(result);
        }

        /// <summary>
        /// Defined only for 3-element vectors. For example, (1,0,0) x (0,1,0) gives result[2] = 1*1
        /// - 0*0 = 1, so the result is (0,0,1).
        /// </summary>
        public Vector CrossProduct(Vector v2)
        {
            if (Count != 3 || v2.Count != 3)
            {
                throw new ArithmeticException(
                    "Cross product require v1 and v2 contain 3 elements");
            }

            Vector result = new Vector(3);
            // u x v = | u1 u2 u3 | = (u2v3 - u3v2)i + (u3v1 - u1v3)j + (u1v2 - u2v1)k
            //         | v1 v2 v3 |
            result[0] = this[1]*v2[2] - this[2]*v2[1];
            result[1] = this[2]*v2[0] - this[0]*v2[2];
            result[2] = this[0]*v2[1] - this[1]*v2[0];
            return result;
        }

        #endregion

        #region Mathmatical operators

        public static Vector operator +(Vector A, Vector B)
        {
            if (A.Count != B.Count)
            {
                throw new ArithmeticException(
					"Vector addend and augend must be of the same length");
            }

            Vector result = new Vector(A.Count);
            for (int i = 0; i < A.Count; i++)
                result[i] = A[i] + B[i];
            return result;
        }

        public static Vector operator -(Vector A, Vector B)
        {
            if (A.Count != B.Count)
            {
					throw new ArithmeticException(
					"Vector subtrahend and minuend must be of the same length");
            }

            Vector result = new Vector(A.Count);
            for (int i = 0; i < A.Count; i++)
                result[i] = A[i] - B[i];
            return result;
        }

        public static Vector operator *(Vector A, double c)
        {
            Vector result = new Vector(A.Count);
            for (int i = 0; i < A.Count; i++)
                result[i] = A[i]*c;
            return result;
        }

        public static Vector operator *(double c, Vector A)
        {
            return A*c;
        }

        /// <summary>
        /// Division by zero is not checked; with doubles it yields infinity or NaN instead of an
        /// exception.
        /// </summary>
        public static Vector operator /(Vector A, double c)
        {
            Vector result = new Vector(A.Count);
            for (int i = 0; i < A.Count; i++)
                result[i] = A[i]/c;
            return result;
        }

        /// <summary>
        /// Divides c by each element, so 6 / (2,3) gives (3,2); a zero element yields infinity or
        /// NaN.
        /// </summary>
        public static Vector operator /(double c, Vector A)
        {
            Vector result = new Vector(A.Count);
            for (int i = 0; i < A.Count; i++)
                result[i] = c/A[i];
            return result;
        }

        #endregion
    }
}
