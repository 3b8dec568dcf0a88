using System;

namespace Rendario.Threading
{
  /// <summary>
  /// Despite its name, Dequeue reads without removing. ReleaseReader has to follow to free the
  /// lock.
  /// </summary>
  internal interface IQueueReader<T> : IDisposable
  {
    /// <summary>
    /// Reads the item without removing it
    /// </summary>
    /// <returns>Data if not empty</returns>
    /// <exception cref="QueueException">Thrown when not able to read</exception>
    T Dequeue();

    /// <summary>
    /// Releases the read lock
    /// </summary>
    /// <exception cref="QueueException">No lock released</exception>
    void ReleaseReader();
  }
}
