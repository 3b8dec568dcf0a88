using System;
using System.Threading;

namespace Rendario.Threading
{
    /// <summary>
    /// One delegate on the queue of a StaSynchronizationContext. A sent delegate records what it
    /// throws, so that Send can rethrow it on its caller, and signals its caller once it has run.
    /// </summary>
    internal class SendOrPostCallbackItem
    {
        private readonly SendOrPostCallback mCallback;
        private readonly object mState;
        private readonly ExecutionType mExecutionType;
        private readonly ManualResetEvent mExecutionComplete = new ManualResetEvent(false);

        public SendOrPostCallbackItem(SendOrPostCallback callback, object state, ExecutionType type)
        {
            mCallback = callback;
            mState = state;
            mExecutionType = type;
        }

        public Exception Exception { get; private set; }

        public bool ExecutedWithException
        {
            get { return Exception != null; }
        }

        public WaitHandle ExecutionCompleteWaitHandle
        {
            get { return mExecutionComplete; }
        }

        /// <summary>
        /// Runs the delegate on the calling thread; a posted delegate's exception is left to that
        /// thread, as nobody waits for it.
        /// </summary>
        public void Execute()
        {
            if (mExecutionType == ExecutionType.Post)
            {
                mCallback(mState);
                return;
            }

            try
            {
                mCallback(mState);
            }
            catch (Exception e)
            {
                Exception = e;
            }
            finally
            {
                mExecutionComplete.Set();
            }
        }
    }
}
