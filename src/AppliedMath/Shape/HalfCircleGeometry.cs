using System;

using Rendario.Common.Quantities;
using Rendario.Common.Quantities.Positioning;

namespace Rendario.AppliedMath.Shape
{
    /// <summary>
    /// Simple class that defines half circle
    /// which is a part of PartialCircleWaferManager
    /// </summary>
    public sealed class HalfCircleGeometry : PartialCircleGeometry
    {
        #region Propertie(s)
        /// <summary>
        /// Returns edge 1 of a half circle geometry unit
        /// </summary>
        public override LineSegment Edge1
        {
            get
            {
                // The edge starts at the displacement point on the chord, which lies at distance
                // DisplacementVector.Y from the center.
                var orgFirstPoint = this.DisplacementVector;
                //Using the intersection with circle
                var secondYPos = this.DisplacementVector.Y;
                // The chord end is where the line at that distance meets the circle, half the
                // chord being sqrt(r² − d²). For example, a 200 size and a displacement of 60 give
                // sqrt(100² − 60²) = 80. If the displacement exceeds the radius, the root is NaN.
                double secondXPos = Math.Sqrt(Math.Pow(CircleSize.GetValue(SIPrefix.None) / 2, 2) -
                                              Math.Pow(DisplacementVector.Y.GetValue(SIPrefix.None), 2));
                var orgSecondPoint = new Point<Length>(
                    new Length(secondXPos, SIPrefix.None), secondYPos);

                // The edge is built in unrotated space and then turned by −OffsetR. ContainsPoint
                // turns points by +OffsetR to undo this.
                var rot = new MatrixRotD(-OffsetR.GetValue(AngleUnit.Degree));
                return new LineSegment(
                    rot.RotatePointInGraphicCoordinate(orgFirstPoint),
                    rot.RotatePointInGraphicCoordinate(orgSecondPoint));
            }
        }
        /// <summary>
        /// Returns edge 2 of a half circle geometry unit
        /// </summary>
        public override LineSegment Edge2
        {
            get
            {
                var orgFirstPoint = this.DisplacementVector;
                //using the intersection point with circle
                var secondYPosition = this.DisplacementVector.Y;
                // This mirrors Edge1 with a negative root, so the two edges run from the
                // displacement point to the two chord ends.
                double secondXPosition = -Math.Sqrt(Math.Pow(CircleSize.GetValue(SIPrefix.None) / 2, 2) -
                                                    Math.Pow(DisplacementVector.Y.GetValue(SIPrefix.None), 2));
                var orgSecondPoint = new Point<Length>(
                    new Length(secondXPosition, SIPrefix.None), secondYPosition);
                var rot = new MatrixRotD(-OffsetR.GetValue(AngleUnit.Degree));
                return new LineSegment(
                    rot.RotatePointInGraphicCoordinate(orgFirstPoint),
                    rot.RotatePointInGraphicCoordinate(orgSecondPoint));
            }
        }
        /// <summary>
        /// Returns the listed rotation of the Sections of a half circle geometry unit.
        /// </summary>
        public override Angle EdgesRotation
        {
            // A half circle's edges lie 180 degrees apart. GetCenter halves this value.
            get { return new Angle(180, AngleUnit.Degree); }
        }
        #endregion

        #region method(s)
        /// <summary>
        /// Check does the point is within the geometry
        /// </summary>
        /// <param name="p">The point x-y point</param>
        /// <returns>false = not in the geometry, true = is in the geometry</returns>
        public override bool ContainsPoint(Point<Length> p)
        {
            // Points outside the full circle are rejected before the rotation is applied.
            if (p.Magnitude() > CircleSize / 2) 
                return false;
            //rotate the vector to be on X-AXIS
            var r = new MatrixRotD(OffsetR.GetValue(AngleUnit.Degree));
            // The point is rotated by +OffsetR, which undoes the −OffsetR used for the edges, so
            // the chord test becomes a plain Y comparison.
            var pRot = r.RotatePointInGraphicCoordinate(p);
            // The small negative tolerance keeps points that lie on the chord from being rejected
            // by rounding.
            if (pRot.Y.GetValue(SIPrefix.None) - DisplacementVector.Y.GetValue(SIPrefix.None) < -10e-13) return false;
            return true;
        }

        /// <summary>
        /// Create new instance of this geometry shape.
        /// </summary>
        public override PartialCircleGeometry Clone()
        {
            // Only the Y displacement is passed on, because this constructor always sets X to
            // zero.
            return new HalfCircleGeometry(CircleSize, DisplacementVector.Y, OffsetR);
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor for a half circle geometry unit
        /// X vector of displacement = 0
        /// </summary>
        /// <param name="circleSize">The size of the circle</param>
        /// <param name="displacementLength">The length of displacement.</param>
        /// <param name="offsetR">The angle of radius(clockwise) in the full wafer where this geometry should be rotated on</param>
        public HalfCircleGeometry(Length circleSize, Length displacementLength, Angle offsetR)
        {
            // All three arguments are required. The messages say "Quarter" but are raised by the
            // half circle.
            if(circleSize == null) throw new ArgumentNullException("circleSize", "Cannot construct Quarter wafer geometry with empty argument");
            if(offsetR == null) throw new ArgumentNullException("offsetR", "Cannot construct Quarter wafer geometry with empty argument");
            if(displacementLength == null) throw new ArgumentNullException("displacementLength", "Cannot construct Quarter wafer geometry with empty argument");
            CircleSize = circleSize;
            OffsetR = offsetR;
            // The X displacement is always zero, which places the chord at distance Y from the
            // center.
            DisplacementVector = new Point<Length>(new Length(0), displacementLength);
        }
        #endregion
    }
}
