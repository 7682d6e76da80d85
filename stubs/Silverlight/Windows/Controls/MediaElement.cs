// Stand-in for Silverlight's System.Windows.Controls.MediaElement, the plug-in's media player. It
// plays a MediaStreamSource as the plug-in does, with no sound or picture: once the source reports
// open media it asks for samples of each described stream on a thread of its own, one sample ahead
// of its playing clock, until a sample with no stream ends that stream. Position follows the time
// stamps it took. SetSource calls OpenMediaAsync at once; Stop ends the asking until the next
// SetSource.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        MediaStreamSource source;
        /// <summary>
        /// The current opening of the source; the threads of an earlier one end.
        /// </summary>
        object opened;
        Stopwatch clock = new Stopwatch();
        /// <summary>
        /// By stream, the time stamp of the last sample taken: the next is asked for once the
        /// clock reaches it.
        /// </summary>
        Dictionary<MediaStreamType, TimeSpan> due = new Dictionary<MediaStreamType, TimeSpan>();
        List<MediaStreamType> ended = new List<MediaStreamType>();
        int audioBytesPerSecond;
        TimeSpan position;

        public MediaElement()
        {
            Volume = 0.5;
        }

        public double Volume { get; set; }

        public double Balance { get; set; }

        public Duration NaturalDuration { get; private set; }

        public bool CanSeek { get; private set; }

        public int NaturalVideoWidth { get; private set; }

        public int NaturalVideoHeight { get; private set; }

        /// <summary>
        /// Stand-in only: the streams the source described when it reported open media.
        /// </summary>
        public IEnumerable<MediaStreamDescription> AvailableMediaStreams { get; private set; }

        /// <summary>
        /// Setting it seeks the source when it can seek; the source reports where it went.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                lock (this)
                    return position;
            }
            set
            {
                if (CanSeek)
                    source.Seek(value.Ticks);
            }
        }

        public void SetSource(MediaStreamSource mediaStreamSource)
        {
            Stop();
            if (source != null)
                source.Close();
            source = mediaStreamSource;
            source.Element = this;
            source.Open();
        }

        public void Play()
        {
            lock (this)
            {
                clock.Start();
                Monitor.PulseAll(this);
            }
        }

        public void Pause()
        {
            lock (this)
                clock.Stop();
        }

        public void Stop()
        {
            lock (this)
            {
                opened = null;
                clock.Reset();
                position = TimeSpan.Zero;
                Monitor.PulseAll(this);
            }
        }

        internal void OpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> attributes, IEnumerable<MediaStreamDescription> streams)
        {
            lock (this)
            {
                object opening = opened = new object();
                NaturalDuration = new Duration(TimeSpan.FromTicks(long.Parse(attributes[MediaSourceAttributesKeys.Duration], CultureInfo.InvariantCulture)));
                CanSeek = bool.Parse(attributes[MediaSourceAttributesKeys.CanSeek]);
                AvailableMediaStreams = streams.ToList();
                ended.Clear();
                foreach (MediaStreamDescription stream in AvailableMediaStreams)
                {
                    IDictionary<MediaStreamAttributeKeys, string> a = stream.MediaAttributes;
                    if (stream.Type == MediaStreamType.Video)
                    {
                        NaturalVideoWidth = int.Parse(a[MediaStreamAttributeKeys.Width], CultureInfo.InvariantCulture);
                        NaturalVideoHeight = int.Parse(a[MediaStreamAttributeKeys.Height], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // The codec data of PCM is a WAVEFORMATEX in hexadecimal: the average
                        // bytes per second are the little-endian int at byte 8.
                        string codec = a[MediaStreamAttributeKeys.CodecPrivateData];
                        audioBytesPerSecond = BitConverter.ToInt32(Enumerable.Range(8, 4).Select(i => Convert.ToByte(codec.Substring(i * 2, 2), 16)).ToArray(), 0);
                    }
                    due[stream.Type] = TimeSpan.Zero;
                    Thread thread = new Thread(() => Take(opening, source, stream.Type));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// The source answers on the asking thread before GetSampleAsync returns, or returns
        /// without an answer when it has stopped; the thread then asks again, if its opening and
        /// stream are still current.
        /// </summary>
        void Take(object opening, MediaStreamSource from, MediaStreamType type)
        {
            try
            {
                while (true)
                {
                    lock (this)
                    {
                        while (opened == opening && !ended.Contains(type))
                        {
                            TimeSpan left = due[type] - clock.Elapsed;
                            if (clock.IsRunning && left <= TimeSpan.Zero)
                                break;
                            Monitor.Wait(this, clock.IsRunning ? left : Timeout.InfiniteTimeSpan);
                        }
                        if (opened != opening || ended.Contains(type))
                            return;
                    }
                    from.GetSample(type);
                }
            }
            catch (Exception e)
            {
                // The plug-in would fail the media; the stream ends here.
                Console.Error.WriteLine(e);
            }
        }

        internal void GetSampleCompleted(MediaStreamSample sample)
        {
            lock (this)
            {
                MediaStreamType type = sample.MediaStreamDescription.Type;
                if (sample.Stream == null)
                    ended.Add(type);
                else
                {
                    due[type] = TimeSpan.FromTicks(sample.Timestamp);
                    TimeSpan end = due[type];
                    if (type == MediaStreamType.Audio)
                        end += TimeSpan.FromTicks(sample.Count * TimeSpan.TicksPerSecond / audioBytesPerSecond);
                    if (end > position)
                        position = end;
                }
                Monitor.PulseAll(this);
            }
        }

        internal void SeekCompleted(long timeSeekedTo)
        {
            lock (this)
                position = TimeSpan.FromTicks(timeSeekedTo);
        }
    }
}
