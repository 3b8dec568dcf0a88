using System;
using Rendario.Common.Quantities;
using Rendario.Types;

namespace Rendario.AppliedMath
{
    public class MatrixD : ICloneable
    {
        private double _11;
        private double _12;
        private double _21;
        private double _22;

        /// <summary>
        /// Any determinant at or below this magnitude is treated as singular.
        /// </summary>
        private readonly double _singularityThreshold = 4.940656e-318;

        public MatrixD()
        {
            _11 = 1.0;
            _12 = 0.0;
            _21 = 0.0;
            _22 = 1.0;
        }

        public MatrixD(MatrixD matrix)
        {
            _11 = matrix._11;
            _12 = matrix._12;
            _21 = matrix._21;
            _22 = matrix._22;
        }

        public MatrixD(double a11, double a12, double a21, double a22)
        {
            _11 = a11;
            _12 = a12;
            _21 = a21;
            _22 = a22;
        }

        public static DoublePoint operator *(MatrixD left, DoublePoint right)
        {
            return new DoublePoint(left._11 * right.X + left._12 * right.Y, left._21 * right.X + left._22 * right.Y);
        }


        public void MultiplyWithVector(double vectorX, double vectorY, out double resultX, out double resultY)
        {
            var result = this * new DoublePoint(vectorX, vectorY);
            resultX = result.X;
            resultY = result.Y;
        }
        public static MatrixD operator *(MatrixD left, MatrixD right)
        {
            // Element 11 = a11*b11 + a12*b21
            // Element 12 = a11*b12 + a12*b22
            // Element 21 = a21*b11 + a22*b21
            // Element 22 = a21*b12 + a22*b22
            return new MatrixD(left._11*right._11 + left._12*right._21,
                               left._11*right._12 + left._12*right._22,
                               left._21*right._11 + left._22*right._21,
                               left._21*right._12 + left._22*right._22);
        }

        public static Point<Length> operator *(MatrixD left, Point<Length> right)
        {
            return new Point<Length>(left._11 * right.X + left._12 * right.Y, left._21 * right.X + left._22 * right.Y);
        }

        public static MatrixD operator -(MatrixD right)
        {
            return new MatrixD(-right._11, -right._12, -right._21, -right._22);
        }

        public double Element11
        {
            get { return _11; }
            set { _11 = value; }
        }

        public double Element12
        {
            get { return _12; }
            set { _12 = value; }
        }

        public double Element21
        {
            get { return _21; }
            set { _21 = value; }
        }

        public double Element22
        {
            get { return _22; }
            set { _22 = value; }
        }

        public double Det { get { return _11 * _22 - _12 * _21; } }

        /// <summary>
        /// If matrix is not singular, then this method "replaces" matrix with its inverse.
        /// Otherwise InvalidOperationException is thrown.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if this matrix is singular.</exception>
        public void Invert()
        {
            if (IsSingular)
            {
                throw new InvalidOperationException(String.Format("Singular matrix cannot be inverted. Type: {0}",
                                                                  GetType().AssemblyQualifiedName));
            }
            // Inverse formula for a 2×2 matrix: [d −b; −c a] / det. _11 is saved first because _22
            // is overwritten.
            double determinant = Det;

            double temp = _11;

            _11 = _22 / determinant;
            _22 = temp / determinant;

            _12 = -_12 / determinant;
            _21 = -_21 / determinant;
        }

        public bool IsSingular
        {
            get { return Math.Abs(Det) <= _singularityThreshold; }
        }

        public virtual object Clone()
        {
            return new MatrixD(this);
        }
    }

    /// <summary>
    /// CCW rotation matrix
    /// </summary>
    public class MatrixRotD : MatrixD
    {
        /// <summary>
        /// The angle is in degrees. Rotation is counter-clockwise in a y-up frame.
        /// </summary>
        public MatrixRotD(double rotationAngle)
        {
            double radians = ConvertUnit.RadianFromDegree(rotationAngle);
            Element11 = Math.Cos(radians);
            Element21 = Math.Sin(radians);
            Element12 = -Element21;
            Element22 = Element11;
        }


        /// <summary>
        /// Y is negated before and after the rotation, so the rotation appears counter-clockwise on
        /// screen in y-down image coordinates.
        /// </summary>
        public Point<Length> RotatePointInGraphicCoordinate(Point<Length> p)
        {
            //we need to rotate a point in graph non-cartesian coordinates:
            var pointInCartesianCoord =  new Point<Length>(p.X, -p.Y);
            var rotated = this*pointInCartesianCoord;
            return new Point<Length>(rotated.X, -rotated.Y);
        }
    }

    public class MatrixLinearD : MatrixD
    {
        #region Public Enums.

        public enum Order
        {
            /// <summary>
            /// Row or column 1.
            /// </summary>
            First = 1,
            /// <summary>
            /// Row or column 2.
            /// </summary>
            Second = 2
        }

        #endregion

        #region Constructors.

        public MatrixLinearD()
        {
        }

        public MatrixLinearD(MatrixD matrix) : base(matrix) 
        {
        }

        /// <summary>
        /// The parameterless base constructor runs first and sets the identity, and the element
        /// values then overwrite it.
        /// </summary>
        public MatrixLinearD(double a11, double a12, double a21, double a22)
        {
            Element11 = a11;
            Element12 = a12;
            Element21 = a21;
            Element22 = a22;
        }

        #endregion

        #region Public Methods.

        /// <summary>
        /// Sets given row elements of this matrix with given row.
        /// </summary>
        /// <param name="index">Sets this row in this matrix.</param>
        /// <param name="row">Used to get values to set.</param>
        /// <returns>This instance of the matrix.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if row does not exist in this matrix.</exception>
        public MatrixLinearD SetRow(Order index, DoublePoint row)
        {
            switch (index)
            {
                case Order.First:
                    Element11 = row.X;
                    Element12 = row.Y;
                    break;
                case Order.Second:
                    Element21 = row.X;
                    Element22 = row.Y;
                    break;
                // Only reached for a value cast outside Order; ValidateIndex then throws.
                default:
                    ValidateIndex(index);
                    break;
            }
            return this;
        }

        /// <summary>
        /// Sets given column elements of this matrix with given column.
        /// </summary>
        /// <param name="index">Sets this column in this matrix.</param>
        /// <param name="column">Used to get values to set.</param>
        /// <returns>This instance of the matrix.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if column does not exist in this matrix.</exception>
        public MatrixLinearD SetColumn(Order index, DoublePoint column)
        {
            switch (index)
            {
                case Order.First:
                    Element11 = column.X;
                    Element21 = column.Y;
                    break;
                case Order.Second:
                    Element12 = column.X;
                    Element22 = column.Y;
                    break;
                default:
                    ValidateIndex(index);
                    break;
            }
            return this;
        }

        #endregion

        #region Overrides.

        public override object Clone()
        {
            return new MatrixLinearD(this);
        }

        #endregion

        /// <summary>
        /// Validates row or column index.
        /// </summary>
        /// <param name="index">Is validated.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if index is not defined in Order enumerator.</exception>
        private static void ValidateIndex(Order index)
        {
            if (!Enum.IsDefined(index.GetType(), index))
            {
                throw new ArgumentOutOfRangeException("index", index, "Row or column index is out of range.");
            }
        }
    }
}
