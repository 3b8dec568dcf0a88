namespace Rendario.NonLinearMinimizers
{
  /// <summary>
  /// Fit have been succeeded, aborted or still in progress
  /// </summary>
  public enum ResultType
  {
    /// <summary>
    /// Fit is in progress
    /// </summary>
    InProgress,
    /// <summary>
    /// Fit aborted
    /// </summary>
    Aborted,
    /// <summary>
    /// Fit succeeded
    /// </summary>
    Succeeded
  };
}
