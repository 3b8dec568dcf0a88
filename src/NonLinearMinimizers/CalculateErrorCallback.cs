namespace Rendario.NonLinearMinimizers
{
  /// <summary>
  /// Prototype of a callback function that will be provided by the implementor
  /// of the optimization to specify what function is to be evaluated.
  /// </summary>
  /// <param name="parameters">The parameters required by the function to be evaluated.</param>
  /// <param name="sseError">The SSE of the algorithm.</param>
  /// <param name="cancelRequest">With value equal true aborts the calculations.</param>
  public delegate void CalculateErrorCallback(double[] parameters,out double sseError, out bool cancelRequest);
}
