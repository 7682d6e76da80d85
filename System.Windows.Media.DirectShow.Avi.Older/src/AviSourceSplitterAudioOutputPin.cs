/*
 * An audio output pin offering the single media type built by the splitter. For PCM streams it
 * converts sample media times into time stamps before delivery.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Avi
{
    class AviSourceSplitterAudioOutputPin : BaseOutputPin
    {
        private AMMediaType[] _mediaTypes;
        /// <summary>
        /// Set in Connect; the PCM path of DeliverAsync depends on it, so a connection must come
        /// first.
        /// </summary>
        private WaveFormatExtensible format;
         
        public AviSourceSplitterAudioOutputPin(AviSourceSplitter filter, AMMediaType mediaType)
            : base(filter)
        {
            _mediaTypes = new[] { mediaType };
        }

        protected override void Connect(IPin receivePin, AMMediaType mediaType)
        {
            base.Connect(receivePin, mediaType);
            // The cast requires the connected format to be a WaveFormatExtensible.
            format = (WaveFormatExtensible)ConnectedMediaType.Format;
        }

        protected internal override void DeliverAsync(IMediaSample sample)
        {
            if (_mediaTypes[0].SubType == MediaSubTypes.PCM)
            {
                // Media times are divided by average bytes per second, so 88200 at 176400 bytes
                // per second gives 0.5 s.
                sample.StartTime = TimeSpan.FromSeconds((double)sample.StartMediaTime / format.AverageBytesPerSecond);
                sample.EndTime = TimeSpan.FromSeconds((double)sample.EndMediaTime / format.AverageBytesPerSecond);
            }

            sample.MediaType = _mediaTypes[0];
            base.DeliverAsync(sample);
        }

        public override IEnumerable<AMMediaType> MediaTypes { get { return _mediaTypes; } }

        public override string Name { get { return "Audio output"; } }
    }
}
