using System;

using Rendario.Types;

namespace Rendario.AppliedMath.Alignment
{
    public static class AlignmentDeskew
    {
        public enum SnapDirections
        {
            Horizontal = 1,
            Vertical
        }

        // the smallest vector magnitude accepted for calculating an angle
        private const double MinimumVectorMagnitudeRequirement = 4.940656e-318;

        /// <summary>
        /// Calculates an angle between a vector specified by point pair first, second and the x axis
        /// in degrees.
        /// </summary>
        /// <param name="first">Origin point of the vector.</param>
        /// <param name="second">Endpoint of the vector.</param>
        /// <remarks>
        /// Both points have to be in aligned coordinates.
        /// This is a convenience method for 2-point alignment.
        /// </remarks>
        public static double CalculateAngle(DoublePoint first, DoublePoint second)
        {
            SnapDirections snapDir;
            return CalculateAngle(first, second, out snapDir);
        }

        /// <summary>
        /// Calculates an angle between a vector specified by point pair first, second and the x axis
        /// in degrees and returns the axis the vector is closest to.
        /// </summary>
        /// <param name="first">Origin point of the vector.</param>
        /// <param name="second">Endpoint of the vector.</param>
        /// <param name="snapDir">The axis to which the vector is closer.</param>
        public static double CalculateAngle(DoublePoint first, DoublePoint second, out SnapDirections snapDir)
        {
            first.AssertRange();
            second.AssertRange();
            // Skew is the angle that the axes have to be rotated in base coordinate system to be parallel with aligned coordinate system.
            DoublePoint firstToSecond = second - first;
            // Atan2 returns a value in (−180, 180] degrees. For example, (1, 1) gives 45.
            double initialSkew = ConvertUnit.DegreeFromRadian(Math.Atan2(firstToSecond.Y, firstToSecond.X));
            // determine to which axis the x line is closer and subtract this from the calculated initial skew
            // otherwise the calculated result would be too large.
            Int32 subtrahend = Convert.ToInt32(Normalize.AngleTo180(initialSkew) / 90);
            // ±1 means the vector snaps to the Y axis. Both 0 and ±2 count as horizontal.
            snapDir = Math.Abs(subtrahend) == 1 ? SnapDirections.Vertical : SnapDirections.Horizontal;

            // The result is the remaining offset to the snapped axis. For example, 80 gives 90 −
            // 80 = 10.
            return subtrahend * 90 - initialSkew;
        }

        ///<summary>
        /// Calculates the skew angle for deskewing the wafer based on the 2 alignment points.
        ///</summary>
        ///<param name="first">The first alignment pair.</param>
        ///<param name="second">The second alignment pair.</param>
        ///<returns>The calculated deskew angle.</returns>
        ///<exception cref="InvalidAlignmentOperationException">Thrown if the distance between the base points is too small.</exception>
        public static double CalculateAngle(AlignmentPair first, AlignmentPair second)
        {
            first.AssertRange();
            second.AssertRange();
            DoublePoint alignedDelta = second.AlignedCoordinates - first.AlignedCoordinates;
            DoublePoint baseDelta = second.BaseCoordinates - first.BaseCoordinates;
            AssertMinimumDistance(alignedDelta);
            AssertMinimumDistance(baseDelta);
            double alignedAngle = Math.Atan2(alignedDelta.Y, alignedDelta.X);
            double baseAngle = Math.Atan2(baseDelta.Y, baseDelta.X);
            // The result is not normalized and can fall outside ±180.
            double skewAngle = alignedAngle - baseAngle;
            skewAngle = ConvertUnit.DegreeFromRadian(skewAngle);
            return skewAngle;
        }

        /// <summary>
        /// Calculates an angle between two vectors a and b
        /// in degrees.
        /// </summary>
        /// <param name="a">A DoublePoint structure.</param>
        /// <param name="b">Another DoublePoint structure.</param>
        /// <remarks>
        /// This is a convenience method for 2-point alignment.
        /// </remarks>
        /// <exception cref="InvalidAlignmentOperationException">This exception is thrown if a vector is too short.</exception>
        public static double CalculateAngleBetweenTwoVectors(DoublePoint a, DoublePoint b)
        {
            AssertMinimumDistance(a);
            AssertMinimumDistance(b);

            double axAngle = Math.Atan2(a.Y, a.X);
            double bxAngle = Math.Atan2(b.Y, b.X);
            double skewAngle = ConvertUnit.DegreeFromRadian(bxAngle - axAngle);

            // force the angle to fall within -180 and 180 degrees
            while (skewAngle > 180) skewAngle -= 360;
            while (skewAngle < -180) skewAngle += 360;
            return skewAngle;
        }

        private static void AssertMinimumDistance(DoublePoint delta)
        {
            // Guard against division by zero.
            if (Math.Sqrt(delta.Square) < AlignmentDeskew.MinimumVectorMagnitudeRequirement)
                throw new InvalidAlignmentOperationException(string.Format("Internal error. The alignment points for calculating the deskew angle are too close. The point delta is {0}", delta));
        }
    }
}
