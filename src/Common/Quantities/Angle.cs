/*
 * Holds an angle as degrees in the inherited base value. The constructor converts radians in,
 * GetValue converts back out, and Create lets the shared operators of Quantity build their results
 * as degree angles.
 */
using System;

namespace Rendario.Common.Quantities
{
    /// <summary>
    /// An angle, held in degrees.
    /// </summary>
    public class Angle : Quantity<Angle>
    {
        private const double DegreesPerRadian = 180 / Math.PI;

        /// <summary>
        /// For example, (Math.PI, Radian) stores 180.
        /// </summary>
        public Angle(double value, AngleUnit unit)
            : base(unit == AngleUnit.Radian ? value * DegreesPerRadian : value)
        {
        }

        /// <summary>
        /// Gets the angle in the given unit.
        /// </summary>
        public double GetValue(AngleUnit unit)
        {
            return unit == AngleUnit.Radian ? BaseValue / DegreesPerRadian : BaseValue;
        }

        internal override Angle Create(double baseValue)
        {
            return new Angle(baseValue, AngleUnit.Degree);
        }

        public override string ToString()
        {
            return string.Format("{0}°", BaseValue);
        }
    }
}
