using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Audio visualization output pin. 
    /// </summary>
    class AudioVisualizationOutputPin : BaseOutputPin
    {
        WaveFormatExtensible format;
        AMMediaType[] _mediaTypes = new AMMediaType[] { new AMMediaType() { MajorType = MediaMajorTypes.Audio, SubType = MediaSubTypes.PCM } };
        AudioVisualization filter;

        public AudioVisualizationOutputPin(AudioVisualization filter) : base(filter)
        {
            this.filter = filter;
        }

        /// <summary>
        /// The upstream format, set by the input pin when it connects; the media type carries it.
        /// </summary>
        internal WaveFormatExtensible Format
        {
            set
            {
                format = value;
                _mediaTypes[0].Format = value;
            }
        }

        public override void ProcessSample(IMediaSample sample)
        {
            // The input pin sets the format at each connection; a sample gives it only if none
            // was set.
            if (format == null)
            {
                format = sample.MediaType.Format as WaveFormatExtensible;
            }

            base.ProcessSample(sample);
        }

        protected internal override void DeliverAsync(IMediaSample sample)
        {
            // Byte offsets become seconds: for example, 88200 bytes at 176400 bytes per second
            // gives 0.5 s. The format must already be set by ProcessSample.
            sample.StartTime = TimeSpan.FromSeconds((double)sample.StartMediaTime / format.AverageBytesPerSecond);
            sample.EndTime = TimeSpan.FromSeconds((double)sample.EndMediaTime / format.AverageBytesPerSecond);
            sample.MediaType = _mediaTypes[0];

            base.DeliverAsync(sample);
        }

        public override string Name
        {
            get { return "FFT output pin"; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return _mediaTypes; }
        }
    }
}
