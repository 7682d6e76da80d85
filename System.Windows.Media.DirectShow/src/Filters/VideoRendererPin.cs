/*
 * Video input pin of the renderer: each received sample goes straight to the renderer's shared
 * stream source, and end of stream is reported to the renderer, which ends the media only after
 * every connected pin has ended.
 */
using System.Collections.Generic;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Video input of the renderer: takes uncompressed ARGB video and hands what it receives to
    /// the renderer's DirectShowMediaStreamSource.
    /// </summary>
    public class VideoRendererPin : BaseInputPin
    {
        /// <summary>
        /// The one type offered, with only major type and subtype set and no format or sample size.
        /// </summary>
        static readonly AMMediaType[] mediaTypes = { new AMMediaType() { MajorType = MediaMajorTypes.Video, SubType = MediaSubTypes.ARGB } };
        VideoAudioRenderer _renderer;

        public VideoRendererPin(VideoAudioRenderer filter)
            : base(filter)
        {
            _renderer = filter;
        }

        public override string Name
        {
            get { return "Video input"; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return mediaTypes; }
        }

        public override void Receive(IMediaSample sample)
        {
            _renderer.Source.ReceiveMediaSample(sample);
        }

        public override void EndOfStream()
        {
            // A repeated end of stream from this pin is ignored by the renderer until its next run
            // from stopped.
            _renderer.EndOfStream(this);
        }
    }
}
