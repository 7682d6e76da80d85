/*
 * Feeds a MediaElement from the graph's audio and video renderer pins. Pins push samples into
 * ReceiveMediaSample, which holds a reference on each one and queues it. On the first sample after
 * opening, it reports stream descriptions built from the pins' connected media types.
 * GetSampleAsync blocks on sampleEvent until a sample is queued or the source stops, then wraps
 * the oldest sample in a MediaStreamSample and releases it. EndOfStream queues data-less markers
 * that end each stream and can schedule the graph's Completed notification; Stop and CloseMedia
 * set the stop flag and signal the event so a waiting request returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.DirectShow.Filters;
using System.Threading;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// MediaStreamSource class to aggregate filter's renderer pin
    /// </summary>
    class DirectShowMediaStreamSource : MediaStreamSource
    {
        /// <summary>
        /// Only the queue's starting size; the queue grows past 15 as needed.
        /// </summary>
        const int initialQueueCapacity = 15;
        AudioRendererPin _audioRenderPin;
        VideoRendererPin _videoRenderPin;

        /// <summary>
        /// Marks the end of one stream: Data is null, Length and both times are zero, the
        /// media-time members throw, and reference counting does nothing because no buffer backs
        /// it.
        /// </summary>
        protected class EndStreamMedia : IMediaSample
        {
            #region IMediaSample Members

            byte[] IMediaSample.Data
            {
                get { return null; }
            }

            public AMMediaType MediaType { get; set; }

            long IMediaSample.Length
            {
                get
                {
                    return 0;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            long IMediaSample.StartMediaTime
            {
                get
                {
                    throw new NotSupportedException();
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            long IMediaSample.EndMediaTime
            {
                get
                {
                    throw new NotSupportedException();
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            TimeSpan IMediaSample.StartTime
            {
                get
                {
                    return TimeSpan.Zero;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            TimeSpan IMediaSample.EndTime
            {
                get
                {
                    return TimeSpan.Zero;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            #endregion

            #region IUnknown Members

            void IUnknown.AddRef()
            {
            }

            void IUnknown.Release()
            {
            }

            #endregion
        }

        /// <summary>
        /// Audio and video samples share this one queue in arrival order; it is guarded by locking
        /// on itself.
        /// </summary>
        Queue<IMediaSample> samples = new Queue<IMediaSample>(initialQueueCapacity);
        /// <summary>
        /// The most recently handed-out sample; its EndTime sets when end-of-stream completion is
        /// reported.
        /// </summary>
        IMediaSample lastSample;
        MediaStreamDescription audioStreamDescription;
        MediaStreamDescription videoStreamDescription;
        /// <summary>
        /// Manual reset: it stays signalled while samples are queued or after a stop, and only
        /// GetSampleAsync resets it.
        /// </summary>
        ManualResetEvent sampleEvent = new ManualResetEvent(false);
        System.Windows.Controls.MediaElement mediaElement;
        /// <summary>
        /// One empty attribute set shared by every sample handed out.
        /// </summary>
        Dictionary<MediaSampleAttributeKeys, string> emptyDict = new Dictionary<MediaSampleAttributeKeys, string>();
        /// <summary>
        /// mediaOpened lets only the first queued sample report the opening; stopped ends waits in
        /// GetSampleAsync. OpenMediaAsync clears both.
        /// </summary>
        bool mediaOpened = false;
        bool stopped = false;

        #region Construction

        public DirectShowMediaStreamSource(System.Windows.Controls.MediaElement mediaElement)
        {
            this.mediaElement = mediaElement;
        }
        #endregion

        #region Properties

        internal AudioRendererPin AudioRenderPin { get { return _audioRenderPin; } set { _audioRenderPin = value; } }
        internal VideoRendererPin VideoRenderPin { get { return _videoRenderPin; } set { _videoRenderPin = value; } }
        #endregion

        #region MediaStreamSource implementation

        protected override void CloseMedia()
        {
            // Signalling the event wakes a waiting request, which then sees stopped and returns.
            lock (this)
            {
                mediaOpened = false;
                stopped = true;
                sampleEvent.Set();
            }
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each request takes the oldest queued sample, whatever stream type was asked for; that
        /// sample's media type picks the stream description.
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            bool wait = true;
            while (wait)
            {
                lock (this)
                {
                    // A stop seen before or after a wait ends the request without reporting a
                    // sample.
                    if (stopped)
                        return;
                }
                lock (samples)
                {
                    if (samples.Count == 0)
                    {
                        // The event is reset under the queue lock; ReceiveMediaSample sets it
                        // under the same lock, so an arrival cannot be lost between the check and
                        // the wait. Once stopped it stays set, so a stop is not lost either.
                        if (!stopped)
                            sampleEvent.Reset();
                        wait = true;
                    }
                    else
                    {
                        // Leaving the event set while samples remain lets the next request skip
                        // the wait.
                        sampleEvent.Set();
                        wait = false;
                    }
                }

                if (wait)
                    sampleEvent.WaitOne();
            }

            IMediaSample sample = null;
            try
            {
                lock (samples)
                    sample = samples.Dequeue();

                MediaStreamSample mediaSample = null;
                MemoryStream stream = null;

                // Only an end marker has no data; its MediaStreamSample then carries a null
                // stream, which ends that stream.
                if (sample.Data != null)
                    stream = new MemoryStream(sample.Data);
                else
                {
                    // last sample must wait for the end of the media (must be detected and then rasie event on ui thread)
                    if (samples.Count == 0 && AudioRenderPin.Filter.Graph is FilterGraph)
                    {
                        FilterGraph graph = (FilterGraph)AudioRenderPin.Filter.Graph;

                        // When an earlier sample exists, completion is timed to its end on the
                        // graph clock and reported for the audio renderer's filter.
                        if (lastSample != null)
                            graph.SyncSource.AdviseTime(lastSample.EndTime, (s) =>
                            {
                                // reporting completion
                                ((IMediaEvent)graph).NotifyEvent(new MediaEventArgs(AudioRenderPin.Filter, MediaNotification.Completed));
                            }, null); 
                    }
                }

                // A sample that is neither audio nor video leaves mediaSample null, and that null
                // is reported. StartTime ticks are 100-nanosecond units, the unit of the
                // Timestamp.
                if (sample.MediaType.MajorType == MediaMajorTypes.Audio)
                {
                    mediaSample = new MediaStreamSample(audioStreamDescription, stream, 0,
                        sample.Length, sample.StartTime.Ticks, emptyDict);
                }
                else if (sample.MediaType.MajorType == MediaMajorTypes.Video)
                {
                    mediaSample = new MediaStreamSample(videoStreamDescription, stream, 0,
                        sample.Length, sample.StartTime.Ticks, emptyDict);
                }

                lastSample = sample;
                ReportGetSampleCompleted(mediaSample);
            }
            finally
            {
                // Releases the reference taken in ReceiveMediaSample once the sample has been
                // handed over, or when handling it fails.
                if (sample != null)
                    sample.Release();
            }
        }
        #endregion

        protected override void OpenMediaAsync()
        {
            lock (this)
            {
                // Reopening clears the stop so requests wait again, and clears mediaOpened so the
                // next sample reports the opening.
                stopped = false;
                mediaOpened = false;
            }
        }

        protected internal void ReportOpenMediaCompleted()
        {
            Dictionary<MediaSourceAttributesKeys, string> mediaSourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();

            bool canSeek = false;
            // The source reports a zero duration and no seeking; CanSeek becomes the string
            // "False".
            mediaSourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.Zero.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
            mediaSourceAttributes[MediaSourceAttributesKeys.CanSeek] = canSeek.ToString();

            List<MediaStreamDescription> availableMediaStreams = new List<MediaStreamDescription>();

            #region Stream descriptions
            // A stream is offered only when its renderer pin has a connected media type.
            if (AudioRenderPin.ConnectedMediaType != null)
            {
                Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
                streamAttributes[MediaStreamAttributeKeys.CodecPrivateData] = AudioRenderPin.ConnectedMediaType.Format.ToCodecDataString();

                audioStreamDescription = new MediaStreamDescription(System.Windows.Media.MediaStreamType.Audio, streamAttributes);
                availableMediaStreams.Add(audioStreamDescription);
            }

            if (VideoRenderPin.ConnectedMediaType != null)
            {
                Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
                BitmapInfoHeader videoInfo = VideoRenderPin.ConnectedMediaType.Format as BitmapInfoHeader;

                // Video needs a BitmapInfoHeader for its width and height; any other format fails
                // the open.
                if (videoInfo == null)
                    throw new NotSupportedException("Unknown video format");

                streamAttributes[MediaStreamAttributeKeys.Width] = videoInfo.Width.ToString();
                streamAttributes[MediaStreamAttributeKeys.Height] = videoInfo.Height.ToString();
                // The FourCC reaches the element through FourCC's conversion to string.
                streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = (string)VideoRenderPin.ConnectedMediaType.FourCC;

                videoStreamDescription = new MediaStreamDescription(System.Windows.Media.MediaStreamType.Video, streamAttributes);
                availableMediaStreams.Add(videoStreamDescription);
            }
            #endregion

            ReportOpenMediaCompleted(mediaSourceAttributes, availableMediaStreams.ToArray());
        }

        protected override void SeekAsync(long seekToTime)
        {
            CheckFilter();
            // The seek reports the position the graph gives; a FilterGraph reads it from its first
            // filter that supports positioning.
            IMediaPosition position = AudioRenderPin.Filter.Graph as IMediaPosition;

            if (position == null)
                throw new System.InvalidOperationException("Cannot seek. Graph does not support it");

            ReportSeekCompleted(position.CurrentPosition.Ticks);
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            throw new NotSupportedException();
        }

        internal void ReceiveMediaSample(IMediaSample sample)
        {
            lock (samples)
            {
                // Samples that arrive while the audio renderer's filter is stopped are dropped
                // before any reference is taken.
                if (this._audioRenderPin.Filter.State == FilterState.Stopped)
                    return;
                // AddRef keeps the sample alive while it is queued; GetSampleAsync or Stop
                // releases it.
                sample.AddRef();
                samples.Enqueue(sample);

                if (!mediaOpened)
                {
                    mediaOpened = true;
                    // The opening is reported inside the queue lock, with the first sample already
                    // queued.
                    ReportOpenMediaCompleted();
                }
                sampleEvent.Set();
            }
        }

        internal void Stop()
        {
            lock (this)
            {
                // stopped stays set until OpenMediaAsync, so later requests return at once.
                stopped = true;
            }
            lock (samples)
            {
                // Queued samples are released here because no request will take them after the
                // stop.
                foreach (IMediaSample sample in samples)
                    sample.Release();
                samples.Clear();
                // Setting the event wakes a waiting GetSampleAsync, which then sees stopped and
                // returns.
                sampleEvent.Set();
            }
        }

        internal void EndOfStream()
        {
            // One marker is queued for each connected renderer pin, carrying that pin's media type
            // so GetSampleAsync routes it to the matching stream.
            if (AudioRenderPin.ConnectedPin != null)
                ReceiveMediaSample(new EndStreamMedia() { MediaType = AudioRenderPin.ConnectedMediaType });

            if (VideoRenderPin.ConnectedPin != null)
                ReceiveMediaSample(new EndStreamMedia() { MediaType = VideoRenderPin.ConnectedMediaType });
        }

        private IMediaControl GetMediaControl()
        {
            IMediaControl mediaControl = AudioRenderPin.Filter.Graph as IMediaControl;

            if (mediaControl == null)
                throw new System.InvalidOperationException("Cannot control the graph. Graph does not support it");

            return mediaControl;
        }

        private void CheckFilter()
        {
            // The graph is reached through the audio renderer's filter, which must belong to one.
            if (AudioRenderPin.Filter.Graph == null)
                throw new System.InvalidOperationException("Filter does not belong to any graph");
        }
    }
}
