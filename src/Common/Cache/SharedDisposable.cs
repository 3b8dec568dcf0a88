/*
 * Counts the holders of one disposable resource and disposes it when the count reaches zero. The
 * creator holds the first count. Each AddReference adds one and returns a Reference whose Dispose
 * calls Release, and every Dispose call removes one count. All count changes happen under
 * referenceLock.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Rendario.Common.Cache
{
    public class SharedDisposable<TResource> : IDisposable where TResource : class, IDisposable
    {
        private TResource resource;

        private long count;

        /// <summary>
        /// Initializes a new instance of the SharedDisposable class. Gives this instance its own Guid.NewGuid
        /// id for comparison purposes.
        /// </summary>
        /// <param name="resource">Resource this instance encapsulates.</param>
        public SharedDisposable(TResource resource)
            : this(resource, Guid.NewGuid())
        {
        }

        /// <summary>
        /// Field initialisers run before any constructor body, so this lock already exists when the
        /// constructors use it, even though it is declared after the first one.
        /// </summary>
        private readonly object referenceLock = new object();

        /// <summary>
        /// Initializes a new instance of the SharedDisposable class. Sets Id to the passed in value for this instance.
        /// This id is used for comparisons.
        /// </summary>
        /// <param name="resource">Resource this instance encapsulates.</param>
        /// <param name="id">Value to use as this Dispoable's Id.</param>
        public SharedDisposable(TResource resource, object id)
        {
            lock (referenceLock)
            {
                Id = id;
                this.resource = resource;
                // The count starts at one because the creating code owns a count and must call
                // Dispose once to give it up.
                ++count;
            }
        }

        public object Id { get; private set; }

        public TResource Resource { get { return resource; } }

        /// <summary>
        /// Add a reference to the resource, increasing the count by one. 
        /// The caller to this method is expected to Dispose() of the SharedReference instance
        /// we return in order to properly decrement the reference count.
        /// </summary>
        /// <returns>SharedReference of the same type as our resource</returns>
        public Reference<TResource> AddReference()
        {
            lock (referenceLock)
            {
                ++count;
                return new Reference<TResource>(this);
            }
        }

        /// <summary>
        /// Taken under the lock so that readers such as the cache's free check see a settled value.
        /// </summary>
        public long GetNumReferences()
        {
            lock (referenceLock)
            {
                return count;
            }
        }

        internal void Release()
        {
            Dispose();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        ~SharedDisposable()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (referenceLock)
            {
                if (disposing)
                {
                    // Every call removes one count, so calling Dispose twice on the same instance
                    // releases two counts.
                    --count;
                    if (count == 0)
                    {
                        // At zero the resource is disposed and cleared, and finalisation is
                        // suppressed because nothing is left to release; a finalizer run passes
                        // false and changes nothing.
                        if (resource != null)
                        {
                            resource.Dispose();
                            resource = null;
                        }
                        GC.SuppressFinalize(this);
                    }
                }
            }
        }
        #endregion
    }
}
