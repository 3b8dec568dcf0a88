namespace Rendario.NonLinearMinimizers
{
  /// <summary>
  /// Public interface to seach algorithms
  /// </summary>
  public interface ISearch
  {
    /// <summary>
    /// Method to initialize the search algorithm
    /// </summary>
    /// <param name="initialGuess">Initial guess</param>
    /// <param name="delta">Initial delta steps for each parameter</param>
    /// <param name="tolerance">Termination criteria</param>
    /// <param name="maxIterations">Maximum iterations</param>
    /// <param name="calcFit">Callback to calculate fit</param>
    void Initialize(double[] initialGuess, double[] delta, double tolerance, int maxIterations, CalculateErrorCallback calcFit);

    /// <summary>
    /// Perform search, returns Fit SearchStatus
    /// </summary>
    /// <returns>SearchStatus object</returns>
    SearchStatus DoSearch();
  }
}
