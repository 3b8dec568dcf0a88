using Rendario.Types;

namespace Rendario.AppliedMath.Alignment
{
    ///<summary>
    /// Pair of coordinates of one alignment point in the aligned and in the base coordinate system.
    /// </summary>
    public struct AlignmentPair
    {
        private DoublePoint _base;
        private DoublePoint _aligned;

        ///<summary>
        /// Public constructor.
        ///</summary>
        public AlignmentPair(DoublePoint alignedCoordinates, DoublePoint baseCoordinates)
        {
            // The constructor takes the aligned point first and the base point second.
            _aligned = alignedCoordinates;
            _base = baseCoordinates;
        }

        ///<summary>
        /// Base coordinate system value for one alignment point.
        ///</summary>
        public DoublePoint BaseCoordinates
        {
            get { return _base; }
            set { _base = value; }
        }

        ///<summary>
        /// Aligned coordinate system value of the alignment point.
        ///</summary>
        public DoublePoint AlignedCoordinates
        {
            get { return _aligned; }
            set { _aligned = value; }
        }

        /// <summary>
        /// Internal method required for ensuring that passed values are valid.
        /// </summary>
        public void AssertRange()
        {
            // The struct is copied by value, so callers check their own copy.
            _aligned.AssertRange();
            _base.AssertRange();
        }
    }
}
