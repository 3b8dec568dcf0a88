/*
 * Decides whether two floating-point numbers are equal within a tolerance and otherwise orders
 * them, returning -1, 0 or 1. The static overloads measure closeness in tics, the count of
 * representable values between the numbers, found by reading each number's bits as an integer; the
 * instance overload with a precision uses an absolute difference instead. The IComparer
 * implementation unboxes two Single or two Double values and forwards them with DefaultTolerance,
 * so the class can sort collections of boxed floats.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Rendario
{
    /// <summary>
    /// Compares two values either as Single or Double.
    /// </summary>
    public class RangeComparer : IComparer
    {
        /// <summary>
        /// Default number of tics difference to consider values the same
        /// </summary>
        public const int DefaultTolerance = 5;    // Default number of tics difference to consider values the same

        /// <summary>
        /// Comare double to as double with a given precision.
        /// </summary>
        /// <param name="double1">the value</param>
        /// <param name="double2">the comparison value</param>
        /// <param name="precision">precision</param>
        /// <returns>-1, 0, 1 if double1 is less, the same, or larger</returns>
        public Int32 Compare(Double double1, Double double2, Double precision)
        {
            // Absolute tolerance: with precision 0.01, comparing 1.005 with 1.0 gives 0, while
            // 1.02 with 1.0 gives 1 because the difference exceeds the precision.
            var difference = double1 - double2;

            return (Math.Abs(difference) <= precision)
                                  ? 0
                                  : (difference > precision) ? 1 : -1;
        }

        /// <summary>
        /// Compares two doubles with the default tolerance.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="compareToValue">the comparison value</param>
        /// <returns>-1, 0, 1 if value is less, the same, or larger</returns>
        public static Int32 Compare(Double value, Double compareToValue)
        {
            Int64 difference;
            // The tic count is computed but discarded by this overload and by the one below.
            return Compare(value, compareToValue, DefaultTolerance, out difference);
        }

        /// <summary>
        /// Compares two doubles with the given tolerance in tics.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="compareToValue">the comparison value</param>
        /// <param name="tolerance">number of tics difference to consider values the same</param>
        /// <returns>-1, 0, 1 if value is less, the same, or larger</returns>
        public static Int32 Compare(Double value, Double compareToValue, Int32 tolerance)
        {
            Int64 difference;
            return Compare(value, compareToValue, tolerance, out difference);
        }

        /// <summary>
        /// Compares two doubles with the given tolerance in tics.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="compareToValue">the comparison value</param>
        /// <param name="tolerance">number of tics difference to consider values the same</param>
        /// <param name="difference">number of tics between the values</param>
        /// <returns>-1, 0, 1 if value is less, the same, or larger</returns>
        public static Int32 Compare(Double value, Double compareToValue, Int32 tolerance, out Int64 difference)
        {
            // For two positive doubles, neighbouring representable values have bit patterns one
            // apart, so the integer distance counts tics; e.g. 1.0 and the next double above it
            // are one tic apart and compare as 0 with the default tolerance of 5.
            var valueBits = BitConverter.DoubleToInt64Bits(value);
            var compareToBits = BitConverter.DoubleToInt64Bits(compareToValue);

            if (valueBits < 0L)
                valueBits = Int64.MinValue - valueBits;
            if (compareToBits < 0L)
                compareToBits = Int64.MinValue - compareToBits;

            // Opposite signs can be further apart than Int64 holds, so the distance is taken in
            // Decimal and capped at Int64.MaxValue.
            difference = (Int64)Math.Min(Int64.MaxValue, Math.Abs((Decimal)valueBits - compareToBits));

            // Within tolerance the values count as equal whichever is larger; outside it the
            // ordinary numeric comparison decides.
            if (difference <= tolerance)
                return 0;
            if (value > compareToValue)
                return 1;
            if (value < compareToValue)
                return -1;

            // Reached only when neither operand is greater or less, as when one is NaN;
            // Double.CompareTo then orders NaN below every number and equal to NaN.
            return value.CompareTo(compareToValue);
        }

        /// <summary>
        /// Compares two singles with the default tolerance.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="compareToValue">the comparison value</param>
        /// <returns>-1, 0, 1 if value is less, the same, or larger</returns>
        public static Int32 Compare(Single value, Single compareToValue)
        {
            Int64 difference;
            // Widens to Double, so the default tolerance here counts double tics, which are much
            // finer than the single tics counted by the Single overloads that take a tolerance.
            return Compare((Double)value, (Double)compareToValue, DefaultTolerance, out difference);
        }

        /// <summary>
        /// Compares two singles with the given tolerance in tics.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="compareToValue">the comparison value</param>
        /// <param name="tolerance">number of tics difference to consider values the same</param>
        /// <returns>-1, 0, 1 if value is less, the same, or larger</returns>
        public static Int32 Compare(Single value, Single compareToValue, Int32 tolerance)
        {
            Int32 difference;
            return Compare(value, compareToValue, tolerance, out difference);
        }

        /// <summary>
        /// Compares two singles with the given tolerance in tics.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="compareToValue">the comparison value</param>
        /// <param name="tolerance">number of tics difference to consider values the same</param>
        /// <param name="difference">number of tics between the values</param>
        /// <returns>-1, 0, 1 if value is less, the same, or larger</returns>
        public static Int32 Compare(Single value, Single compareToValue, Int32 tolerance, out Int32 difference)
        {
            // Works in 32-bit integers through the overlaid struct rather than BitConverter.
            var valueBits = FloatBitReinterpreter.Convert(value);
            var compareToBits = FloatBitReinterpreter.Convert(compareToValue);

            // Subtracting a negative pattern from Int32.MinValue mirrors negative floats below
            // zero so integer order follows numeric order across the sign: -1.0f maps to the
            // negative of 1.0f's pattern, and -0.0f and +0.0f both map to 0, zero tics apart.
            if (valueBits < 0)
                valueBits = Int32.MinValue - valueBits;
            if (compareToBits < 0)
                compareToBits = Int32.MinValue - compareToBits;

            // The distance is taken in Int64, because opposite signs can be further apart than
            // Int32 holds, and capped at Int32.MaxValue.
            difference = (Int32)Math.Min(Int32.MaxValue, Math.Abs((Int64)valueBits - compareToBits));

            if (difference <= tolerance)
                return 0;
            if (value > compareToValue)
                return 1;
            if (value < compareToValue)
                return -1;

            return value.CompareTo(compareToValue);
        }

        /// <summary>
        /// Compares two boxed values, which must both be Single or both be Double.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="compareToValue">the comparison value</param>
        /// <returns>-1, 0, 1 if value is less, the same, or larger</returns>
        public Int32 Compare(object value, object compareToValue)
        {
            // Two nulls are equal and a null sorts below any Single or Double; a null paired with
            // any other type throws ArgumentException.
            if (value == null && compareToValue == null)
                return 0;

            if (value == null)
            {
                if (compareToValue is Single || compareToValue is Double)
                    return -1;
                throw new ArgumentException("Object must be of type Single or Double.", "y");
            }

            if (compareToValue == null)
            {
                if (value is Single || value is Double)
                    return 1;
                throw new ArgumentException("Object must be of type Single or Double.", "x");
            }

            // Both operands must share one type; a Single with a Double, or any non-floating type,
            // reaches the final throw.
            if (value is Double && compareToValue is Double)
                return Compare((Double)value, (Double)compareToValue, DefaultTolerance);

            if (value is Single && compareToValue is Single)
                return Compare((Single)value, (Single)compareToValue, DefaultTolerance);

            throw new ArgumentException("X and Y must be of the same type.");
        }

        /// <summary>
        /// Reinterprets the bits of a Single as an Int32 and back.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct FloatBitReinterpreter
        {
            /// <summary>
            /// Both fields sit at offset zero, so writing f and reading i yields the float's raw 32
            /// bits.
            /// </summary>
            [FieldOffset(0)]
            private Single f;

            [FieldOffset(0)]
            private Int32 i;

            public static Int32 Convert(Single f)
            {
                return new FloatBitReinterpreter(f).i;
            }

            public static Single Convert(Int32 i)
            {
                return new FloatBitReinterpreter(i).f;
            }

            private FloatBitReinterpreter(Single f)
            {
                // A struct constructor must assign every field, so the overlaid partner is zeroed
                // first and then overwritten by the real value.
                i = 0;
                this.f = f;
            }

            private FloatBitReinterpreter(Int32 i)
            {
                f = 0f;
                this.i = i;
            }
        }
    }
}
