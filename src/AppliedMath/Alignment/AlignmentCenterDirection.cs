using Rendario.Types;

namespace Rendario.AppliedMath.Alignment
{
    ///<summary>
    ///Like Alignment3Point, but with skew actualy calculated here.
    ///</summary>
    /// <remarks>
    /// Verify calculations for SetOrigin and other funcitons. These are not full affine transforms
    /// and results from GetOrigin(regardless of ToAligned vs ToBase) always 
    /// equals to the negative sum of the SetOrigin() parameter and the values returned by TransData.ToBaseTransform.Shift!
    /// </remarks>
    public class AlignmentCenterDirection : AlignmentBase
    {
        public AlignmentCenterDirection()
        {
            // This repeats what the base constructor already does.
            TransData = new TransformData();
        }

        private double _rotation;

        private bool _defined;

        ///<summary>
        /// Sets wafer-local origin, zeros shift. 
        ///</summary>
        ///<param name="center">The x-y center point.</param>
        public void SetOrigin(DoublePoint center)
        {
            // The aligned shift is the negated center, so GetOrigin returns −center and not
            // center.
            TransData.ToAlignedTransform.Shift = -center;
            // The to-base shift uses the current skew. If SetRotation runs later, it recomputes
            // this value.
            TransData.ToBaseTransform.Shift = TransData.ToAlignedTransform.Skew * center;
            _defined = true;
        }

        ///<summary>
        /// Gets wafer-local origin. See class remarks on ToAligned vs ToBase.
        ///</summary>
        ///<returns>The coordinates.</returns>
        public DoublePoint GetOrigin()
        {
            return TransData.ToAlignedTransform.Shift;
        }

        ///<summary>
        /// Sets the rotation angle in counterclock wise radians around 0,0  in wafer local coordinates.
        ///</summary>
        ///<param name="rotation">The angle.</param>
        public void SetRotation(double rotation)
        {
            _rotation = rotation;
            // A new rotation replaces the skew, while the origin stored in the to-aligned shift is
            // kept.
            TransData.ToAlignedTransform.Skew = new MatrixRotD(rotation);
            TransData.ToBaseTransform.Skew = (MatrixD)TransData.ToAlignedTransform.Skew.Clone();
            // The to-base skew is kept as the exact inverse of the to-aligned skew.
            TransData.ToBaseTransform.Skew.Invert();
            // This is the same value SetOrigin computes, Skew·center, since the to-aligned shift
            // equals −center.
            TransData.ToBaseTransform.Shift = TransData.ToAlignedTransform.Skew*-TransData.ToAlignedTransform.Shift;
            _defined = true;
        }

        ///<summary>
        /// Gets the rotation.
        ///</summary>
        ///<returns>Wfaer-local CCW rotation in degrees around 0,0.</returns>
        public double GetRotation()
        {
            // This returns the stored value unchanged, in whatever unit was passed to SetRotation.
            return _rotation;
        }

        ///<summary>
        /// Clears the alignment and resets back to default configuration.
        ///</summary>
        public void ClearAlignment()
        {
            TransData = new TransformData();
            _defined = false;
        }

        /// <summary>
        /// True if the transform has been performed. Cleared only by ClearAlignment().
        /// </summary>
        public override bool IsDefined
        {
            get { return _defined; }
        }
    }
}
