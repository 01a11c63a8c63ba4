// Stand-in for the phone's UI thread: one thread that runs posted work in order, with itself as
// that thread's SynchronizationContext, so awaits made on it come back to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Headless
{
    public sealed class MainThreadDispatcher : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new();
        readonly Thread _thread;

        public MainThreadDispatcher()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "Main thread" };
            _thread.Start();
        }

        /// <summary>Exceptions that escaped work on the main thread (async void handlers included).</summary>
        public List<Exception> UnhandledExceptions { get; } = new();

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }

            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(_ =>
            {
                try { d(state); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }, null);
            done.Wait();
            if (error != null)
                throw error;
        }

        public override SynchronizationContext CreateCopy() => this;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    lock (UnhandledExceptions)
                        UnhandledExceptions.Add(e);
                    Console.Error.WriteLine("Unhandled on the main thread: " + e);
                }
            }
        }
    }
}
