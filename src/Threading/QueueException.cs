using System;

namespace Rendario.Threading
{
    /// <summary>
    /// Thrown by a queue that can no longer be read or written.
    /// </summary>
    internal class QueueException : Exception
    {
        public QueueException(string message)
            : base(message)
        {
        }
    }
}
