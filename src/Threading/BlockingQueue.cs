/*
 * Queue shared by writers and one reader at a time. Dequeue blocks until an item is there and
 * returns the head item without removing it, holding the read lock; ReleaseReader removes that
 * item and frees the lock. Dispose wakes a blocked reader, which then gets QueueException, and
 * refuses later writes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rendario.Threading
{
    internal class BlockingQueue<T> : IQueueReader<T>, IQueueWriter<T>
    {
        private readonly Queue<T> mQueue = new Queue<T>();
        private readonly object mSyncRoot = new object();
        private bool mReadHeld;
        private bool mDisposed;

        public void Enqueue(T data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            lock (mSyncRoot)
            {
                if (mDisposed)
                    throw new QueueException("The queue was disposed.");
                mQueue.Enqueue(data);
                Monitor.PulseAll(mSyncRoot);
            }
        }

        public T Dequeue()
        {
            lock (mSyncRoot)
            {
                while (!mDisposed && (mQueue.Count == 0 || mReadHeld))
                    Monitor.Wait(mSyncRoot);
                if (mDisposed)
                    throw new QueueException("The queue was disposed.");
                mReadHeld = true;
                return mQueue.Peek();
            }
        }

        public void ReleaseReader()
        {
            lock (mSyncRoot)
            {
                if (!mReadHeld)
                    throw new QueueException("No read is held.");
                mQueue.Dequeue();
                mReadHeld = false;
                Monitor.PulseAll(mSyncRoot);
            }
        }

        public void Dispose()
        {
            lock (mSyncRoot)
            {
                mDisposed = true;
                Monitor.PulseAll(mSyncRoot);
            }
        }
    }
}
