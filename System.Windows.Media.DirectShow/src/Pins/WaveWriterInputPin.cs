using System.Collections.Generic;
using System.IO;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Pins
{
    /// <summary>
    /// PCM input pin of the WAV writer. On Run it starts the file with a header, then passes the
    /// data on and counts it; end of stream or Stop sends the final header once, and data that
    /// comes after it is dropped.
    /// </summary>
    public class WaveWriterInputPin : BaseInputPin
    {
        AMMediaType[] _mediaTypes = new[] { new AMMediaType() { MajorType = MediaMajorTypes.Audio, SubType = MediaSubTypes.PCM } };
        WaveWriterOutputPin output;
        int dataSize;
        bool finished;

        public WaveWriterInputPin(WaveWriter filter)
            : base(filter)
        {
            output = filter.OutputPin;
        }

        public override string Name
        {
            get { return "Wave writer input"; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return _mediaTypes; }
        }

        /// <summary>
        /// Runs after the output pin's Run, which empties its buffer.
        /// </summary>
        public override void Run(TimeSpan start)
        {
            base.Run(start);
            lock (this)
            {
                dataSize = 0;
                finished = false;
                output.ProcessStream(new MemoryStream(Header()), 0, WaveSourceParser.HeaderSize);
            }
        }

        public override void Receive(IMediaSample sample)
        {
            lock (this)
            {
                if (finished)
                    return;
                output.ProcessSample(sample);
                dataSize += (int)sample.Length;
            }
        }

        public override void EndOfStream()
        {
            Finish(true);
        }

        /// <summary>
        /// The graph stops sinks first: the file sink, already stopped, still writes what it
        /// receives, and what upstream still pushes after this is dropped.
        /// </summary>
        public override void Inactive()
        {
            Finish(false);
            base.Inactive();
        }

        void Finish(bool endOfStream)
        {
            lock (this)
            {
                if (finished)
                    return;
                finished = true;
                output.DeliverAt(Header(), 0);
                if (endOfStream)
                    output.DeliverEndOfStream();
            }
        }

        /// <summary>
        /// RIFF header, 16-byte fmt chunk of the input's format and data chunk header, with the
        /// sizes of the data counted so far.
        /// </summary>
        byte[] Header()
        {
            WaveFormatExtensible format = (WaveFormatExtensible)ConnectedMediaType.Format;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((int)(FourCC)"RIFF");
            writer.Write(36 + dataSize);
            writer.Write((int)(FourCC)"WAVE");
            writer.Write((int)(FourCC)"fmt ");
            writer.Write(16);
            writer.Write(format.FormatTag);
            writer.Write(format.Channels);
            writer.Write(format.SamplesPerSec);
            writer.Write(format.AverageBytesPerSecond);
            writer.Write(format.BlockAlign);
            writer.Write(format.BitsPerSample);
            writer.Write((int)(FourCC)"data");
            writer.Write(dataSize);
            return stream.ToArray();
        }
    }
}
