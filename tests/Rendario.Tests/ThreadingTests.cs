/*
 * Exercises a context that runs delegates on its own worker thread, and a handler wrapper that
 * routes event calls through the context that was current when it was created. Tests where Send
 * could block forever run inside WithinTimeout. WithContext also installs a fresh context as
 * current for the body. Worker thread identity is read back through a Send, which blocks until the
 * worker has run the delegate.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Rendario.Threading;
using Xunit;

namespace Rendario.Tests
{
    public class ThreadingTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Runs the test body on a pool thread, so that a Send that never returns fails the test.
        /// </summary>
        private static void WithinTimeout(Action body)
        {
            // If the body throws, Wait throws an AggregateException. If the body is still running
            // after ten seconds, Wait returns false. Either outcome fails the test.
            Assert.True(Task.Run(body).Wait(Timeout), "The test timed out.");
        }

        private static int WorkerThreadId(SynchronizationContext context)
        {
            // Managed thread ids start above 0, so 0 means the delegate never ran. Send returns
            // only after the delegate has run, so id is set by the time it is returned.
            int id = 0;
            context.Send(state => id = Thread.CurrentThread.ManagedThreadId, null);
            return id;
        }

        [Fact]
        public void SendRunsOnTheWorkerThread()
        {
            WithinTimeout(() =>
            {
                using (var context = new StaSynchronizationContext())
                {
                    int workerId = WorkerThreadId(context);
                    Assert.NotEqual(0, workerId);
                    // The worker must be a different thread from the pool thread that called Send.
                    Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, workerId);
                }
            });
        }

        [Fact]
        public void SendRethrowsOnTheCaller()
        {
            WithinTimeout(() =>
            {
                using (var context = new StaSynchronizationContext())
                {
                    var thrown = new InvalidOperationException("boom");
                    var caught = Assert.Throws<InvalidOperationException>(() => context.Send(state => { throw thrown; }, null));
                    // Same, not merely the same type: the original exception object must come
                    // back, neither wrapped nor copied.
                    Assert.Same(thrown, caught);
                    // The worker survives a failed Send.
                    Assert.NotEqual(0, WorkerThreadId(context));
                }
            });
        }

        [Fact]
        public void PostReturnsAtOnceAndRunsInOrder()
        {
            using (var context = new StaSynchronizationContext())
            using (var gate = new ManualResetEventSlim())
            using (var done = new ManualResetEventSlim())
            {
                var order = new List<int>();
                // Post returns while its delegate still waits for the gate.
                context.Post(state => gate.Wait(Timeout), null);
                // The first delegate holds the worker at the gate, so these five posts and the
                // done signal pile up in the queue. The empty list below then shows that Post ran
                // nothing inline.
                for (int i = 0; i < 5; i++)
                    context.Post(state => order.Add((int)state), i);
                context.Post(state => done.Set(), null);
                Assert.Empty(order);

                gate.Set();
                // done was posted last, so its signal means the five earlier delegates have run,
                // and they must have run in posting order.
                Assert.True(done.Wait(Timeout));
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            }
        }

        [Fact]
        public void SendFromTheWorkerRunsInline()
        {
            using (var context = new StaSynchronizationContext())
            using (var done = new ManualResetEventSlim())
            {
                bool ran = false;
                context.Post(state =>
                {
                    // This Send is issued on the worker itself. If it queued and waited for the
                    // worker, it would deadlock, done would never be set and the wait below would
                    // time out.
                    context.Send(inner => ran = true, null);
                    done.Set();
                }, null);
                Assert.True(done.Wait(Timeout));
                Assert.True(ran);
            }
        }

        [Fact]
        public void CopyIsTheSameAndDisposeRefusesPosts()
        {
            var context = new StaSynchronizationContext();
            Assert.Same(context, context.CreateCopy());
            // Disposed directly rather than in a using block, because disposal is the step under
            // test.
            context.Dispose();
            var refused = Record.Exception(() => context.Post(state => { }, null));
            // The refused Post is checked by exception type name only.
            Assert.Equal("QueueException", refused.GetType().Name);
        }

        /// <summary>
        /// Runs the body within the timeout on a thread whose current context is a new
        /// StaSynchronizationContext.
        /// </summary>
        private static void WithContext(Action<StaSynchronizationContext> body)
        {
            WithinTimeout(() =>
            {
                using (var context = new StaSynchronizationContext())
                {
                    // Installed on the pool thread that runs the body, so code the body calls sees
                    // it as SynchronizationContext.Current.
                    SynchronizationContext.SetSynchronizationContext(context);
                    try
                    {
                        body(context);
                    }
                    finally
                    {
                        // Cleared before the using block disposes the context, so the pool thread
                        // is not left holding a disposed context.
                        SynchronizationContext.SetSynchronizationContext(null);
                    }
                }
            });
        }

        [Fact]
        public void CreatedHandlerRunsOnTheCapturedContext()
        {
            WithContext(context =>
            {
                int handlerThreadId = 0;
                EventHandler<EventArgs> handler = (sender, e) => handlerThreadId = Thread.CurrentThread.ManagedThreadId;
                var wrapper = MainThreadEventHandler<EventArgs>.Create(handler);
                // Create with the same handler must return the same wrapper object.
                Assert.Same(wrapper, MainThreadEventHandler<EventArgs>.Create(handler));

                // The event is raised from a new thread with no context of its own, so only the
                // captured context can move the call onto the worker.
                var raiser = new Thread(() => wrapper(this, EventArgs.Empty));
                raiser.Start();
                Assert.True(raiser.Join(Timeout));
                // Arguments are evaluated left to right, so the Send inside WorkerThreadId runs
                // before handlerThreadId is read. If the wrapper only posts, that Send queues
                // behind the handler, which has therefore finished by then.
                Assert.Equal(WorkerThreadId(context), handlerThreadId);
            });
        }

        [Fact]
        public void HandlerExceptionsAreSwallowedOrWrapped()
        {
            WithContext(context =>
            {
                var boom = new InvalidOperationException("boom");
                EventHandler<EventArgs> safe = (sender, e) => { throw boom; };
                // Two lambdas with identical bodies are separate delegates, so the two Create
                // calls cannot share one wrapper.
                EventHandler<EventArgs> notSafe = (sender, e) => { throw boom; };

                // With the default flag the throw is expected to be swallowed, so this call must
                // return normally.
                MainThreadEventHandler<EventArgs>.Create(safe)(this, EventArgs.Empty);
                // With true, the same throw must surface as an ApplicationException whose inner
                // exception is the original.
                var wrapped = Assert.Throws<ApplicationException>(
                    () => MainThreadEventHandler<EventArgs>.Create(notSafe, true)(this, EventArgs.Empty));
                Assert.Same(boom, wrapped.InnerException);
            });
        }
    }
}
