/*
 * Gives one holder a counted handle on a SharedDisposable's resource. Disposing the handle gives
 * up that count, and the resource is disposed once every count is gone. CreateSingleReference
 * builds a shared wrapper whose only remaining count belongs to the returned handle.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Rendario.Common.Cache
{
    public class Reference<TResource> : IDisposable where TResource : class, IDisposable
    {
        private bool disposed;

        private SharedDisposable<TResource> owner;

        internal Reference(SharedDisposable<TResource> owner)
        {
            this.owner = owner;
        }

        public static Reference<TResource> CreateSingleReference(TResource resource)
        {
            return CreateSingleReference(resource, Guid.NewGuid());
        }

        public static Reference<TResource> CreateSingleReference(TResource resource, object id)
        {
            // The constructor sets the count to 1, AddReference raises it to 2, and leaving the
            // using block drops it back to 1. Disposing the returned Reference then takes the
            // count to 0 and disposes the resource.
            using (SharedDisposable<TResource> sharedDisposable = new SharedDisposable<TResource>(resource, id))
            {
                return sharedDisposable.AddReference();
            }
        }

        public TResource Resource
        {
            get
            {
                // Reading the resource through a disposed handle throws, even when other holders
                // still keep it alive.
                if (disposed)
                    throw new ObjectDisposedException("Reference");

                return owner.Resource;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The count is released only on an explicit Dispose; the finalizer path leaves
                    // the owner untouched.
                    if (owner != null)
                    {
                        owner.Release();
                        owner = null;
                    }
                }
                disposed = true;
            }
        }

        /// <summary>
        /// This destructor will run only if the Dispose method does not get called.
        /// </summary>
        ~Reference()
        {
            Dispose(false);
        }
        #endregion
    }
}
