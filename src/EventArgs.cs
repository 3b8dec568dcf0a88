/*
 * Wraps one read-only value of type T in an EventArgs so an event can hand it to its handlers, as
 * StackHolder does with each pushed or popped item; the value is fixed at construction.
 */
using System;

namespace Rendario
{
    /// <summary>
    /// Event arguments carrying a single data item.
    /// </summary>
    /// <typeparam name="T">Type of the data item.</typeparam>
    public class EventArgs<T> : EventArgs
    {
        private T data;

        /// <summary>
        /// Gets the data.
        /// </summary>
        public T Data
        {
            get { return data; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">The data item.</param>
        public EventArgs(T data)
        {
            this.data = data;
        }
    }
}
