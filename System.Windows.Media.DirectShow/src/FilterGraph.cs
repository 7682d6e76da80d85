/*
 * Runs a set of named filters as one graph. The playback properties are forwarded to the filters.
 * State changes run one after another on a worker thread, and notifications return to the UI
 * thread through the dispatcher captured at construction. Graph editing and the async control
 * calls must come from that UI thread, as VerifyAccess enforces. RunAsync, StopAsync and
 * PauseAsync queue the explicit IMediaFilter methods, which pass each change to the filters from
 * the renderer and raise MediaEvent. A Completed notification is passed on only once completions
 * have arrived from as many filters as have no output pins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace System.Windows.Media.DirectShow
{
    public class FilterGraph : IBasicAudio, IBasicVideo, IFilterGraph, IMediaControl, IMediaFilter, IMediaPosition, IMediaEvent
    {

        #region Construction/destruction

        public FilterGraph()
        {
            // Subscribing to application exit stops a running or paused graph when the application
            // closes; construction therefore needs a current Application.
            System.Windows.Application.Current.Exit += new EventHandler(Current_Exit);
            // The dispatcher captured here decides which thread VerifyAccess accepts and where
            // MediaEvent handlers run.
            dispatcher = System.Windows.Deployment.Current.Dispatcher;
        }
        #endregion

        Dispatcher dispatcher;

        public Dispatcher Dispatcher
        {
            get
            {
                return dispatcher;
            }
        }

        private bool ExecuteFiltersAction<T>(Action<T> action)
        {
            return Filters.ExecuteAction<T>(action);
        }

        void Current_Exit(object sender, EventArgs e)
        {
            ((IMediaFilter)this).Stop();
        }

        /// <summary>
        /// Asks only the first filter, in the order _filters.Values yields them, that implements
        /// TFilter; an exception from it is wrapped together with that filter. With no such filter
        /// the result is default(TValue): 0 for Balance and Volume, TimeSpan.Zero for times, false
        /// for the seek flags.
        /// </summary>
        TValue GetFirstFilterValue<TFilter, TValue>(Func<TFilter, TValue> getValue)
        {
            foreach (IBaseFilter filter in _filters.Values)
            {
                if (filter is TFilter)
                {
                    try
                    {
                        return getValue((TFilter)filter);
                    }
                    catch (Exception ex)
                    {
                        throw new DirectShowFilterException("Error calling the filter", filter, ex);
                    }
                }
            }
            return default(TValue);
        }

        #region IBasicAudio implementation

        public double Balance
        {
            get
            {
                return GetFirstFilterValue<IBasicAudio, double>((a) => a.Balance);
            }
            set
            {
                ExecuteFiltersAction<IBasicAudio>((a) => a.Balance = value);
            }
        }

        #endregion

        #region IBasicAudio implementation

        public double Volume
        {
            get
            {
                return GetFirstFilterValue<IBasicAudio, double>((a) => a.Volume);
            }
            set
            {
                ExecuteFiltersAction<IBasicAudio>((a) => a.Volume = value);
            }
        }

        #endregion

        #region IBasicVideo implementation

        public Size VideoSize
        {
            get
            {
                return GetFirstFilterValue<IBasicVideo, Size>((v) => v.VideoSize);
            }
        }
        #endregion

        #region IFilterGraph implementation

        FiltersDictionary _filters = new FiltersDictionary();

        public IFiltersDictionary Filters
        {
            get { return _filters; }
        }

        public void AddFilter(string name, IBaseFilter filter)
        {
            // Only filters deriving from BaseFilter get a back-reference to this graph; other
            // IBaseFilter implementations are stored as given.
            var baseFilter = filter as Filters.BaseFilter;
            if (baseFilter != null)
            {
                baseFilter.Graph = this;
            }
            _filters.Add(name, filter);
        }

        /// <summary>
        /// Connect two filters using the media type specified. The graph creates 
        /// any necessary intermediate filters and inserts them in the graph.
        /// </summary>
        /// <param name="pinOut">Output pin of the filter to connect</param>
        /// <param name="pinIn">Input pin of the filter to connect</param>
        /// <param name="mediaType">Media type</param>
        public void ConnectDirect(IPin pinOut, IPin pinIn, AMMediaType mediaType)
        {
            // VerifyAccess is outside the try, so a call from the wrong thread surfaces as
            // InvalidOperationException, while any failure from the pins is wrapped in
            // DirectShowException.
            VerifyAccess();
            try
            {
                // Links already on either pin are dropped first, so each pin is free to take the
                // new connection.
                if (pinOut.ConnectedPin != null)
                    pinOut.Disconnect();
                if (pinIn.ConnectedPin != null)
                    pinIn.Disconnect();

                pinOut.Connect(pinIn, mediaType);
            }
            catch (Exception ex)
            {
                throw new DirectShowException("Error connecting pins", ex);
            }
        }

        /// <summary>
        /// Discontinue the connection of a pin, and do the same for any connected pin pair in the filter.
        /// </summary>
        /// <param name="pin">Pin to disconnect</param>
        public void Disconnect(IPin pin)
        {
            VerifyAccess();

            // The peer is disconnected first and then the pin itself, so both ends lose the link.
            if (pin.ConnectedPin != null)
                pin.ConnectedPin.Disconnect();
            pin.Disconnect();
        }

        public void RemoveFilter(IBaseFilter filter)
        {
            VerifyAccess();
            _filters.RemoveByValue(filter);
        }

        public void SetDefaultSyncSource()
        {
            VerifyAccess();
            // A filter from the renderer side that is also a reference clock is preferred;
            // otherwise a SystemClock bound to this graph is created. Either way the SyncSource
            // setter marks the source as chosen.
            IReferenceClock clock = _filters.GetFiltersFromRenderer().OfType<IReferenceClock>().FirstOrDefault();
            if(clock == null)
                clock = new SystemClock(this);
            SyncSource = clock;
        }
        #endregion

        #region IMediaControl implementation

        /// <summary>
        /// Starts as Stopped; only the IMediaFilter Run, Stop and Pause change it.
        /// </summary>
        FilterState _state = FilterState.Stopped;
        /// <summary>
        /// Runs the asynchronous state changes one at a time, in the order they were asked for.
        /// </summary>
        SingleThreadPool stateChanges = new SingleThreadPool();

        public FilterState State
        {
            get { return _state; }
            private set { _state = value; }
        }

        /// <summary>
        /// Run asynchronous version
        /// </summary>
        public void RunAsync()
        {
            VerifyAccess();

            // A clock that was set explicitly, or by an earlier run, is kept, so the default is
            // chosen at most once.
            if (!syncSourceSet)
                SetDefaultSyncSource();

            // The start time is read on the UI thread when the request is made, so a run that
            // waits in the queue behind other changes still starts from this moment.
            TimeSpan start = SyncSource.GetTime();

            // Run executes off the UI thread; its result arrives only through MediaEvent.
            stateChanges.QueueUserWorkItem((s) => ((IMediaFilter)this).Run(start), null);
        }

        /// <summary>
        /// Stop the graph asynchronously
        /// </summary>
        public void StopAsync()
        {
            VerifyAccess();

            stateChanges.QueueUserWorkItem((s) => ((IMediaFilter)this).Stop(), null);
        }

        /// <summary>
        /// Pause the filter graph asynchronously.
        /// </summary>
        public void PauseAsync()
        {
            VerifyAccess();

            stateChanges.QueueUserWorkItem((s) => ((IMediaFilter)this).Pause(), null);
        }

        #endregion

        #region IMediaFilter implementation

        IReferenceClock _syncSource;
        bool syncSourceSet;

        void IMediaFilter.Run(TimeSpan start)
        {
            // Running a graph that is already Running does nothing and raises no event.
            if (State != FilterState.Running)
            {
                try
                {
                    // Clearing the list restarts the count that NotifyEventInternal uses to decide
                    // when the whole graph has completed.
                    completedFilters.Clear();

                    // Every filter gets the graph clock before any filter is run.
                    _filters.Values.ExecuteAction<IMediaFilter>((m) => m.SyncSource = SyncSource);

                    _filters.GetFiltersFromRenderer().ExecuteAction<IMediaFilter>((m) => m.Run(start));

                    // The state and the Started notification change only after all filters have
                    // run without throwing.
                    State = FilterState.Running;
                    NotifyEventInternal(new MediaEventArgs(MediaNotification.Started));
                }
                catch (Exception ex)
                {
                    // The filters already started are stopped even when the graph itself never
                    // left Stopped.
                    _filters.GetFiltersFromRenderer().ExecuteAction<IMediaFilter>((m) => m.Stop());
                    ((IMediaFilter)this).Stop();
                    // If the graph had been paused, this error follows the Stopped notification
                    // that Stop raised; both go through MediaEvent.
                    NotifyEventInternal(new ErrorEventArgs(ex));
                }
            }
        }

        void IMediaFilter.Stop()
        {
            // Stopping a graph that is already stopped touches no filter and raises nothing, so
            // Current_Exit does nothing on an idle graph.
            if (State != FilterState.Stopped)
            {
                _filters.GetFiltersFromRenderer().ExecuteAction<IMediaFilter>((m) => m.Stop());
                State = FilterState.Stopped;

                NotifyEventInternal(new MediaEventArgs(MediaNotification.Stopped));
            }
        }

        void IMediaFilter.Pause()
        {
            // Pause is taken only from Running; from Stopped or Paused the call is ignored.
            if (State == FilterState.Running)
            {
                _filters.GetFiltersFromRenderer().ExecuteAction<IMediaFilter>((m) => m.Pause());
                State = FilterState.Paused;
                NotifyEventInternal(new MediaEventArgs(MediaNotification.Paused));
            }
        }

        public IReferenceClock SyncSource
        {
            get { return _syncSource; }
            set
            {
                // Any assignment counts as chosen, so RunAsync will not pick a default afterwards.
                _syncSource = value;
                syncSourceSet = true;
            }
        }

        #endregion

        #region IMediaPosition implementation

        public TimeSpan Duration
        {
            get
            {
                return GetFirstFilterValue<IMediaPosition, TimeSpan>((m) => m.Duration);
            }
        }

        public TimeSpan CurrentPosition
        {
            get
            {
                return GetFirstFilterValue<IMediaPosition, TimeSpan>((m) => m.CurrentPosition);
            }
            set
            {
                ExecuteFiltersAction<IMediaPosition>((m) => m.CurrentPosition = value);
            }
        }

        public bool CanSeekForward
        {
            get
            {
                return GetFirstFilterValue<IMediaPosition, bool>((m) => m.CanSeekForward);
            }
        }

        public bool CanSeekBackward
        {
            get
            {
                return GetFirstFilterValue<IMediaPosition, bool>((m) => m.CanSeekBackward);
            }
        }

        #endregion

        protected void VerifyAccess()
        {
            // CheckAccess is true only on the thread of the captured dispatcher.
            if (!dispatcher.CheckAccess())
                throw new InvalidOperationException("Invalid thread access. Only ui thread is allowed");
        }

        #region IMediaEvent implementation

        /// <summary>
        /// Occurs when a change to media playback status or quality occurs.
        /// </summary>
        public event EventHandler<MediaEventArgs> MediaEvent;

        void IMediaEvent.NotifyEvent(MediaEventArgs e)
        {
            NotifyEventInternal(e);
        }

        List<IBaseFilter> completedFilters = new List<IBaseFilter>();

        void NotifyEventInternal(MediaEventArgs e)
        {
            // The lock keeps concurrent reports from interleaving on the list and its count.
            if (e.Notification == MediaNotification.Completed)
            {
                lock (completedFilters)
                {
                    completedFilters.Add(e.Filter);

                    // Filters with no output pin are the ends of the graph; the graph-wide
                    // Completed is raised only when the number of reports reaches their count.
                    // With one audio and one video renderer, the first report returns here and the
                    // second is forwarded.
                    int filterCount = _filters.Values.Where((f) => !f.Pins.Any((p) => p.Direction == PinDirection.Output)).Count();
                    if (completedFilters.Count < filterCount)
                        return;
                }
            }
            // BeginInvoke queues the handlers on the UI thread without waiting for them, so
            // notifications raised on the state-change worker do not block it.
            if (MediaEvent != null)
                Dispatcher.BeginInvoke(MediaEvent, this, e);
            System.Diagnostics.Debug.WriteLine(e.Notification);
        }
        #endregion
    }
}
