/*
 * Feeds PCM audio into VideoAudioRenderer. It accepts a type only by audio major type and PCM
 * subtype, and passes each sample straight to the renderer's stream source. It then leaves ending
 * the stream to the renderer.
 */
using System.Collections.Generic;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Audio input of the renderer: takes PCM and hands what it receives to the renderer's
    /// DirectShowMediaStreamSource.
    /// </summary>
    public class AudioRendererPin : BaseInputPin
    {
        static readonly AMMediaType[] mediaTypes = { new AMMediaType() { MajorType = MediaMajorTypes.Audio, SubType = MediaSubTypes.PCM } };
        VideoAudioRenderer _renderer;

        public AudioRendererPin(VideoAudioRenderer filter)
            : base(filter)
        {
            _renderer = filter;
        }

        public override string Name
        {
            get { return "Audio input"; }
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
            // Passing this pin lets the renderer ignore a repeated end of stream, and wait for
            // every connected pin.
            _renderer.EndOfStream(this);
        }
    }
}
