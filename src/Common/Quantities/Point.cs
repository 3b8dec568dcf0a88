using System;

namespace Rendario.Common.Quantities
{
    /// <summary>
    /// A two-dimensional point whose coordinates are quantities; default(Point) has null X and Y.
    /// </summary>
    public struct Point<T> where T : Quantity<T>
    {
        public Point(T x, T y)
            : this()
        {
            X = x;
            Y = y;
        }

        public T X { get; private set; }

        public T Y { get; private set; }

        /// <summary>
        /// Gets the distance from the origin.
        /// </summary>
        public T Magnitude()
        {
            return X.Create(Math.Sqrt(DotProduct(this, this)));
        }

        public static Point<T> operator -(Point<T> left, Point<T> right)
        {
            return new Point<T>(left.X - right.X, left.Y - right.Y);
        }

        /// <summary>
        /// x1*x2 + y1*y2, taken in the base unit.
        /// </summary>
        public static double DotProduct(Point<T> left, Point<T> right)
        {
            return left.X.BaseValue * right.X.BaseValue + left.Y.BaseValue * right.Y.BaseValue;
        }

        /// <summary>
        /// The signed angle that turns from onto to, counter-clockwise positive, in (-180, 180]
        /// degrees.
        /// </summary>
        public static Angle AngleBetween(Point<T> from, Point<T> to)
        {
            double cross = from.X.BaseValue * to.Y.BaseValue - from.Y.BaseValue * to.X.BaseValue;
            double radians = Math.Atan2(cross, DotProduct(from, to));
            // Atan2 gives -pi only for a cross product of negative zero, which is the half turn.
            return new Angle(radians == -Math.PI ? Math.PI : radians, AngleUnit.Radian);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", X, Y);
        }
    }
}
