/*
 * Covers the value types for points, 2 x 2 matrices and shape geometries. DoublePoint is checked
 * for arithmetic, number validity, implicit conversion to and from Point<Length>, and its
 * TypeConverter. The converter must read and print "x, y" and describe the two-double constructor
 * through an InstanceDescriptor. MatrixD, MatrixRotD and MatrixLinearD are checked by element
 * values; HalfCircleGeometry and QuarterCircleGeometry by edges, angles, containment, centre,
 * clone and ToString. Null arguments are expected to throw ArgumentNullException.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rendario.AppliedMath;
using Rendario.AppliedMath.Shape;
using Rendario.Common.Quantities;
using Rendario.Types;
using Xunit;

namespace Rendario.Tests
{
    public class QuantityTests
    {
        private static void AssertPoint(double x, double y, Point<Length> point)
        {
            // Lengths are read with SIPrefix.None, so 1.5 means 1.5 m.
            Assert.Equal(x, point.X.GetValue(SIPrefix.None), 9);
            Assert.Equal(y, point.Y.GetValue(SIPrefix.None), 9);
        }

        [Fact]
        public void DoublePointArithmeticAndRange()
        {
            var a = new DoublePoint(1, 2);
            var b = new DoublePoint(3, 5);
            Assert.Equal(new DoublePoint(4, 7), a + b);
            Assert.Equal(new DoublePoint(2, 3), b - a);
            Assert.Equal(new DoublePoint(-1, -2), -a);
            Assert.Equal(new DoublePoint(3, 6), a * 3);
            Assert.Equal(new DoublePoint(0.5, 1), a / 2);
            Assert.True(a.IsValidNumber);
            // Dividing by 0 makes the coordinates infinite, so the result is not a valid number.
            Assert.False((a / 0).IsValidNumber);
            // A NaN coordinate makes AssertRange throw ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new DoublePoint(double.NaN, 0).AssertRange());
        }

        [Fact]
        public void DoublePointConvertsToAndFromPointOfLength()
        {
            Point<Length> point = new DoublePoint(1.5, -2);
            AssertPoint(1.5, -2, point);
            // -2 m read in milli units is -2000.
            Assert.Equal(-2000, point.Y.GetValue(SIPrefix.Milli), 9);
            DoublePoint back = point;
            Assert.Equal(new DoublePoint(1.5, -2), back);
            // Converting a default Point<Length> back to DoublePoint must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => { DoublePoint empty = default(Point<Length>); });
        }

        [Fact]
        public void DoublePointConverterReadsWritesAndDescribes()
        {
            var converter = TypeDescriptor.GetConverter(typeof(DoublePoint));
            // A fixed en-US culture sets the '.' decimal mark, so the parsed and printed text is
            // the same on every machine.
            var culture = CultureInfo.GetCultureInfo("en-US");
            Assert.Equal(new DoublePoint(1.5, 2), converter.ConvertFrom(null, culture, "1.5, 2"));
            Assert.Equal("1.5, 2", converter.ConvertTo(null, culture, new DoublePoint(1.5, 2), typeof(string)));
            // Text of only whitespace converts to null, not to a point.
            Assert.Null(converter.ConvertFrom(null, culture, " "));

            var descriptor = (InstanceDescriptor)converter.ConvertTo(null, culture, new DoublePoint(1.5, 2), typeof(InstanceDescriptor));
            var parameters = ((ConstructorInfo)descriptor.MemberInfo).GetParameters();
            Assert.Equal(new[] { typeof(double), typeof(double) }, parameters.Select(p => p.ParameterType));
            // The descriptor names the (double, double) constructor and carries 1.5 and 2.0 as its
            // arguments, so a DoublePoint can be written out as a constructor call.
            Assert.Equal(new object[] { 1.5, 2.0 }, descriptor.Arguments.Cast<object>());
        }

        [Fact]
        public void MatrixDMultipliesInvertsAndRotates()
        {
            var m = new MatrixD(1, 2, 3, 4);
            // The arguments fill the matrix row by row, giving [[1, 2], [3, 4]], so (1, 2) maps to
            // (1 + 4, 3 + 8).
            Assert.Equal(new DoublePoint(5, 11), m * new DoublePoint(1, 2));
            AssertPoint(5, 11, m * (Point<Length>)new DoublePoint(1, 2));
            var product = m * new MatrixD(0, 1, 1, 0);
            // Multiplying by [[0, 1], [1, 0]] on the right swaps the columns, giving 2, 1, 4, 3.
            Assert.Equal(new[] { 2.0, 1, 4, 3 }, new[] { product.Element11, product.Element12, product.Element21, product.Element22 });
            Assert.Equal(-2, m.Det);
            // Invert works in place: (1 / -2) * [[4, -2], [-3, 1]] gives [[-2, 1], [1.5, -0.5]].
            m.Invert();
            Assert.Equal(new[] { -2, 1, 1.5, -0.5 }, new[] { m.Element11, m.Element12, m.Element21, m.Element22 });
            // With determinant 1*4 - 2*2 = 0 the matrix has no inverse, and Invert throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new MatrixD(1, 2, 2, 4).Invert());

            // The angle is in degrees, and 90 turns (1, 0) counter-clockwise to (0, 1).
            var turned = new MatrixRotD(90) * new DoublePoint(1, 0);
            Assert.Equal(0, turned.X, 12);
            Assert.Equal(1, turned.Y, 12);
            // In y-down coordinates a counter-clockwise turn of (1, 0) points up the screen.
            AssertPoint(0, -1, new MatrixRotD(90).RotatePointInGraphicCoordinate(new DoublePoint(1, 0)));
        }

        [Fact]
        public void MatrixLinearDSetsRowsAndColumns()
        {
            // SetRow and SetColumn return the matrix, so calls chain. The calls run in order: the
            // row sets Element11 = 1 and Element12 = 2, then the column overwrites Element12 with
            // 5 and sets Element22 = 6.
            var m = new MatrixLinearD()
                .SetRow(MatrixLinearD.Order.First, new DoublePoint(1, 2))
                .SetColumn(MatrixLinearD.Order.Second, new DoublePoint(5, 6));
            Assert.Equal(new[] { 1.0, 5, 0, 6 }, new[] { m.Element11, m.Element12, m.Element21, m.Element22 });
            // Order values outside First and Second must throw ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => m.SetRow((MatrixLinearD.Order)3, new DoublePoint()));
            Assert.Throws<ArgumentOutOfRangeException>(() => m.SetColumn((MatrixLinearD.Order)0, new DoublePoint()));
        }

        [Fact]
        public void HalfCircleHasEdgesAnglesAndCenter()
        {
            // Full size 200 gives radius 100, with the chord through the origin along the 0-degree
            // direction.
            var half = new HalfCircleGeometry(new Length(200), new Length(0), new Angle(0, AngleUnit.Degree));
            AssertPoint(0, 0, half.Edge1.P1);
            AssertPoint(100, 0, half.Edge1.P2);
            AssertPoint(-100, 0, half.Edge2.P2);
            Assert.Equal(0, half.EdgeAngle1.GetValue(AngleUnit.Degree), 9);
            Assert.Equal(180, half.EdgeAngle2.GetValue(AngleUnit.Degree), 9);
            // (0, 50) is inside, (0, -50) is on the cut-off side of the chord, and (0, 150) is
            // beyond the radius.
            Assert.True(half.ContainsPoint(new DoublePoint(0, 50)));
            Assert.False(half.ContainsPoint(new DoublePoint(0, -50)));
            Assert.False(half.ContainsPoint(new DoublePoint(0, 150)));
            // GetCenter gives (0, 50), inside the half disc, not the circle's centre at the
            // origin.
            AssertPoint(0, 50, half.GetCenter());

            var clone = half.Clone();
            // Clone must return a HalfCircleGeometry that gives the same centre.
            Assert.IsType<HalfCircleGeometry>(clone);
            AssertPoint(0, 50, clone.GetCenter());
        }

        [Fact]
        public void HalfCircleTurnedAndDisplaced()
        {
            // Turned by 90 degrees, the chord lies 60 from the centre and its ends are 80 from the
            // chord's middle.
            var half = new HalfCircleGeometry(new Length(200), new Length(60), new Angle(90, AngleUnit.Degree));
            // Each edge runs from the chord's middle to one end, and sqrt(100^2 - 60^2) = 80, so
            // the two lengths add up to 160.
            Assert.Equal(160, half.Edge1.Length.GetValue(SIPrefix.None) + half.Edge2.Length.GetValue(SIPrefix.None), 9);
            Assert.True(half.ContainsPoint(half.RotatedDisplacementVector));
            // The origin is on the cut-off side of the displaced chord.
            Assert.False(half.ContainsPoint(new DoublePoint(0, 0)));
        }

        [Fact]
        public void QuarterCircleContainsAndCenter()
        {
            var quarter = new QuarterCircleGeometry(new Length(200), new DoublePoint(0, 0), new Angle(0, AngleUnit.Degree),
                                                    new Size<Length>(new Length(100), new Length(100)));
            // (30, 40) is 50 from the corner and in the quadrant, (-30, 40) is outside the
            // quadrant, and (90, 90) is about 127 away, beyond radius 100.
            Assert.True(quarter.ContainsPoint(new DoublePoint(30, 40)));
            Assert.False(quarter.ContainsPoint(new DoublePoint(-30, 40)));
            Assert.False(quarter.ContainsPoint(new DoublePoint(90, 90)));
            Assert.Equal(90, quarter.EdgeAngle2.GetValue(AngleUnit.Degree) - quarter.EdgeAngle1.GetValue(AngleUnit.Degree), 9);

            DoublePoint center = quarter.GetCenter();
            // The centre lies on the diagonal x = y, on the positive side.
            Assert.Equal(center.X, center.Y, 9);
            Assert.True(center.X > 0);
            var displaced = new QuarterCircleGeometry(new Length(200), new DoublePoint(10, 20), new Angle(0, AngleUnit.Degree),
                                                      new Size<Length>(new Length(100), new Length(100)));
            // A displacement of (10, 20) moves the centre by the same vector.
            AssertPoint(center.X + 10, center.Y + 20, displaced.GetCenter());

            var clone = (QuarterCircleGeometry)quarter.Clone();
            // The test checks substrings of ToString, so any change to its format breaks these
            // asserts.
            Assert.Equal(quarter.ToString(), clone.ToString());
            var text = quarter.ToString();
            Assert.Contains("FullSize: 200 m", text);
            Assert.Contains("DisplacementVector: (0 m, 0 m)", text);
            Assert.Contains("Size: (100 m x 100 m)", text);
            Assert.Contains("R: 0", text);
        }

        [Fact]
        public void ShapesRejectNullArguments()
        {
            var size = new Length(200);
            var angle = new Angle(0, AngleUnit.Degree);
            var box = new Size<Length>(size, size);
            // Each constructor must reject every null argument; for the displacement, a default
            // Point<Length> counts as null.
            Assert.Throws<ArgumentNullException>(() => new HalfCircleGeometry(null, size, angle));
            Assert.Throws<ArgumentNullException>(() => new HalfCircleGeometry(size, null, angle));
            Assert.Throws<ArgumentNullException>(() => new HalfCircleGeometry(size, size, null));
            Assert.Throws<ArgumentNullException>(() => new QuarterCircleGeometry(null, new DoublePoint(), angle, box));
            Assert.Throws<ArgumentNullException>(() => new QuarterCircleGeometry(size, default(Point<Length>), angle, box));
            Assert.Throws<ArgumentNullException>(() => new QuarterCircleGeometry(size, new DoublePoint(), null, box));
        }
    }
}
