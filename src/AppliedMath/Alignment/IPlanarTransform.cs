using Rendario.Types;

namespace Rendario.AppliedMath.Alignment
{
    ///<summary>
    /// Transforms coordinates between a base and an aligned coordinate system.
    ///</summary>
    public interface IPlanarTransform
    {
        ///<summary>
        /// Converts the input coordinates from base to aligned coordinate system.
        ///</summary>
        ///<param name="baseCoordinates">The coordinates in base system to be transformed.</param>
        ///<returns>The corresponding coordinates in the aligned coordinate system.</returns>
        DoublePoint TransformToAlignedCoordinates(DoublePoint baseCoordinates);

        ///<summary>
        /// Converts the input coordinates from aligned to base coordinate system.
        ///</summary>
        ///<param name="alignedCoordinates">The coordinates in the aligned system to be transformed.</param>
        ///<returns>The corresponding coordinates in the stage coordinate system.</returns>
        DoublePoint TransformToBaseCoordinates(DoublePoint alignedCoordinates);
    }
}
