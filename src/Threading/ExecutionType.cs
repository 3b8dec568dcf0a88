namespace Rendario.Threading
{
  /// <summary>
  /// Enumeration of SynchronizationContext items
  /// </summary>
  internal enum ExecutionType
  {
    /// <summary>
    /// Asynchronous execution
    /// </summary>
    Post,
    /// <summary>
    /// Synchronous execution
    /// </summary>
    Send,
  }
}
