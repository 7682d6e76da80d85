using System.Collections.Generic;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Ogg
{
    /// <summary>
    /// Output pin of the Ogg Vorbis decoder: 16-bit PCM, whose media times are byte positions,
    /// turned into time by the average byte rate.
    /// </summary>
    internal class OggVorbisDecoderOutputPin : BaseOutputPin
    {
        AMMediaType[] _mediaTypes;

        public OggVorbisDecoderOutputPin(OggVorbisDecoder filter, AMMediaType mediaType)
            : base(filter)
        {
            _mediaTypes = new[] { mediaType };
        }

        public override string Name
        {
            get { return "PCM output"; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return _mediaTypes; }
        }

        protected internal override void DeliverAsync(IMediaSample sample)
        {
            WaveFormatExtensible format = (WaveFormatExtensible)_mediaTypes[0].Format;
            sample.StartTime = TimeSpan.FromSeconds((double)sample.StartMediaTime / format.AverageBytesPerSecond);
            sample.EndTime = TimeSpan.FromSeconds((double)sample.EndMediaTime / format.AverageBytesPerSecond);
            sample.MediaType = _mediaTypes[0];
            base.DeliverAsync(sample);
        }
    }
}
