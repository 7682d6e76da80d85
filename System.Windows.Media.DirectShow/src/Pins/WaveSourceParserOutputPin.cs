/*
 * Pushes the WAV parser's data chunk downstream. Run queues Push on the pin's own single worker,
 * which reads the current stream in pieces of up to 16384 bytes and hands each piece to
 * ProcessStream. DeliverAsync stamps each sample with times and the media type before the base pin
 * sends it on. Inactive aborts the worker before the base pin goes inactive.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Pins
{
    /// <summary>
    /// Output pin of the WAV parser: on Run it pushes the data chunk from its start, then end of
    /// stream. Media times are byte positions, turned into time by the average byte rate.
    /// </summary>
    public class WaveSourceParserOutputPin : BaseOutputPin
    {
        WaveSourceParser _parser;
        AMMediaType[] _mediaTypes;
        SingleThreadPool job = new SingleThreadPool();

        public WaveSourceParserOutputPin(WaveSourceParser filter, AMMediaType mediaType)
            : base(filter)
        {
            _parser = filter;
            _mediaTypes = new[] { mediaType };
        }

        public override string Name
        {
            get { return "Wave output"; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return _mediaTypes; }
        }

        public override void Run(TimeSpan start)
        {
            base.Run(start);
            job.QueueUserWorkItem(Push, null);
        }

        public override void Inactive()
        {
            job.Abort();
            base.Inactive();
        }

        protected internal override void DeliverAsync(IMediaSample sample)
        {
            WaveFormatExtensible format = (WaveFormatExtensible)_mediaTypes[0].Format;
            // For example, 44100 Hz stereo 16-bit audio has 176400 bytes per second, so media
            // times 176400 to 192784 give 1.0 to about 1.093 seconds.
            sample.StartTime = TimeSpan.FromSeconds((double)sample.StartMediaTime / format.AverageBytesPerSecond);
            sample.EndTime = TimeSpan.FromSeconds((double)sample.EndMediaTime / format.AverageBytesPerSecond);
            sample.MediaType = _mediaTypes[0];
            base.DeliverAsync(sample);
        }

        private void Push(object state)
        {
            Stream stream = _parser.CurrentStream;
            long offset = WaveSourceParser.HeaderSize;
            // The data size from the header is limited to the stream's length, so a truncated file
            // ends at its last byte.
            long end = Math.Min(offset + _parser.DataSize, stream.Length);
            // Checked on each piece so that Stop ends the push early; a stopped filter sends
            // neither flush nor end of stream.
            while (offset < end && Filter.State != FilterState.Stopped)
            {
                int length = (int)Math.Min(end - offset, 16384);
                ProcessStream(stream, offset, length);
                offset += length;
            }
            if (Filter.State != FilterState.Stopped)
            {
                Flush();
                DeliverEndOfStream();
            }
        }
    }
}
