using System;

using Rendario.Common.Quantities;
using Rendario.Common.Quantities.Positioning;

namespace Rendario.AppliedMath.Shape
{
    /// <summary>
    /// A unit object for geometry manipulation on wafers. Mainly used for the 
    /// PartialCircleWaferManager object.
    /// </summary>
    [global::System.Serializable]
    public sealed class QuarterCircleGeometry : PartialCircleGeometry
    {
        #region Propertie(s)
        /// <summary>
        /// Gets or sets the size of the rectangle
        /// </summary>
        /// <remarks>Uses full size as it suits its need of the override of WaferGeometryUnit that describes a QuarterCircleWaferSector.
        /// <para>No calculations(such as dividing by 2) is needed as long as this object is used through its PartialCircleWaferGeometry</para>
        ///</remarks>
        public Size<Length> Size { get; private set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor for a quater wafer geometry unit
        /// </summary>
        public QuarterCircleGeometry(Length circleSize, Point<Length> displacementVector, Angle offsetR, Size<Length> size)
        {
            // The size argument is not checked for null, so a default Size reaches the edges
            // unchecked.
            if(circleSize == null) throw new ArgumentNullException("circleSize", "Cannot construct Quarter wafer geometry with empty argument");
            // Point is checked by its components, which implies it cannot itself be null.
            if(displacementVector.X == null || displacementVector.Y == null) throw new ArgumentNullException("displacementVector", "Cannot construct Quarter wafer geometry with empty argument");
            if(offsetR == null) throw new ArgumentNullException("offsetR", "Cannot construct Quarter wafer geometry with empty argument");
            DisplacementVector = displacementVector;
            CircleSize = circleSize;
            OffsetR = offsetR;
            Size = size;
        }
        #endregion

        #region method(s)
        /// <summary>
        /// ToString of this object
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            string retval = "{";
            retval += "FullSize: " + CircleSize + " | ";
            retval += "DisplacementVector: " + DisplacementVector + " | ";
            retval += "Size: " + Size + " | ";
            retval += "R: " + OffsetR + " | ";
            retval += "}";
            return retval;
        }

        /// <summary>
        /// Returns edge 1 of a quarter wafer geometry unit
        /// </summary>
        public override LineSegment Edge1
        {
            get
            {
                var orgFirstPoint = DisplacementVector;
                // Edge1 runs along +Width from the displacement point before the rotation is
                // applied.
                var orgSecondPoint = new Point<Length>(orgFirstPoint.X + Size.Width,
                                                       orgFirstPoint.Y);

                var rot = new MatrixRotD(-OffsetR.GetValue(AngleUnit.Degree));
                return new LineSegment(
                    rot.RotatePointInGraphicCoordinate(orgFirstPoint),
                    rot.RotatePointInGraphicCoordinate(orgSecondPoint));
            }
        }

        /// <summary>
        /// Returns edge 2 of a quarter wafer geometry unit
        /// </summary>
        public override LineSegment Edge2
        {
            get
            {
                var orgFirstPoint = DisplacementVector;
                // Edge2 runs along +Height from the displacement point, 90 degrees from Edge1.
                var orgSecondPoint = new Point<Length>(orgFirstPoint.X,
                                                       orgFirstPoint.Y + Size.Height);

                var rot = new MatrixRotD(-OffsetR.GetValue(AngleUnit.Degree));
                return new LineSegment(
                    rot.RotatePointInGraphicCoordinate(orgFirstPoint),
                    rot.RotatePointInGraphicCoordinate(orgSecondPoint));
            }
        }

        /// <summary>
        /// Returns the listed rotation of the Sections of a quarter wafer geometry unit.
        /// </summary>
        public override Angle EdgesRotation
        {
            get { return new Angle(90, AngleUnit.Degree); }
        }

        /// <summary>
        /// Check does the point is within the geometry
        /// </summary>
        /// <param name="p">The point x-y point</param>
        /// <returns> false not in the geometry true=is in the geometry</returns>
        public override bool ContainsPoint(Point<Length> p)
        {
            // Points outside the full circle are rejected first.
            if (p.Magnitude() > CircleSize / 2) 
                return false;

            var rot = new MatrixRotD(-OffsetR.GetValue(AngleUnit.Degree));
            // The point is made relative to the rotated corner, meaning the displacement point.
            var p1 = p - RotatedDisplacementVector;
            var widthAxis = new Point<Length>(Size.Width, new Length(0));
            // The width and height axes are rotated the same way as the edges, so both tests work
            // in world coordinates.
            var widthRotated = rot.RotatePointInGraphicCoordinate(widthAxis);
            var heightAxis = new Point<Length>(new Length(0), Size.Height);
            var heightRotated = rot.RotatePointInGraphicCoordinate(heightAxis);
            var test1 = Point<Length>.DotProduct(widthRotated, p1);
            var test2 = Point<Length>.DotProduct(heightRotated, p1);
            // The point is inside when it lies on the positive side of both edge directions,
            // boundaries included. There is no far limit beyond the circle check.
            if (test1 >= 0 && test2 >= 0) return true;
            return false;
        }

        /// <summary>
        /// Create new instance of this geometry shape.
        /// </summary>
        public override PartialCircleGeometry Clone()
        {
            return new QuarterCircleGeometry(CircleSize, DisplacementVector, OffsetR, Size);
        }
        #endregion
    }
}
