/*
 * Custom formatter for doubles given in SI units: String.Format reaches Format through GetFormat,
 * and a format starting with U or u picks fixed or exponential notation from the value's size so
 * the output stays short. Other formats, and non-double arguments without one, fall through to
 * ordinary composite formatting with CultureProvider.
 */
using System;
using System.Globalization;

namespace Rendario
{
    /// <summary>
    /// A basic formatter for Formatted units.
    /// </summary>
    public class UnitFormatter : IFormatProvider, ICustomFormatter
    {
        /// <summary>
        /// Gets or sets the culture provider, which defaults to CurrentCulture.
        /// </summary>
        /// <value>The culture provider.</value>
        public IFormatProvider CultureProvider { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UnitFormatter()
        {
            // Replacing CultureProvider changes separators and digits for every later call.
            CultureProvider = CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Gets the specified type format.
        /// </summary>
        /// <param name="formatType">Type of the format.</param>
        /// <returns></returns>
        public object GetFormat(Type formatType)
        {
            // Indicate that the current object is the ICustomFormatter. 
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        /// <summary>
        /// Formats the specified format.
        /// </summary>
        /// <param name="format">Format information.</param>
        /// <param name="arg">Object containing the base value, in SI units.</param>
        /// <param name="formatProvider">Format provider, must be this.</param>
        /// <returns>The formatted string.</returns>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Equals here is the reference test, so only calls passing this same instance as
            // provider are handled; returning null lets String.Format fall back to its default
            // formatting.
            if (!Equals(formatProvider))
                return null;

            // A double with no format gets "u", so a plain {0} on a double already uses the unit
            // layout; other types keep their empty format.
            if (arg is double && string.IsNullOrEmpty(format))
                // set default format if none supplied
                format = "u";
              
            // The U branch casts arg to Double, so a U format on any other argument type throws
            // InvalidCastException.
            if (!String.IsNullOrEmpty(format))
                if (format[0] == 'U' || format[0] == 'u')
                {
                    // good uniform format never gets larger than 6-7 characters
                    // good uniform format num decimals to right of the decimal point
                    var value = (Double)arg;
                    var numDecimals = 2;    // defaults to usize/uSize
                    
                    // Digits after the letter set the decimal count, e.g. "u3" gives 3; a
                    // non-numeric suffix makes Int32.Parse throw FormatException.
                    if (format.Length > 1)
                        numDecimals = Int32.Parse(format.Substring(1));

                    string fmt;

                    // With two decimals: 1234.5 gets "#.00e0" and prints "1.23e3", 0.05 gets F3
                    // and "0.050", 0.5 gets F2 and "0.50"; a negative value is placed by its
                    // magnitude.
                    if ((Math.Abs(value) >= 1000) || (Math.Abs(value) < 0.01))
                        fmt = "#." + new string('0', numDecimals) + (format[0] == 'U' ? "E0" : "e0");   // exponent to match entered format case
                    else if (Math.Abs(value) < 0.1)
                        // calculate digits to right of decimal point
                        fmt = "F" + (1 + numDecimals);   // basic format, extra char for leading zero
                    else
                        // calculate digits to right of decimal point
                        fmt = "F" + numDecimals;   // basic format

                    return value.ToString(fmt, CultureProvider);
                }
                    
            // Any other format is wrapped as a composite item, e.g. "N2" becomes "{0:N2}", and
            // formatted with CultureProvider.
            var escapedFormat = "{0" + (String.IsNullOrEmpty(format) ? "" : ":" + format) + "}";

            return String.Format(CultureProvider, escapedFormat, arg);
        }
    }
}
