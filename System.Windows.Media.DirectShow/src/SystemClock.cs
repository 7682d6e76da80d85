using System.Diagnostics;
using System.Threading;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Reference clock of a graph with no clock of its own: the time elapsed since the graph last
    /// ran from stopped, so that it is the time of the stream.
    /// </summary>
    public class SystemClock : IReferenceClock
    {
        FilterGraph _graph;
        Stopwatch watch = Stopwatch.StartNew();

        public SystemClock(FilterGraph graph)
        {
            _graph = graph;
        }

        /// <summary>
        /// Read while the graph is stopped, as RunAsync does, it starts again from zero.
        /// </summary>
        public TimeSpan GetTime()
        {
            if (_graph.State == FilterState.Stopped)
                watch.Restart();
            return watch.Elapsed;
        }

        /// <summary>
        /// Calls back on a pool thread once the clock reaches time, at once if it already has.
        /// </summary>
        public void AdviseTime(TimeSpan time, TimerCallback callback, object state)
        {
            TimeSpan due = time - GetTime();
            Timer timer = null;
            timer = new Timer((s) =>
            {
                timer.Dispose();
                callback(s);
            }, state, Timeout.Infinite, Timeout.Infinite);
            timer.Change(due > TimeSpan.Zero ? due : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }
    }
}
