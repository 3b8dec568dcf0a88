/*
 * Runs delegates on one dedicated worker thread by putting them on a blocking queue that is shared
 * with the StaThread started in the constructor. Post only enqueues the delegate and returns. Send
 * enqueues it, blocks the caller until the item's completion handle is signalled, and then
 * rethrows any exception the delegate raised. CreateCopy returns the same instance, so every copy
 * shares the one queue and thread. Dispose stops that thread.
 */
using System;
using System.Threading;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace Rendario.Threading
{
    [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
    public class StaSynchronizationContext : SynchronizationContext, IDisposable
    {
        private BlockingQueue<SendOrPostCallbackItem> mQueue;
        private StaThread mStaThread;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="StaSynchronizationContext"/> class.
        /// </summary>
        public StaSynchronizationContext()
        {
            mQueue = new BlockingQueue<SendOrPostCallbackItem>();
            mStaThread = new StaThread(mQueue);
            mStaThread.Start();
        }

        /// <summary>
        /// When overridden in a derived class, dispatches a synchronous message to a synchronization context.
        /// </summary>
        /// <param name="d">The <see cref="T:System.Threading.SendOrPostCallback"/> delegate to call.</param>
        /// <param name="state">The object passed to the delegate.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "All exceptions are handled in wrapper delegate.")]
        public override void Send(SendOrPostCallback d, object state)
        {
            // A Send made from the worker thread itself runs inline, because queuing it and then
            // waiting would block that thread on work only it can run.
            if (Thread.CurrentThread.ManagedThreadId == mStaThread.ManagedThreadId)
            {
                d(state);
                return;
            }

            var item = new SendOrPostCallbackItem(d, state, ExecutionType.Send);
            mQueue.Enqueue(item);
            // Blocks until the item reports completion; an exception from the delegate is recorded
            // on the item rather than escaping on the worker, and is rethrown below on the
            // caller's thread.
            item.ExecutionCompleteWaitHandle.WaitOne();

            if (item.ExecutedWithException)
                throw item.Exception;
        }

        /// <summary>
        /// When overridden in a derived class, dispatches an asynchronous message to a synchronization context.
        /// </summary>
        /// <param name="d">The <see cref="T:System.Threading.SendOrPostCallback"/> delegate to call.</param>
        /// <param name="state">The object passed to the delegate.</param>
        public override void Post(SendOrPostCallback d, object state)
        {
            var item = new SendOrPostCallbackItem(d, state, ExecutionType.Post);
            mQueue.Enqueue(item);
        }

        #region IDisposable Members

        public void Dispose()
        {
            mStaThread.Stop();
        }

        /// <summary>
        /// Returning this instead of a new context means every copy posts to the same queue and
        /// worker thread.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        #endregion
    }
}
