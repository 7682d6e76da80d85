/*
 * Base for filters: it keeps the Stopped/Paused/Running state, owns the pin collection and one
 * SingleThreadPool for work queued by subclasses. Pause, Run and Stop act only when the state
 * differs, and call overridable hooks that touch every pin: Active on pause, Run(start) or Active
 * on run, and Inactive on stop after aborting queued work. Hook failures go to the graph as
 * ErrorEventArgs when it implements IMediaEvent, and are thrown as DirectShowFilterException
 * otherwise.
 */
using System;
using System.Linq;
using System.Threading;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Base filter defition. All filters must inherit this class
    /// </summary>
    public abstract class BaseFilter : IBaseFilter, IMediaFilter, IMediaObject
    {
        /// <summary>
        /// A new filter starts Stopped, so its first Run passes start to each pin.
        /// </summary>
        FilterState _state = FilterState.Stopped;
        IFilterGraph _graph;
        PinsCollection _pins;
        IReferenceClock _syncSource;
        /// <summary>
        /// One pool per filter; QueueWork feeds it and StopInternal aborts it.
        /// </summary>
        SingleThreadPool job = new SingleThreadPool();

        /// <summary>
        /// Return the name of this filter
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the graph associated with this filter
        /// </summary>
        public IFilterGraph Graph
        {
            get { return _graph; }
            // Only code in this assembly can set the graph; the value is stored before SetGraph
            // runs, so overrides can already read Graph.
            internal set
            {
                _graph = value;
                SetGraph(value);
            }
        }


        public PinsCollection Pins
        {
            get
            {
                // Created on first access, so subclass constructors can add pins with no setup.
                if (_pins == null)
                {
                    _pins = new PinsCollection();
                }
                return _pins;
            }
        }

        protected virtual void SetGraph(IFilterGraph graph)
        {

        }

        IPinsEnumerable IBaseFilter.Pins
        {
            get { return Pins; }
        }

        /// <summary>
        /// The state is set after PauseInternal. Run from stopped sets it before RunInternal, so
        /// RunInternal and the work it starts observe Running; from paused it is set after, so
        /// RunInternal observes Paused and resumes.
        /// </summary>
        public void Pause()
        {
            if (_state != FilterState.Paused)
            {
                PauseInternal();
                _state = FilterState.Paused;
            }
        }

        public void Run(TimeSpan start)
        {
            // A repeated Run while Running does nothing, and its start is ignored.
            if (_state != FilterState.Running)
            {
                if (_state == FilterState.Stopped)
                    _state = FilterState.Running;
                RunInternal(start);
                // Covers the Paused path, where the state is still Paused during RunInternal.
                _state = FilterState.Running;
            }
        }

        public FilterState State
        {
            get { return _state; }
        }

        public void Stop()
        {
            if (_state != FilterState.Stopped)
            {
                StopInternal();
                _state = FilterState.Stopped;
            }
        }

        public IReferenceClock SyncSource
        {
            get { return _syncSource; }
            set { _syncSource = value; }
        }

        /// <summary>
        /// Work goes to this filter's own pool, not the shared ThreadPool, so Stop can abort it.
        /// </summary>
        protected void QueueWork(WaitCallback callback)
        {
            QueueWork(callback, null);
        }

        protected void QueueWork(WaitCallback callback, object state)
        {
            job.QueueUserWorkItem(callback, state);
        }

        protected virtual void PauseInternal()
        {
            try
            {
                // Errors are caught here, so Pause still records Paused after a failure that was
                // reported as an event.
                Pins.ExecuteAction<BasePin>(p => p.Active());
            }
            catch(Exception e)
            {
                HandleException("Error pausing filter", e);
            }
        }

        protected virtual void StopInternal()
        {
            try
            {
                job.Abort();
                // Pins are deactivated in ascending Direction order, the reverse of the order
                // RunInternal uses.
                Pins.OrderBy(p => p.Direction).ExecuteAction<BasePin>(p => p.Inactive());
            }
            catch(Exception e)
            {
                HandleException("Error stopping filter", e);
            }
        }

        protected virtual void RunInternal(TimeSpan start)
        {
            try
            {
                // Paused pins are reactivated rather than restarted, so start reaches the pins
                // only when running from Stopped.
                if (this.State == FilterState.Paused)
                    Pins.OrderByDescending(p => p.Direction).ExecuteAction<BasePin>(p => p.Active());
                else
                    Pins.OrderByDescending(p => p.Direction).ExecuteAction<BasePin>(p => p.Run(start));
            }
            catch(Exception e)
            {
                HandleException("Error running filter", e);
            }
        }

        protected void VerifyAccess()
        {
            if (!Graph.Dispatcher.CheckAccess())
                throw new InvalidOperationException("Invalid thread access. Only ui thread is allowed");
        }

        private void HandleException(string message, Exception e)
        {
            // A ThreadAbortException is neither reported nor rethrown.
            if (e is ThreadAbortException)
                return;

            // A null Graph takes the else branch and throws.
            if (this.Graph is IMediaEvent)
            {
                ((IMediaEvent)this.Graph).NotifyEvent(new ErrorEventArgs(this, e));
            }
            else
            {
                throw new DirectShowFilterException(
                        message,
                        this,
                        e);
            }
        }
    }
}
