using System;

namespace Rendario.LinearAlgebra
{
  /// <summary>
  /// Enumeration of possible algorithms
  /// </summary>
  [Serializable]
  public enum SolverAlgorithm
  {
    /// <summary>
    /// Gaussian elimination
    /// </summary>
    GaussianElimination,
    /// <summary>
    /// LU decomposition
    /// </summary>
    LU,
    /// <summary>
    /// Singular value decomposition
    /// </summary>
    SVD
  };
}
