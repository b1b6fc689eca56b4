// Stand-in for Xamarin.Forms: the platform's UI thread, a queue of work that one thread runs, as Android's main looper does.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms
{
    sealed class Dispatcher
    {
        readonly Queue<Action> queue = new Queue<Action>();
        Thread thread;

        // The dispatcher of the running host (set by Forms.Init).
        internal static Dispatcher Current { get; set; }

        internal bool IsUiThread => Thread.CurrentThread == thread;

        // The calling thread becomes the UI thread; awaits in UI code come back to it.
        internal void AttachCurrentThread()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
        }

        internal void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        // Runs one queued action; waits up to timeoutMs for one. Returns false if none came.
        internal bool RunOne(int timeoutMs)
        {
            Action action;
            lock (queue)
            {
                if (queue.Count == 0 && (timeoutMs <= 0 || !Monitor.Wait(queue, timeoutMs) || queue.Count == 0))
                    return false;
                action = queue.Dequeue();
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The exception is printed and swallowed, so the host keeps running, whereas on
                // Android it ends the app.
                Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
            }
            return true;
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            readonly Dispatcher dispatcher;

            public UiSynchronizationContext(Dispatcher dispatcher) => this.dispatcher = dispatcher;

            public override void Post(SendOrPostCallback d, object state) => dispatcher.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (dispatcher.IsUiThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    dispatcher.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
