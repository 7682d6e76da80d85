// Stand-in for Silverlight's System.Windows.Media.MediaStreamSource and its family: the source a
// MediaElement plays from. The element calls the hooks and takes what the Report calls hand it
// (see MediaElement); only the members the library calls, and the keys it uses.
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public enum MediaStreamType
    {
        Audio,
        Video
    }

    public enum MediaSourceAttributesKeys
    {
        CanSeek,
        Duration
    }

    public enum MediaStreamAttributeKeys
    {
        CodecPrivateData,
        VideoFourCC,
        Height,
        Width
    }

    /// <summary>
    /// Keys of a sample's attributes; the library gives none.
    /// </summary>
    public enum MediaSampleAttributeKeys
    {
    }

    /// <summary>
    /// Kinds of diagnostics the player may ask for; the stand-in asks for none.
    /// </summary>
    public enum MediaStreamSourceDiagnosticKind
    {
    }

    public class MediaStreamDescription
    {
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
            Type = type;
            MediaAttributes = mediaStreamAttributes;
        }

        public MediaStreamType Type { get; private set; }

        public IDictionary<MediaStreamAttributeKeys, string> MediaAttributes { get; private set; }
    }

    /// <summary>
    /// A sample of a stream; a null Stream ends the stream.
    /// </summary>
    public class MediaStreamSample
    {
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            MediaStreamDescription = mediaStreamDescription;
            Stream = stream;
            Count = count;
            Timestamp = timestamp;
        }

        public MediaStreamDescription MediaStreamDescription { get; private set; }

        public Stream Stream { get; private set; }

        public long Count { get; private set; }

        /// <summary>
        /// Presentation time in 100-nanosecond units.
        /// </summary>
        public long Timestamp { get; private set; }
    }

    public abstract class MediaStreamSource
    {
        /// <summary>
        /// The element this source was set on; it takes the reports.
        /// </summary>
        internal MediaElement Element { get; set; }

        protected abstract void OpenMediaAsync();

        protected abstract void SeekAsync(long seekToTime);

        protected abstract void GetSampleAsync(MediaStreamType mediaStreamType);

        protected abstract void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription);

        protected abstract void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind);

        protected abstract void CloseMedia();

        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes, IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
            Element.OpenMediaCompleted(mediaStreamAttributes, availableMediaStreams);
        }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample)
        {
            Element.GetSampleCompleted(mediaStreamSample);
        }

        protected void ReportSeekCompleted(long timeSeekedTo)
        {
            Element.SeekCompleted(timeSeekedTo);
        }

        #region What the element calls

        internal void Open()
        {
            OpenMediaAsync();
        }

        internal void Seek(long seekToTime)
        {
            SeekAsync(seekToTime);
        }

        internal void GetSample(MediaStreamType mediaStreamType)
        {
            GetSampleAsync(mediaStreamType);
        }

        internal void Close()
        {
            CloseMedia();
        }

        #endregion
    }
}
