namespace Rendario.LinearAlgebra
{
  /// <summary>
  /// Class to allow external solver search function
  /// </summary>
  public interface IFunctor
  {
    /// <summary>
    /// Applies the model to m_EstimatedValues
    /// </summary>
    /// <param name="index">Index</param>
    /// <returns></returns>
    double getEstimatedValue(int index);
  }
}
