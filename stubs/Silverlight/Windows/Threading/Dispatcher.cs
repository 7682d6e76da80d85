// Stand-in for Silverlight's System.Windows.Threading.Dispatcher. The plug-in's UI thread is a
// thread of its own here, with a work loop and a SynchronizationContext that posts to it, so that
// AsyncOperationManager brings completions back to it as the plug-in does. A host (a test, the
// example) runs its graph code on it through BeginInvoke.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly Queue<Action> work = new Queue<Action>();
        readonly Thread thread;

        public Dispatcher()
        {
            thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.Name = "UI thread";
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action a)
        {
            lock (work)
            {
                work.Enqueue(a);
                Monitor.Pulse(work);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            BeginInvoke(() => d.DynamicInvoke(args));
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            while (true)
            {
                Action next;
                lock (work)
                {
                    while (work.Count == 0)
                        Monitor.Wait(work);
                    next = work.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    // The plug-in reports an unhandled exception and goes on; so does the loop.
                    Console.Error.WriteLine(e);
                }
            }
        }

        class DispatcherSynchronizationContext : SynchronizationContext
        {
            readonly Dispatcher dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
