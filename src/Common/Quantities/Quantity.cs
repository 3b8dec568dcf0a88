/*
 * Shared base of Length and Angle. It holds the value in the base unit and carries the arithmetic
 * and comparison operators; each result is built through Create, so that Length + Length stays a
 * Length. Quantities are reference types, and == keeps comparing references.
 */
using System;

namespace Rendario.Common.Quantities
{
    public abstract class Quantity<T> where T : Quantity<T>
    {
        /// <summary>
        /// The value in the base unit of the quantity.
        /// </summary>
        internal readonly double BaseValue;

        protected Quantity(double baseValue)
        {
            BaseValue = baseValue;
        }

        /// <summary>
        /// Creates a quantity of the same kind from a value in the base unit.
        /// </summary>
        internal abstract T Create(double baseValue);

        public static T operator +(Quantity<T> left, Quantity<T> right)
        {
            return left.Create(left.BaseValue + right.BaseValue);
        }

        public static T operator -(Quantity<T> left, Quantity<T> right)
        {
            return left.Create(left.BaseValue - right.BaseValue);
        }

        public static T operator -(Quantity<T> right)
        {
            return right.Create(-right.BaseValue);
        }

        public static T operator *(double left, Quantity<T> right)
        {
            return right.Create(left * right.BaseValue);
        }

        public static T operator /(Quantity<T> left, double right)
        {
            return left.Create(left.BaseValue / right);
        }

        public static bool operator >(Quantity<T> left, Quantity<T> right)
        {
            return left.BaseValue > right.BaseValue;
        }

        public static bool operator <(Quantity<T> left, Quantity<T> right)
        {
            return left.BaseValue < right.BaseValue;
        }
    }
}
