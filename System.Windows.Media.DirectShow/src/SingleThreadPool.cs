using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Runs queued work one item at a time on a thread of its own. Abort drops what is queued and
    /// aborts the item running; the next item queued starts a new thread.
    /// </summary>
    public class SingleThreadPool
    {
        Queue<KeyValuePair<WaitCallback, object>> work = new Queue<KeyValuePair<WaitCallback, object>>();
        Thread thread;

        public void QueueUserWorkItem(WaitCallback callback, object state)
        {
            lock (work)
            {
                work.Enqueue(new KeyValuePair<WaitCallback, object>(callback, state));
                if (thread == null)
                {
                    thread = new Thread(Loop);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
        }

        public void Abort()
        {
            Thread running;
            lock (work)
            {
                work.Clear();
                running = thread;
                thread = null;
            }
            if (running != null && running != Thread.CurrentThread)
            {
                running.Abort();
                running.Join();
            }
        }

        void Loop()
        {
            while (true)
            {
                KeyValuePair<WaitCallback, object> item;
                lock (work)
                {
                    if (work.Count == 0 || thread != Thread.CurrentThread)
                    {
                        if (thread == Thread.CurrentThread)
                            thread = null;
                        return;
                    }
                    item = work.Dequeue();
                }
                try
                {
                    item.Key(item.Value);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                    return;
                }
                catch (Exception e)
                {
                    // An item's failure must not end the process; the next item still runs.
                    Console.Error.WriteLine(e);
                }
            }
        }
    }
}
