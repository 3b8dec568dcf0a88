/*
 * Extends Stack<T> with events raised after each push, pop and clear, and a warning event when Pop
 * or Peek is called on an empty stack. The members hide rather than override the base methods, so
 * events fire only when calls go through a StackHolder<T> reference; code holding it as Stack<T>
 * changes the stack without any event.
 */
using System;
using System.Collections.Generic;

namespace Rendario
{
    /// <summary>
    /// This class adds convenient events to the System.Collections.Generic.Stack.
    /// </summary>
    /// <typeparam name="T">Item contained in the stack.</typeparam>
    public class StackHolder<T> : Stack<T>
    {
        /// <summary>
        /// Occurs when [item popped].
        /// </summary>
        public event EventHandler<EventArgs<T>> ItemPopped;
        /// <summary>
        /// Occurs when [item pushed].
        /// </summary>
        public event EventHandler<EventArgs<T>> ItemPushed;
        /// <summary>
        /// Occurs when [stack empty violated].
        /// </summary>
        public event EventHandler StackEmptyViolated;
        /// <summary>
        /// Occurs when [cleared].
        /// </summary>
        public event EventHandler Cleared;

        /// <summary>
        /// Gets the popped.
        /// </summary>
        /// <returns></returns>
        public new T Pop()
        {
            // The warning is raised before base.Pop, which still throws InvalidOperationException
            // on an empty stack unless a handler has pushed an item meanwhile.
            if (Count == 0)
                StackEmptyViolated?.Invoke(this, EventArgs.Empty);

            var result = base.Pop();
            // Raised after removal, so handlers already see the shortened stack and its new Count.
            ItemPopped?.Invoke(this, new EventArgs<T>(result));
            return result;
        }

        /// <summary>
        /// Gets the peek.
        /// </summary>
        /// <returns></returns>
        public new T Peek()
        {
            if (Count == 0)
                StackEmptyViolated?.Invoke(this, EventArgs.Empty);

            return base.Peek();
        }

        /// <summary>
        /// Pushes the specified item.
        /// </summary>
        /// <param name="item">Item pushed on the stack.</param>
        public new void Push(T item)
        {
            // The pushed and cleared events also follow the base call, so handlers observe the
            // updated contents.
            base.Push(item);
            ItemPushed?.Invoke(this, new EventArgs<T>(item));
        }

        /// <summary>
        /// Clears the stack.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }
    }
}
