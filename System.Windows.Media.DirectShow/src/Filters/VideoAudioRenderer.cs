using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Sink that plays what its audio and video input pins receive through one
    /// DirectShowMediaStreamSource on its MediaElement, which is the filter's UIElement. Volume,
    /// balance, video size and position are the element's.
    /// </summary>
    public class VideoAudioRenderer : BaseFilter, IUIElement, IBasicAudio, IBasicVideo, IMediaPosition
    {
        MediaElement mediaElement = new MediaElement();
        DirectShowMediaStreamSource source;
        /// <summary>
        /// The pins that had end of stream since the last run from stopped.
        /// </summary>
        List<IPin> ended = new List<IPin>();

        public VideoAudioRenderer()
        {
            source = new DirectShowMediaStreamSource(mediaElement);
            source.AudioRenderPin = new AudioRendererPin(this);
            source.VideoRenderPin = new VideoRendererPin(this);
            Pins.Add(source.AudioRenderPin);
            Pins.Add(source.VideoRenderPin);
        }

        #region IFilter Members

        public override string Name
        {
            get { return "Video audio renderer"; }
        }

        #endregion

        internal DirectShowMediaStreamSource Source
        {
            get { return source; }
        }

        /// <summary>
        /// Queues the end marker once every connected pin has had end of stream.
        /// </summary>
        internal void EndOfStream(IPin pin)
        {
            lock (ended)
            {
                if (ended.Contains(pin))
                    return;
                ended.Add(pin);
                if (Pins.All(p => p.ConnectedPin == null || ended.Contains(p)))
                    source.EndOfStream();
            }
        }

        #region IMediaFilter overrides

        /// <summary>
        /// The graph runs sinks first, so from stopped the media is opened before upstream
        /// delivers; the first sample reports it open. From paused the element plays on.
        /// </summary>
        protected override void RunInternal(TimeSpan start)
        {
            if (State != FilterState.Paused)
            {
                lock (ended)
                    ended.Clear();
                // Drops what upstream delivered while this filter was stopping.
                source.Stop();
                mediaElement.SetSource(source);
            }
            mediaElement.Play();
            base.RunInternal(start);
        }

        protected override void PauseInternal()
        {
            base.PauseInternal();
            mediaElement.Pause();
        }

        protected override void StopInternal()
        {
            mediaElement.Stop();
            source.Stop();
            base.StopInternal();
        }

        #endregion

        #region IUIElement Members

        public UIElement UIElement
        {
            get { return mediaElement; }
        }

        #endregion

        #region IBasicAudio Members

        public double Balance
        {
            get { return mediaElement.Balance; }
            set { mediaElement.Balance = value; }
        }

        public double Volume
        {
            get { return mediaElement.Volume; }
            set { mediaElement.Volume = value; }
        }

        #endregion

        #region IBasicVideo Members

        public Size VideoSize
        {
            get { return new Size(mediaElement.NaturalVideoWidth, mediaElement.NaturalVideoHeight); }
        }

        #endregion

        #region IMediaPosition Members

        public TimeSpan Duration
        {
            get { return mediaElement.NaturalDuration.TimeSpan; }
        }

        public TimeSpan CurrentPosition
        {
            get { return mediaElement.Position; }
            set { mediaElement.Position = value; }
        }

        public bool CanSeekForward
        {
            get { return mediaElement.CanSeek; }
        }

        public bool CanSeekBackward
        {
            get { return mediaElement.CanSeek; }
        }

        #endregion
    }
}
