using System;

using Rendario.Types;

namespace Rendario.AppliedMath.Alignment
{
    /// <summary>
    /// Basic alignment functionality. This base is sufficient for alignment schemes defined by a transformation matrix.
    /// </summary>
    public abstract class AlignmentBase : IPlanarTransform
    {
        ///<summary>
        /// Translates coordinates from base coordinate system to aligned coordinate system. 
        ///</summary>
        ///<param name="baseCoordinates">Coordinates in the base coordinate system.</param>
        ///<returns>The point in the aligned coordinate system corresponding to baseCoordinates.</returns>
        public DoublePoint TransformToAlignedCoordinates(DoublePoint baseCoordinates)
        {
            // The result is undefined until TransData has a skew, because the default Transform
            // starts with an empty MatrixD.
            return _transData.ToAlignedTransform.Convert(baseCoordinates);
        }

        ///<summary>
        /// Translates coordinates from aligned coordinate system to base coordinate system.
        ///</summary>
        ///<param name="alignedCoordinates">Coordinates in the aligned coordinate system.</param>
        ///<returns>The point in the base coordinate system corresponding to alignedCoordinates</returns>
        public DoublePoint TransformToBaseCoordinates(DoublePoint alignedCoordinates)
        {
            return _transData.ToBaseTransform.Convert(alignedCoordinates);
        }

        ///<summary>
        /// Property specifying if the transformation has been defined.
        ///</summary>
        ///<value>The value must be true if transformation has been performed at least once otherwise false.</value>
        public abstract bool IsDefined { get; }
        #region Helper classes

        ///<summary>
        /// This class represents one transform from one Cartesian coordinate system to another. Contains
        /// skew (linear transform) and shift (the translation part of the affine transform). The shift
        /// is added first and the linear transformation is applied to the result.
        ///</summary>
        protected class Transform
        {
            private MatrixD _skew;
            private DoublePoint _shift;

            ///<summary>
            /// Default ctor. Initializes skew and shift to empty.
            ///</summary>
            public Transform()
            {
                _skew = new MatrixD();
                _shift = DoublePoint.NULL;
            }
            public Transform(double defaultSkew)
            {
                _skew = new MatrixRotD(defaultSkew);
                _shift = DoublePoint.NULL;
            }

            public MatrixD Skew
            {
                get { return _skew; }
                set { _skew = value; }
            }

            public DoublePoint Shift
            {
                get { return _shift; }
                set { _shift = value; }
            }

            ///<summary>
            /// Converts the vector to other coordinate system defined by this transformation.
            ///</summary>
            ///<param name="vector">Vector in the old coordinate system.</param>
            ///<returns>Vector in the new coordinate system.</returns>
            public DoublePoint Convert(DoublePoint vector)
            {
                // The shift is added before the skew is applied, and the shift values in the
                // Alignment classes are computed for this order.
                return Skew * (vector + Shift);
            }
        }

        ///<summary>
        /// Simple combination class that contains 2 transform objects, one Cartesian coordinate system to another and
        /// from the second one back to the first. The two transforms are inverse to each other as they are
        /// almost invariably derived from one another.
        ///</summary>
        protected class TransformData
        {
            private Transform _toAlignedTransform;
            private Transform _toBaseTransform;

            ///<summary>
            /// Default ctor. Initializes the base and aligned transform objects.
            ///</summary>
            public TransformData()
            {
                _toAlignedTransform = new Transform();
                _toBaseTransform = new Transform();
            }

            public TransformData(double defaultSkew)
            {
                _toAlignedTransform = new Transform(defaultSkew);
                // The to-base transform uses the negated angle so that it inverts the to-aligned
                // rotation when there are no pairs.
                _toBaseTransform = new Transform(-defaultSkew);
            }

            public Transform ToAlignedTransform
            {
                get { return _toAlignedTransform; }
                set { _toAlignedTransform = value; }
            }

            public Transform ToBaseTransform
            {
                get { return _toBaseTransform; }
                set { _toBaseTransform = value; }
            }
        }
        #endregion

        private TransformData _transData;

        ///<summary>
        /// Default protected ctor.
        ///</summary>
        protected AlignmentBase()
        {
            _transData = new TransformData();
        }

        /// <summary>
        /// Property for accessing the internal transform representation.
        /// </summary>
        protected TransformData TransData
        {
            get { return _transData; }
            set { _transData = value; }
        }
    }
}
