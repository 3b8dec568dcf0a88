using System;

namespace Rendario.Threading
{
  /// <summary>
  /// Null items are rejected, and writing after disposal throws QueueException.
  /// </summary>
  internal interface IQueueWriter<T> : IDisposable
  {
    /// <summary>
    /// Writes the item on the queue
    /// </summary>
    /// <param name="data">Data not null</param>
    /// <exception cref="ArgumentNullException">Thrown when sent null</exception>
    /// <exception cref="QueueException">Thrown when queue was disposed</exception>
    void Enqueue(T data);
  }
}
