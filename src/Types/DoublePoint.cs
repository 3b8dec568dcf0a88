/*
 * Defines a mutable two-dimensional point of doubles with component-wise arithmetic, a finiteness
 * check, and implicit conversions to and from Point<Length>. The TypeConverter attribute ties it
 * to DoublePointConverter. That converter lets designers show X and Y as sub-properties, read and
 * write the point as two numbers joined by the culture's list separator, and serialise it to code
 * through its (double, double) constructor. Arithmetic follows IEEE double rules and never throws,
 * so results may hold NaN or infinities. IsValidNumber and AssertRange are how callers detect
 * those values.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Rendario.Common.Quantities;

namespace Rendario.Types
{
    [Serializable]
    [TypeConverter(typeof(DoublePointConverter))]
    public struct DoublePoint
    {
        #region Private data members
        /// <summary>
        /// This is the shared origin value returned by NULL; because the type is a struct, each
        /// read yields a copy, so changing the result never alters this field.
        /// </summary>
        static readonly DoublePoint _NullVector;

        private double _x;

        private double _y;
        #endregion

        #region Constructors
        static DoublePoint()
        {
            _NullVector = new DoublePoint(0, 0);
        }

        /// <summary>
        /// Constructor to set the values explicitedly 
        /// </summary>
        /// <param name="XY">X- and Y-Value</param>
        public DoublePoint(Point XY)
        {
            // Converting Int32 to double is exact, so no precision is lost from the Point.
            _x = Convert.ToDouble(XY.X);
            _y = Convert.ToDouble(XY.Y);
        }

        public DoublePoint(Int32 X, Int32 Y)
        {
            _x = Convert.ToDouble(X);
            _y = Convert.ToDouble(Y);
        }

        /// <summary>
        /// Constructor to set the values explicitedly 
        /// </summary>
        /// <param name="x">X-Value</param>
        /// <param name="y">Y-Value</param>
        public DoublePoint(double X, double Y)
        {
            _x = X;
            _y = Y;
        }

        /// <summary>
        /// Returns a new value with the same coordinates; plain assignment of this struct makes a
        /// copy as well.
        /// </summary>
        public DoublePoint CopyTo()
        {
            return new DoublePoint(_x, _y);
        }
        #endregion

        #region public Members
        /// <summary>
        /// Gets or sets X-Value of this point instance.
        /// </summary>
        /// <remarks>
        /// Can be any double value.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double X
        {
            get { return _x; }
            // The setters change the value in place; applied to a copy, such as the value returned
            // by NULL or by a property, the change affects only that copy.
            set { this._x = value; }
        }

        /// <summary>
        /// Gets or sets Y-Value of this point instance.
        /// </summary>
        /// <remarks>
        /// Can be any double value.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double Y
        {
            get { return _y; }
            set { this._y = value; }
        }

        /// <summary>
        /// Gets the SquaredLength of this PointD instance.
        /// </summary>
        [Browsable(false)]
        public double Square
        {
            get
            {
                // Squared distance from the origin, computed without a square root: (3, 4) gives 9
                // + 16 = 25.
                return ((_x * _x) + (_y * _y));
            }
        }


        public override string ToString()
        {
            // Uses the current culture's number format inside parentheses, which differs from the
            // converter's text; ConvertFrom cannot read this form back because it does not strip
            // the parentheses.
            return string.Format("({0},{1})", _x, _y);
        }

        public void AssertRange()
        {
            // Throws when either coordinate is NaN or infinite, and the point's text goes into the
            // message.
            if (!IsValidNumber)
                throw new ArgumentOutOfRangeException(null, string.Format("Internal Error. PointD contains invalid coordinates {0}", ToString()));
        }

        [Browsable(false)]
        public bool IsValidNumber
        {
            get
            {
                return CheckValidNumber(_x) && CheckValidNumber(_y);
            }
        }
        #endregion

        #region Static Method Members
        /// <summary>
        /// A PointD instance with X = 0, Y = 0
        /// </summary>
        public static DoublePoint NULL
        {
            get
            {
                return _NullVector;
            }
        }

        private static bool CheckValidNumber(double nb)
        {
            // Only finite values pass; NaN and both infinities fail.
            return !Double.IsNaN(nb) && !Double.IsNegativeInfinity(nb) && !Double.IsPositiveInfinity(nb);
        }
        #endregion

        #region Operator Methods

        /// <summary>
        /// Returns the PointD instance result of adding the right PointD instance to left PointD instance.
        /// </summary>
        /// <param name="left">PointD instance on left.</param>
        /// <param name="right">PointD instance on right.</param>
        public static DoublePoint Add(DoublePoint left, DoublePoint right)
        {
            // Component-wise, so (1, 2) + (3, 5) gives (4, 7).
            return new DoublePoint(left._x + right._x, left._y + right._y);
        }

        /// <summary>
        /// Returns the result of adding right PointD instance to left PointD instance.
        /// </summary>
        /// <param name="left">PointD instance on left</param>
        /// <param name="right">PointD instance on right</param>
        public static DoublePoint operator +(DoublePoint left, DoublePoint right)
        {
            // The operator only forwards to Add, so both spellings always give the same result;
            // the other operators below follow the same pattern.
            return Add(left, right);
        }

        /// <summary>
        /// Returns the result of subtracting the right PointD instance from the left PointD instance.
        /// </summary>
        /// <param name="left">PointD instance on left.</param>
        /// <param name="right">PointD instance on right.</param>
        public static DoublePoint Subtract(DoublePoint left, DoublePoint right)
        {
            // Component-wise, so (4, 7) - (3, 5) gives (1, 2).
            return new DoublePoint(left._x - right._x, left._y - right._y);
        }

        /// <summary>
        /// Returns the result of subtracting the right PointD instance from the left PointD instance.
        /// </summary>
        /// <param name="left">PointD instance on left.</param>
        /// <param name="right">PointD instance on right.</param>
        public static DoublePoint operator -(DoublePoint left, DoublePoint right)
        {
            return Subtract(left, right);
        }

        /// <summary>
        /// Returns negated version of the PointD instance.
        /// </summary>
        /// <param name="right">PointD instance on the right.</param>
        public static DoublePoint Negate(DoublePoint right)
        {
            // (2, -3) becomes (-2, 3); a zero coordinate becomes negative zero, which still
            // compares equal to zero.
            return new DoublePoint(-right._x, -right._y);
        }

        /// <summary>
        /// Returns a PointD with each value negated.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static DoublePoint operator -(DoublePoint right)
        {
            return Negate(right);
        }

        /// <summary>
        /// Returns the same PointD instance.
        /// </summary>
        /// <remarks>
        /// The result is to maintain the symmetry with Negate method.
        /// </remarks>
        /// <param name="right">PointD instance on the right.</param>
        public static DoublePoint Plus(DoublePoint right)
        {
            // Returns a fresh copy with unchanged coordinates.
            return new DoublePoint(right._x, right._y);
        }

        /// <summary>
        /// Returns the same PointD instance.
        /// </summary>
        /// <remarks>
        /// The result is to maintain the symmetry with Negate method.
        /// </remarks>
        /// <param name="right">PointD instance on the right.</param>
        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static DoublePoint operator +(DoublePoint right)
        {
            return Plus(right);
        }

        /// <summary>
        /// Returns a PointD instance that is the result of the multiplication of
        /// the PointD X and Y values by the Single.
        /// </summary>
        /// <param name="vector">PointD instance to use as the vector.</param>
        /// <param name="scalar">Single to use as the scalar.</param>
        public static DoublePoint Multiply(DoublePoint vector, double scalar)
        {
            // Each coordinate is scaled, so (1, 2) * 3 gives (3, 6).
            return new DoublePoint(vector._x * scalar, vector._y * scalar);
        }

        /// <summary>
        /// Returns a PointD instance that is the result of the multiplication of
        /// the PointD X and Y values by the Single.
        /// </summary>
        /// <param name="vector">PointD instance to use as the vector.</param>
        /// <param name="scalar">Single to use as the scalar.</param>
        public static DoublePoint operator *(DoublePoint vector, double scalar)
        {
            return Multiply(vector, scalar);
        }

        /// <summary>
        /// Returns a PointD instance that is the result of the division of
        /// the PointD X and Y values by the Single.
        /// </summary>
        /// <param name="vector">PointD instance to use as the vector.</param>
        /// <param name="scalar">Single to use as the scalar.</param>
        public static DoublePoint Divide(DoublePoint vector, double scalar)
        {
            // Division by zero follows IEEE rules rather than throwing: (1, 2) / 0 gives two
            // infinities, and (0, 0) / 0 gives NaN, and IsValidNumber rejects both.
            return new DoublePoint(vector._x / scalar, vector._y / scalar);
        }

        /// <summary>
        /// Returns a PointD instance that is the result of the division of
        /// the PointD X and Y values by the Single.
        /// </summary>
        /// <param name="vector">PointD instance to use as the vector.</param>
        /// <param name="scalar">Single to use as the scalar.</param>
        public static DoublePoint operator /(DoublePoint vector, double scalar)
        {
            return Divide(vector, scalar);
        }

        public static implicit operator Point<Length>(DoublePoint pointD)
        {
            // Both coordinates go into Length values built with SIPrefix.None, the same prefix the
            // reverse conversion uses to read them.
            return new Point<Length>(new Length(pointD.X, SIPrefix.None), new Length(pointD.Y, SIPrefix.None));
        }

        public static implicit operator DoublePoint(Point<Length> point)
        {
            // A Point<Length> with a missing coordinate has no doubles to read, so the conversion
            // throws ArgumentException instead.
            if (point.X == null || point.Y == null)
            {
                throw new System.ArgumentException("Cannot convert a Point whose X/Y are empty to a PointD.");
            }
            return new DoublePoint(point.X.GetValue(SIPrefix.None), point.Y.GetValue(SIPrefix.None));
        }

        #endregion
    }

    #region Converter

    /// <summary>
    /// Converter to convert DoublePoint To and From various other representations.
    /// </summary>
    /// 
    internal class DoublePointConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Returns the collection of properties for the given value.
        /// </summary>
        /// <param name="context">
        /// Type descriptor context information which can be used to extract additional information 
        /// about the environment from which this converter is invoked.
        /// </param>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Reflects over the point's own public properties, so a property grid shows X and Y as
            // editable children; Square and IsValidNumber carry Browsable(false) and drop out when
            // the caller filters on browsability.
            return TypeDescriptor.GetProperties(value, attributes);
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type 
        /// of this converter using the context.
        /// </summary>
        /// <param name="context">
        /// Type descriptor context information which can be used to extract additional information 
        /// about the environment from which this converter is invoked.
        /// </param>
        /// <param name="sourceType">A Type that represents the type you want to convert from.</param>	
        /// <remarks>
        /// This method is overridden to check to see whether it can convert from type 
        /// string.
        /// </remarks>

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // We can convert from a string...
            bool result = sourceType == typeof(string);
            // Any source type other than string is left to the base converter.
            if (!result)
            {
                result = base.CanConvertFrom(context, sourceType);
            }
            return result;
        }


        /// <summary>
        /// Returns an Object representing the given Object that can be a null reference,
        /// using the context or Converter.
        /// </summary>
        /// <param name="context">
        /// Type descriptor context information which can be used to extract additional information 
        /// about the environment from which this converter is invoked.
        /// </param>
        /// <param name="culture">
        /// An instance of CultureInfo. If a null culture is passed, the current culture 
        /// is assumed.
        /// </param>
        /// <param name="value">The DoublePoint to convert.</param>
        /// <remarks>
        /// This method is overridden to convert strings into DoublePoints.
        /// </remarks>		

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            object result = null;

            if (s != null)
            {
                // After trimming, empty or whitespace-only text gives null rather than a point.
                s = s.Trim();
                if (s.Length != 0)
                {
                    // A null culture falls back to the current culture, so parsing follows the
                    // machine's regional settings unless a culture is passed in.
                    if (culture == null)
                    {
                        culture = CultureInfo.CurrentCulture;
                    }
                    // Only the first character of the culture's list separator is used; in en-US
                    // that character is a comma.
                    char separatorChar = culture.TextInfo.ListSeparator[0];
                    string[] ss = s.Split(new char[] { separatorChar });
                    if (ss.Length == 2)
                    {
                        double x = Convert.ToDouble(ss[0], culture);
                        double y = Convert.ToDouble(ss[1], culture);
                        result = new DoublePoint(x, y);
                    }
                }
            }
            else
            {
                // Input that is not a string, including null, is handed to the base converter.
                result = base.ConvertFrom(context, culture, value);
            }
            return result;
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the 
        /// context.
        /// </summary>
        /// <param name="context">
        /// Type descriptor context information which can be used to extract additional information 
        /// about the environment from which this converter is invoked.
        /// </param>
        /// <param name="destinationType">A Type that represents the type you want to convert to.</param>		
        /// <remarks>
        /// This method is overridden to check to see whether it can convert the 
        /// DoublePoint to type string or type InstanceDescriptor.
        /// </remarks>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Text and InstanceDescriptor are handled here; for any other type the base converter
            // decides.
            bool result = (destinationType == typeof(InstanceDescriptor) || destinationType == typeof(string));

            if (!result)
            {
                result = base.CanConvertTo(context, destinationType);
            }
            return result;
        }


        /// <summary>
        /// Returns an Object representing the given Object that can be a null reference,
        /// using the context or Converter.
        /// </summary>
        /// <param name="context">
        /// Type descriptor context information which can be used to extract additional information 
        /// about the environment from which this converter is invoked.
        /// </param>
        /// <param name="culture">
        /// An instance of CultureInfo. If a null culture is passed, the current culture 
        /// is assumed.
        /// </param>
        /// <param name="value">The DoublePoint to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to.</param>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The value is unboxed before the destination type is checked, so it must be a
            // DoublePoint for every target, including targets passed on to the base converter.
            DoublePoint point = (DoublePoint)value;
            if (destinationType == typeof(string))
            {
                if (culture == null)
                {
                    culture = CultureInfo.CurrentCulture;
                }

                // Each coordinate is formatted by the standard double converter in the chosen
                // culture, and the two are joined with the list separator plus a space. In en-US,
                // (1.5, 2) becomes "1.5, 2", which ConvertFrom reads back.
                TypeConverter doubleConverter = TypeDescriptor.GetConverter(typeof(double));
                string[] stringFormat = { doubleConverter.ConvertToString(context, culture, point.X),
                                            doubleConverter.ConvertToString(context, culture, point.Y)};

                return string.Join(culture.TextInfo.ListSeparator + " ", stringFormat);
            }
            else if (destinationType == typeof(InstanceDescriptor))
            {
                InstanceDescriptor intrinsicDescriptor = null;
                // Describes the value as a call to the (double, double) constructor with the
                // current X and Y, which designer code generation can emit; the result would be
                // null only if that constructor were not found.
                ConstructorInfo ci = typeof(DoublePoint).GetConstructor(new Type[] { typeof(double), typeof(double) });
                if (ci != null)
                {
                    intrinsicDescriptor = new InstanceDescriptor(ci, new object[] { point.X, point.Y });
                }
                return intrinsicDescriptor;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Returns whether this object supports a standard set of values, using the specified context.
        /// </summary>
        /// <param name="context">
        /// Type descriptor context information which can be used to extract additional information 
        /// about the environment from which this converter is invoked.
        /// </param>
        /// <remarks>
        /// This method is overridden to specify that this type has no standard values.
        /// </remarks>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // No fixed list of points is offered, so editors show no value drop-down.
            return false;
        }

    }

    #endregion
}
