/*
 * Wraps an event handler so that, whichever thread raises the event, the handler runs
 * synchronously through the SynchronizationContext captured when the wrapper was created. Create
 * keeps a static cache from each handler to its wrapper, both held weakly, so asking again for the
 * same handler returns the same wrapper delegate and a later -= with a fresh Create call removes
 * the one subscribed. IntermediateHandler swallows every exception the handler throws, while
 * IntermediateHandlerUnsafe rethrows it on the raising thread inside an ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Rendario
{
    /// <summary>
    /// Delegate wrapper that invokes a delegate on the main thread context.
    /// </summary>
    /// <typeparam name="T">Class that derived from EventArgs</typeparam>
    /// <example>
    /// <code language="C#" frame="none">
    /// class Foo 
    /// {
    ///  public event EventHandler&lt;HardwareEventArgs&gt; EventName { add{EventNameInvoker.AddHandler(value);} remove{EventNameInvoker.RemoveHandler(value);} }
    ///  protected event EventHandler&lt;HardwareEventArgs&gt; EventNameInvoker;
    ///  protected virtual void OnEventName(HardwareEventArgs e)
    ///  {
    ///    if (EventName != null)
    ///      EventName(this, e);
    ///  }
    /// }
    /// </code>
    /// </example>
    public class MainThreadEventHandler<T> where T : EventArgs
    {
        /// <summary>
        /// Allows for multiple event handlers to subscribe to the same 
        /// wrapping instance.
        /// </summary>
        private static object delegateListLock = new object();
        /// <summary>
        /// Keys weakly reference the original handlers and values the wrappers built for them;
        /// neither reference keeps its delegate alive, and as a static field it is shared by all
        /// wrappers of the same T.
        /// </summary>
        private static Dictionary<WeakReference, WeakReference> delegateList = new Dictionary<WeakReference, WeakReference>();

        /// <summary>
        /// Null when Create runs on a thread without a context, in which case the handler runs on
        /// whichever thread raises the event.
        /// </summary>
        SynchronizationContext syncContext;
        EventHandler<T> handler;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="handler">Delegate to be wrapped.</param>
        private MainThreadEventHandler(EventHandler<T> handler)
        {
            this.handler = handler;
            // SynchronizationContext.Current is read here, so Create must be called on the thread
            // the handler should later run on.
            syncContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Preferred instance creator for a MainThreadEventHandler.
        /// Allows multiple event handlers to subscribe to the same MainThreadEventHandler.
        /// </summary>
        /// <param name="handler">Delegate to be invoked on the main thread.</param>
        /// <returns>A Delegate which must be subscribed to the desired event.</returns>
        /// <example>
        /// <code>
        /// hardware.EventName += MainThreadEventHandler&lt;HardwareEventArgs&gt;.Create(Foo);
        /// </code>
        /// </example>
        public static EventHandler<T> Create(EventHandler<T> handler)
        {
            return Create(handler, false);
        }

        /// <summary>
        /// Preferred instance creator for a MainThreadEventHandler.
        /// Allows multiple event handlers to subscribe to the same MainThreadEventHandler.
        /// </summary>
        /// <param name="handler">Delegate to be invoked on the main thread.</param>
        /// <returns>A Delegate which must be subscribed to the desired event.</returns>
        /// <example>
        /// <code>
        /// hardware.EventName += MainThreadEventHandler&lt;HardwareEventArgs&gt;.Create(Foo);
        /// </code>
        /// </example>
        public static EventHandler<T> Create(EventHandler<T> handler, bool notsafe)
        {
            EventHandler<T> result = null;

            // Purge, lookup and insert run under one lock so concurrent Create calls for the same
            // handler cannot both insert a wrapper.
            lock (delegateListLock)
            {
                //Remove dead handlers from the list
                List<WeakReference> deadRefList = new List<WeakReference>();

                // Dead keys are gathered first and removed afterwards because a Dictionary cannot
                // be changed while its keys are enumerated.
                foreach (WeakReference reference in delegateList.Keys)
                {
                    if (reference.IsAlive == false)
                        deadRefList.Add(reference);
                }

                foreach (WeakReference reference in deadRefList)
                {
                    delegateList.Remove(reference);
                }

                //See if we have already created an event handler for this delegate
                foreach (WeakReference reference in delegateList.Keys)
                {
                    // Delegate equality compares target and method, so a newly built delegate for
                    // the same method on the same object matches an earlier entry.
                    if (reference.IsAlive && (EventHandler<T>)reference.Target == handler)
                    {
                        // If the wrapper itself has been collected, Target is null, result stays
                        // null and a new wrapper is built below; a live earlier wrapper is reused
                        // with the context and variant it was created with.
                        result = (EventHandler<T>)delegateList[reference].Target;
                        break;
                    }
                }

                if (result == null)
                {
                    MainThreadEventHandler<T> eventHandler = new MainThreadEventHandler<T>(handler);
                    if (notsafe)
                        result = eventHandler.CreateHandlerUnsafe();
                    else
                        result = eventHandler.CreateHandler();

                    // Both sides are stored weakly, so only the caller's subscription keeps the
                    // returned wrapper alive.
                    delegateList.Add(new WeakReference(handler), new WeakReference(result));
                }
            }

            return result;
        }

        /// <summary>
        /// Invokes the wrapped delegate on the captured context. Exceptions thrown by the delegate are ignored.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void IntermediateHandler(object sender, T args)
        {
            Trace.WriteLine("Intermediate handler thread = " + Thread.CurrentThread.Name);
            try
            {
                // Send blocks until the handler has run on the context's thread; DynamicInvoke
                // wraps handler exceptions in TargetInvocationException, and the empty catch
                // discards those as well as any thrown by Send.
                if (syncContext != null)
                    syncContext.Send(data => ((Delegate)data).DynamicInvoke(sender, args), handler);
                else
                    handler.DynamicInvoke(sender, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Invokes the wrapped delegate on the captured context. Exceptions thrown by the delegate are rethrown.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void IntermediateHandlerUnsafe(object sender, T args)
        {
            Trace.WriteLine("Intermediate handler thread = " + Thread.CurrentThread.Name);
            if (syncContext != null)
            {
                // The exception is captured inside the callback and thrown only after Send
                // returns, so it surfaces on the raising thread with the handler's exception as
                // InnerException.
                Exception inner = null;
                syncContext.Send(state =>
                {
                    try
                    {
                        if (handler != null)
                            handler(sender, args);
                    }
                    catch (Exception ex)
                    {
                        inner = ex;
                    }
                }, null);

                if (inner != null)
                    throw new ApplicationException("MainThreadEventHandler - delegate to execute on the main thread threw an exception", inner);
            }
            else if (handler != null)
                handler(sender, args);
        }

        /// <summary>
        /// Both factories bind an instance method, so the returned delegate keeps this wrapper, its
        /// handler and its context alive for as long as it stays subscribed.
        /// </summary>
        private EventHandler<T> CreateHandler()
        {
            return new EventHandler<T>(IntermediateHandler);
        }

        private EventHandler<T> CreateHandlerUnsafe()
        {
            return new EventHandler<T>(IntermediateHandlerUnsafe);
        }
    }
}
