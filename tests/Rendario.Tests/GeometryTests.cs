/*
 * Checks the plane-geometry helpers and the alignment types against answers worked out by hand:
 * the circle through three points, unit conversion, angle normalisation, the convex hull, the
 * minimum enclosing circle and ellipse, and circle tests against an image border. Aligned defines
 * one fixed affine map, and AlignmentWith feeds it up to three BasePoints as lock pairs, so every
 * alignment transform can be checked against the map directly. Later facts replace, remove, refuse
 * or clear pairs and check what the alignment then does. AssertPoint compares both coordinates to
 * nine decimals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rendario.AppliedMath;
using Rendario.AppliedMath.Alignment;
using Rendario.Types;
using Xunit;

namespace Rendario.Tests
{
    public class GeometryTests
    {
        private static void AssertPoint(DoublePoint expected, DoublePoint actual)
        {
            Assert.Equal(expected.X, actual.X, 9);
            Assert.Equal(expected.Y, actual.Y, 9);
        }

        [Fact]
        public void CircleThroughThreePoints()
        {
            DoublePoint center;
            double radius;
            // The triangle has a right angle at the origin, so the side from (2, 0) to (0, 2) is a
            // diameter: centre (1, 1), radius sqrt(2).
            CenterFinder.CalculateCircle(new DoublePoint(0, 0), new DoublePoint(2, 0), new DoublePoint(0, 2), out center, out radius);
            AssertPoint(new DoublePoint(1, 1), center);
            Assert.Equal(Math.Sqrt(2), radius, 12);
            // Three collinear points have no circle through them, so the call must throw
            // ArithmeticException.
            Assert.Throws<ArithmeticException>(() => CenterFinder.CalculateCircle(new DoublePoint(0, 0), new DoublePoint(1, 1), new DoublePoint(2, 2), out center, out radius));
        }

        [Fact]
        public void ConvertUnitConverts()
        {
            Assert.Equal(Math.PI, ConvertUnit.RadianFromDegree(180), 12);
            Assert.Equal(90, ConvertUnit.DegreeFromRadian(Math.PI / 2), 12);
            Assert.Equal(1.5, ConvertUnit.MMFromMicrons(1500), 12);
            // The factor between microns and millimetres is 1000, for single values and for both
            // coordinates of a point.
            Assert.Equal(new DoublePoint(1000, 2000), ConvertUnit.MicronsFromMM(new DoublePoint(1, 2)));
            Assert.Equal(new DoublePoint(1, 2), ConvertUnit.MMFromMicrons(new DoublePoint(1000, 2000)));
        }

        [Theory]
        [InlineData(540, 180)]
        [InlineData(180, 180)]
        [InlineData(-190, 170)]
        [InlineData(190, -170)]
        [InlineData(-45, -45)]
        public void AngleTo180(double angle, double expected)
        {
            // Results fall in (-180, 180]: 540 and 180 both give 180, and -190 and 190 wrap to 170
            // and -170.
            Assert.Equal(expected, Normalize.AngleTo180(angle), 9);
        }

        [Fact]
        public void ConvexHullKeepsTheCorners()
        {
            var corners = new List<Point> { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) };
            // The four corners are mixed with three interior points in scrambled order.
            var points = new List<Point> { new Point(5, 5), corners[2], new Point(3, 7), corners[0], new Point(2, 2), corners[3], corners[1] };
            var hull = new ConvexHull();
            var hullPoints = hull.GetHullPoints(hull.ComputeConvexHull(points));
            // Both lists are sorted before comparing, so the hull may return its corners in any
            // order.
            Assert.Equal(corners.OrderBy(p => p.X).ThenBy(p => p.Y), hullPoints.OrderBy(p => p.X).ThenBy(p => p.Y));

            var floats = hull.ComputeConvexHull(points.Select(p => new PointF(p.X + 0.2f, p.Y - 0.2f)).ToList());
            // The same points shifted by (0.2, -0.2) as floats must still give four hull points.
            Assert.Equal(4, floats.Count);

            var three = new List<GrahamPoint> { new GrahamPoint(0, 0), new GrahamPoint(1, 0), new GrahamPoint(0, 1) };
            // With only three points the very same list instance must come back.
            Assert.Same(three, hull.ComputeConvexHull(three));

            var graham = points.Select(p => new GrahamPoint(p.X, p.Y)).ToList();
            hull.ComputeConvexHull(graham);
            // The caller's list of seven GrahamPoints must keep all seven after the hull is
            // computed.
            Assert.Equal(points.Count, graham.Count);
        }

        [Fact]
        public void MinimumEnclosingCircle()
        {
            var geometry = new ComputationalGeometry();
            var points = new List<PointF> { new PointF(1, 0), new PointF(3, 2), new PointF(5, 1), new PointF(2, 4) };
            var circle = geometry.ComputeMinimimEnclosingCircle(points);
            // The circle passes through (1, 0), (5, 1) and (2, 4), each at squared distance 1.7^2
            // + 1.7^2 = 5.78 from (2.7, 1.7). (3, 2) is inside at squared distance 0.18.
            Assert.Equal(2.7, circle.CenterX, 5);
            Assert.Equal(1.7, circle.CenterY, 5);
            Assert.Equal(Math.Sqrt(5.78), circle.Radius, 5);

            var diameter = geometry.ComputeMinimimEnclosingCircle(new List<PointF> { new PointF(1, 1), new PointF(7, 1), new PointF(4, 2) });
            // (1, 1) and (7, 1) span a diameter with centre (4, 1) and radius 3. (4, 2) is inside,
            // 1 from the centre.
            Assert.Equal(4, diameter.CenterX, 5);
            Assert.Equal(3, diameter.Radius, 5);
            // A single point gives a circle of radius 0, and an empty list gives null.
            Assert.Equal(0, geometry.ComputeMinimimEnclosingCircle(new List<PointF> { new PointF(3, 4) }).Radius);
            Assert.Null(geometry.ComputeMinimimEnclosingCircle(new List<PointF>()));

            // A vertical side; the points are shuffled, so several orders are tried.
            for (int i = 0; i < 10; i++)
                Assert.Equal(13.0 / 6, geometry.ComputeMinimimEnclosingCircle(new List<PointF> { new PointF(0, 0), new PointF(0, 4), new PointF(3, 2) }).Radius, 5);
        }

        [Fact]
        public void MinimumEnclosingEllipseOfARectangle()
        {
            var corners = new List<Point> { new Point(0, 0), new Point(8, 0), new Point(8, 4), new Point(0, 4) };
            var ellipse = new ComputationalGeometry().ComputeMinimumEnclosingEllipse(corners);
            Assert.Equal(4, ellipse.CenterX, 6);
            Assert.Equal(2, ellipse.CenterY, 6);
            // For the 8 x 4 rectangle the semi-axes are 4 * sqrt(2) and 2 * sqrt(2): a corner
            // gives (4 / 4sqrt2)^2 + (2 / 2sqrt2)^2 = 1/2 + 1/2 = 1.
            Assert.Equal(4 * Math.Sqrt(2), Math.Max(ellipse.AxisA, ellipse.AxisB), 6);
            Assert.Equal(2 * Math.Sqrt(2), Math.Min(ellipse.AxisA, ellipse.AxisB), 6);
        }

        [Fact]
        public void ImageBorderGeometry()
        {
            var geometry = new ComputationalGeometry();
            var image = new Size(100, 100);
            var inside = new CircleParameters { CenterX = 50, CenterY = 50, Radius = 10 };
            var halfOut = new CircleParameters { CenterX = 0, CenterY = 50, Radius = 20 };
            // A circle fully inside the 100 x 100 image keeps its whole 2 * pi of angle inside.
            Assert.Equal(2 * Math.PI, geometry.FindRegionInBox(inside, image), 9);
            // A circle centred on the left border keeps about half, pi, held to 1 decimal.
            Assert.Equal(Math.PI, geometry.FindRegionInBox(halfOut, image), 1);
            // Radius 100 from the centre lies wholly outside the image (the farthest corner is
            // about 70.7 away), so no angle is inside.
            Assert.Equal(0, geometry.FindRegionInBox(new CircleParameters { CenterX = 50, CenterY = 50, Radius = 100 }, image));
            Assert.True(geometry.DiskInBox(inside, image));
            Assert.False(geometry.DiskInBox(halfOut, image));
            Assert.True(geometry.DiskSmallerThanBox(inside, image));
            // Radius 60 gives a diameter of 120, wider than the 100-pixel image.
            Assert.False(geometry.DiskSmallerThanBox(new CircleParameters { Radius = 60 }, image));
            // The point 1 above the line through (0, 0) and (2, 0) gives 1, and the point 1 below
            // gives -1, so the result carries the side's sign.
            Assert.Equal(1, geometry.dPerpSq(new PointF(0, 0), new PointF(2, 0), new PointF(1, 1)), 9);
            Assert.Equal(-1, geometry.dPerpSq(new PointF(0, 0), new PointF(2, 0), new PointF(1, -1)), 9);
            // The result is never negative: -1 mod 3 gives 2, where C#'s % operator would give -1.
            Assert.Equal(2, geometry.Modulus(-1, 3), 12);
            Assert.Equal(1, geometry.Modulus(7, 3), 12);
        }

        /// <summary>
        /// The aligned system is an affine image of the base system.
        /// </summary>
        private static DoublePoint Aligned(DoublePoint b)
        {
            // The linear part [[1.2, -0.5], [0.4, 0.9]] has determinant 1.28, so the map is
            // invertible, and the shift is (3, -2).
            return new DoublePoint(1.2 * b.X - 0.5 * b.Y + 3, 0.4 * b.X + 0.9 * b.Y - 2);
        }

        /// <summary>
        /// The three base points are not collinear, so together they fix a full affine map.
        /// </summary>
        private static readonly DoublePoint[] BasePoints = { new DoublePoint(0, 0), new DoublePoint(10, 0), new DoublePoint(0, 10) };

        private static Alignment3Point AlignmentWith(int pairs)
        {
            var alignment = new Alignment3Point();
            foreach (var b in BasePoints.Take(pairs))
                alignment.AddLockPair(new AlignmentPair(Aligned(b), b));
            return alignment;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void AlignmentMapsItsPairsBothWays(int pairs)
        {
            var alignment = AlignmentWith(pairs);
            Assert.Equal(pairs, alignment.NumberOfPoints);
            // One, two or three pairs are each enough to make the alignment defined.
            Assert.True(alignment.IsDefined);
            foreach (var b in BasePoints.Take(pairs))
            {
                // Each pair must map exactly both ways, whatever the number of pairs.
                AssertPoint(Aligned(b), alignment.TransformToAlignedCoordinates(b));
                AssertPoint(b, alignment.TransformToBaseCoordinates(Aligned(b)));
            }
        }

        [Fact]
        public void ThreePointAlignmentIsTheFullAffineMap()
        {
            // With three pairs, a point not among them, (7, -4), must also follow Aligned.
            AssertPoint(Aligned(new DoublePoint(7, -4)), AlignmentWith(3).TransformToAlignedCoordinates(new DoublePoint(7, -4)));
        }

        [Fact]
        public void RefusedPairsLeaveTheAlignment()
        {
            var full = AlignmentWith(3);
            // A fourth pair is refused with InvalidAlignmentOperationException, and the count
            // stays at 3.
            Assert.Throws<InvalidAlignmentOperationException>(() => full.AddLockPair(new AlignmentPair(new DoublePoint(1, 1), new DoublePoint(1, 1))));
            Assert.Equal(3, full.NumberOfPoints);

            var two = AlignmentWith(2);
            // (20, 0) lies on the line through the first two base points (0, 0) and (10, 0).
            var collinear = new DoublePoint(20, 0);
            Assert.Throws<InvalidAlignmentOperationException>(() => two.AddLockPair(new AlignmentPair(Aligned(collinear), collinear)));
            Assert.Equal(2, two.NumberOfPoints);
            // After the refused pair, the earlier pairs must still map as before.
            AssertPoint(Aligned(BasePoints[1]), two.TransformToAlignedCoordinates(BasePoints[1]));
        }

        [Fact]
        public void ReplaceRemoveAndDeletePairs()
        {
            var alignment = AlignmentWith(2);
            var moved = new DoublePoint(0, 10);
            // Index 1 held (10, 0); it now holds (0, 10), and the transform must follow the new
            // pair.
            alignment.ReplaceLockPair(1, new AlignmentPair(Aligned(moved), moved));
            AssertPoint(Aligned(moved), alignment.TransformToAlignedCoordinates(moved));
            AssertPoint(moved, alignment.GetLockPair(1).BaseCoordinates);

            // Only indices 0 and 1 exist, so 2 and -1 are out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => alignment.RemoveLockPair(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => alignment.ReplaceLockPair(-1, alignment.GetLockPair(0)));
            alignment.RemoveLockPair(0);
            Assert.Equal(1, alignment.NumberOfPoints);
            // After index 0 is removed, the moved pair is the only one left and still maps
            // exactly.
            AssertPoint(Aligned(moved), alignment.TransformToAlignedCoordinates(moved));

            alignment.DeleteAllLockPairs();
            Assert.Equal(0, alignment.NumberOfPoints);
            Assert.False(alignment.IsDefined);
            // With every pair deleted the alignment is undefined and maps points to themselves.
            AssertPoint(new DoublePoint(5, 5), alignment.TransformToAlignedCoordinates(new DoublePoint(5, 5)));
        }

        [Fact]
        public void DefaultDeskewTurnsAnAlignmentWithoutPairs()
        {
            var alignment = new Alignment3Point();
            alignment.DefaultDeskewAngle = 90;
            // With no pairs, a default deskew of 90 turns (1, 0) counter-clockwise to (0, 1), and
            // the reverse transform undoes it.
            AssertPoint(new DoublePoint(0, 1), alignment.TransformToAlignedCoordinates(new DoublePoint(1, 0)));
            AssertPoint(new DoublePoint(1, 0), alignment.TransformToBaseCoordinates(new DoublePoint(0, 1)));
        }

        [Fact]
        public void CenterDirectionAlignment()
        {
            var alignment = new AlignmentCenterDirection();
            Assert.False(alignment.IsDefined);
            alignment.SetOrigin(new DoublePoint(10, 5));
            // SetOrigin makes the given base point the aligned origin.
            AssertPoint(new DoublePoint(0, 0), alignment.TransformToAlignedCoordinates(new DoublePoint(10, 5)));
            // GetOrigin returns the negated point, (-10, -5).
            Assert.Equal(new DoublePoint(-10, -5), alignment.GetOrigin());

            alignment.SetRotation(90);
            // (11, 5) is (1, 0) from the origin, and a rotation of 90 turns it to (0, 1).
            AssertPoint(new DoublePoint(0, 1), alignment.TransformToAlignedCoordinates(new DoublePoint(11, 5)));
            AssertPoint(new DoublePoint(11, 5), alignment.TransformToBaseCoordinates(new DoublePoint(0, 1)));
            // IsDefined was false on the new alignment and is true once origin and rotation are
            // set; ClearAlignment makes it false again.
            Assert.True(alignment.IsDefined);

            alignment.ClearAlignment();
            Assert.False(alignment.IsDefined);
        }

        [Fact]
        public void DeskewAngles()
        {
            AlignmentDeskew.SnapDirections snap;
            // A rise of 1 over 10 gives -atan(0.1), about -5.71 degrees, and snaps to Horizontal.
            Assert.Equal(-ConvertUnit.DegreeFromRadian(Math.Atan(0.1)), AlignmentDeskew.CalculateAngle(new DoublePoint(0, 0), new DoublePoint(10, 1), out snap), 9);
            Assert.Equal(AlignmentDeskew.SnapDirections.Horizontal, snap);
            // A run of 1 over a rise of 10 is 0.1 off vertical, so it gives +atan(0.1) and snaps
            // to Vertical.
            Assert.Equal(ConvertUnit.DegreeFromRadian(Math.Atan(0.1)), AlignmentDeskew.CalculateAngle(new DoublePoint(0, 0), new DoublePoint(1, 10), out snap), 9);
            Assert.Equal(AlignmentDeskew.SnapDirections.Vertical, snap);

            var first = new AlignmentPair(new DoublePoint(0, 0), new DoublePoint(0, 0));
            var second = new AlignmentPair(new DoublePoint(0, 10), new DoublePoint(10, 0));
            // The base direction is (10, 0) and the aligned direction is (0, 10), a
            // counter-clockwise turn of 90.
            Assert.Equal(90, AlignmentDeskew.CalculateAngle(first, second), 9);

            // From (0, 1) to (1, 0) is clockwise, giving -90. From (-1, 1) at 135 degrees to (-1,
            // -1) at 225 degrees is +90.
            Assert.Equal(-90, AlignmentDeskew.CalculateAngleBetweenTwoVectors(new DoublePoint(0, 1), new DoublePoint(1, 0)), 9);
            Assert.Equal(90, AlignmentDeskew.CalculateAngleBetweenTwoVectors(new DoublePoint(-1, 1), new DoublePoint(-1, -1)), 9);
            // A zero vector, or two identical pairs giving zero-length directions, must throw
            // InvalidAlignmentOperationException.
            Assert.Throws<InvalidAlignmentOperationException>(() => AlignmentDeskew.CalculateAngleBetweenTwoVectors(new DoublePoint(0, 0), new DoublePoint(1, 0)));
            Assert.Throws<InvalidAlignmentOperationException>(() => AlignmentDeskew.CalculateAngle(first, first));
        }
    }
}
