using System;

namespace Rendario.Threading
{
  /// <summary>
  /// Check IsEmpty before calling Dequeue.
  /// </summary>
  internal interface IItemQueue : IDisposable
  {
    /// <summary>
    /// Gets and empty state
    /// </summary>
    bool IsEmpty { get; }

    /// <summary>
    /// Method to get the item from queue
    /// </summary>
    /// <returns></returns>
    SendOrPostCallbackItem Dequeue();
  }
}
