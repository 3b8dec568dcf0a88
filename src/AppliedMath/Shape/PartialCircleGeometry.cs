using Rendario.Common.Quantities;
using Rendario.Common.Quantities.Positioning;

namespace Rendario.AppliedMath.Shape
{
    /// <summary>
    /// Base class for the geometries of the WaferGeometryUnit.
    /// </summary>
    public abstract class PartialCircleGeometry
    {
        #region Propertie(s)
        /// <summary>
        /// Gets or sets the angle by which this geometry is rotated.
        /// </summary>
        /// <value>The R.</value>
        public virtual Angle OffsetR { get; protected set; }



        /// <summary>
        /// Gets or sets displacement vector.
        /// </summary>
        /// <value>The displacement vector.</value>
        public virtual Point<Length> DisplacementVector { get; protected set; }

        /// <summary>
        /// Gets or sets the size of the full circle
        /// </summary>
        public virtual Length CircleSize { get; protected set; }

        /// <summary>
        /// Returns edge 1 of the geometry unit
        /// </summary>
        public abstract LineSegment Edge1 { get; }

        /// <summary>
        /// Returns edge 2 of the geometry unit
        /// </summary>
        public abstract LineSegment Edge2 { get; }

        /// <summary>
        /// Gets the edge rotation.
        /// </summary>
        /// <value>The edge rotation.</value>
        public abstract Angle EdgesRotation { get; }

        /// <summary>
        /// Gets the rotated displacement vector by OffsetR.
        /// </summary>
        /// <value>The rotated displacement vector.</value>
        public virtual Point<Length> RotatedDisplacementVector
        {
            get
            {
                // The same −OffsetR rotation is used for the edges, so the result lines up with
                // Edge1.P1 and Edge2.P1 for the shown subclasses.
                var r = new MatrixRotD(-OffsetR.GetValue(AngleUnit.Degree));
                return r.RotatePointInGraphicCoordinate(DisplacementVector);
            }
        }

        /// <summary>
        /// This is the angle from the +X axis to the far end of Edge1, as measured by
        /// Point.AngleBetween.
        /// </summary>
        public virtual Angle EdgeAngle1
        {
            get
            {
                Point<Length> xAxis = new Point<Length>(new Length(1), new Length(0));
                Point<Length> e = Edge1.P2;
                return Point<Length>.AngleBetween(xAxis, e);
            }
        }

        public virtual Angle EdgeAngle2
        {
            get
            {
                Point<Length> xAxis = new Point<Length>(new Length(1), new Length(0));
                Point<Length> e = Edge2.P2;
                return Point<Length>.AngleBetween(xAxis, e);
            }
        }
        #endregion

        #region Constructor(s)
        #endregion

        #region method(s)
        /// <summary>
        /// Check does the point is within the geometry
        /// </summary>
        /// <param name="p">The point x-y point</param>
        /// <returns>false = not in the geometry, true = is in the geometry</returns>
        public abstract bool ContainsPoint(Point<Length> p);

        /// <summary>
        /// Gets the coordinates of the WFU geometry center.
        /// </summary>
        public Point<Length> GetCenter()
        {
            // The longer edge is cut to the length of the shorter one so that the midpoint sits
            // symmetrically between the edges.
            var e1 = Edge1;
            if (e1.Length > Edge2.Length) e1.Resize(Edge2.Length);
            // Half of EdgesRotation is used, for example 45 degrees for a quarter and 90 for a
            // half, to turn the edge toward the bisector of the sector.
            var angleToRotate = EdgesRotation / 2;
            var p1 = e1.P1;
            var p2 = e1.P2;
            // The far end is rotated about the edge start, which stays in place.
            var rot = new MatrixRotD(-angleToRotate.GetValue(AngleUnit.Degree));
            var d = rot.RotatePointInGraphicCoordinate(p2 - p1);
            p2 = new Point<Length>(p1.X + d.X, p1.Y + d.Y);
            e1 = new LineSegment(p1, p2);
            // The center is the midpoint of the rotated and trimmed edge.
            return e1.GetMidPoint();
        }

        /// <summary>
        /// Create new instance of this geometry shape.
        /// </summary>
        public abstract PartialCircleGeometry Clone();
        #endregion

    }
}
