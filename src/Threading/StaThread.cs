using System.Threading;

namespace Rendario.Threading
{
    /// <summary>
    /// One background worker thread, made STA where the platform has apartments, that runs the
    /// items of a queue in order until the queue is disposed.
    /// </summary>
    internal class StaThread
    {
        private readonly Thread mThread;
        private readonly IQueueReader<SendOrPostCallbackItem> mQueueReader;

        public StaThread(IQueueReader<SendOrPostCallbackItem> reader)
        {
            mQueueReader = reader;
            mThread = new Thread(Run);
            mThread.Name = "StaThread";
            mThread.IsBackground = true;
            // Returns false on platforms without apartments, where the thread runs as it is.
            mThread.TrySetApartmentState(ApartmentState.STA);
        }

        public int ManagedThreadId
        {
            get { return mThread.ManagedThreadId; }
        }

        public void Start()
        {
            mThread.Start();
        }

        /// <summary>
        /// Ends the loop by disposing the queue and waits for the thread to end.
        /// </summary>
        public void Stop()
        {
            mQueueReader.Dispose();
            mThread.Join();
        }

        private void Run()
        {
            while (true)
            {
                SendOrPostCallbackItem item;
                try
                {
                    item = mQueueReader.Dequeue();
                }
                catch (QueueException)
                {
                    // The queue was disposed.
                    return;
                }
                item.Execute();
                mQueueReader.ReleaseReader();
            }
        }
    }
}
