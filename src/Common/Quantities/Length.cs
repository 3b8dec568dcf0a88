using System;

namespace Rendario.Common.Quantities
{
    /// <summary>
    /// A length, held in metres.
    /// </summary>
    public class Length : Quantity<Length>
    {
        /// <summary>
        /// A length of value metres.
        /// </summary>
        public Length(double value)
            : base(value)
        {
        }

        /// <summary>
        /// A length of value in the unit of the prefix, so (2, SIPrefix.Milli) is 0.002 metres.
        /// </summary>
        public Length(double value, SIPrefix prefix)
            : base(value * Math.Pow(10, (int)prefix))
        {
        }

        /// <summary>
        /// Gets the length in the unit of the prefix.
        /// </summary>
        public double GetValue(SIPrefix prefix)
        {
            return BaseValue / Math.Pow(10, (int)prefix);
        }

        internal override Length Create(double baseValue)
        {
            return new Length(baseValue);
        }

        public override string ToString()
        {
            return string.Format("{0} m", BaseValue);
        }
    }
}
