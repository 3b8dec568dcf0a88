/*
 * Declares an internal EllipseFitter class that has no members.
 */
using Rendario.LinearAlgebra;

namespace Rendario.AppliedMath
{
    internal class EllipseFitter
    {
    }
}
