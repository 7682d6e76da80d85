/*
 * Turns an AVI stream into a source filter with one output pin per stream. OnStreamAvailable
 * parses the headers, replaces all pins, and builds a video or audio pin from each stream header
 * and the format chunk after it. Running queues SendPackets, which pulls packets from the same
 * parser in file order and hands each payload to the pin of its stream number. When the packets
 * run out, it flushes the pins and signals end of stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviSourceSplitter : MediaSourceAsync
    {
        /// <summary>
        /// Created by OnStreamAvailable; SendPackets reads through it, so it must exist before the
        /// filter runs.
        /// </summary>
        AviFileParser parser;

        public override string Name
        {
            get { return "AVI Splitter"; }
        }

        protected override void RunInternal(TimeSpan start)
        {
            base.RunInternal(start);
            // Resumed from pause, the packets already queued go on.
            if (State != FilterState.Paused)
                this.QueueWork(this.SendPackets);
        }

        private void SendPackets(object s)
        {
            AviPacket packet;
            // Ends at idx1, where ReadNextPacket returns null, or when the filter stops; pausing
            // does not end the loop.
            while (State != FilterState.Stopped && (packet = parser.ReadNextPacket()) != null)
            {

                // A packet whose stream number has no pin, such as 02 when there are two pins, is
                // skipped.
                if (packet.StreamIndex < 0 || packet.StreamIndex >= Pins.Count)
                    continue;
                var pin = (BaseOutputPin)Pins[packet.StreamIndex];
                if (pin.ConnectedPin != null)
                {
                    // StartOffset points at the size field: the payload follows it and is as long
                    // as it says, so neither the size field nor a pad byte is delivered.
                    packet.Stream.Seek(packet.StartOffset, SeekOrigin.Begin);
                    // A fresh reader takes the size at StartOffset, so a size of 100 at offset
                    // 1000 delivers bytes 1004 through 1103.
                    pin.ProcessStream(packet.Stream, packet.StartOffset + 4, new BinaryReader(packet.Stream).ReadInt32());
                }
            }
            // End of stream is signalled only when the packets ran out, not after a stop.
            if (State != FilterState.Stopped)
            {
                Pins.ExecuteAction<BaseOutputPin>(p =>
                                       {
                                           p.Flush();
                                           p.DeliverEndOfStream();
                                       });
            }
        }

        /// <summary>
        /// Each new stream rebuilds the parser and the pins, disconnecting the pins of the previous
        /// stream.
        /// </summary>
        protected override void OnStreamAvailable(Stream stream)
        {
            base.OnStreamAvailable(stream);

            this.parser = new AviFileParser(new BinaryReader(stream));
            var file = this.parser.Parse();

            this.Pins.ExecuteAction<IPin>(p => p.Disconnect());
            this.Pins.Clear();

            // ParseChunk relies on each stream header being directly followed by its format chunk
            // in this flat sequence.
            IList<AviChunk> chunks = file.Lists.ToFlat(p => p.Lists).SelectMany(c => c.Chunks).ToList();
            for (int x = 0; x < chunks.Count; x++)
            {
                this.ParseChunk(chunks, x);
            }
        }

        /// <summary>
        /// Only stream header chunks make pins; any stream type other than vids or auds throws.
        /// </summary>
        private void ParseChunk(IList<AviChunk> chunks, int x)
        {
            var chunk = chunks[x];
            if (chunk.Value is AviStreamHeader)
            {
                var header = (AviStreamHeader)chunk.Value;
                var format = x + 1 < chunks.Count ? chunks[x + 1].Value as IMediaTypeFormat : null;

                if (format == null)
                    throw new InvalidOperationException("Unknown AVI header format");

                AMMediaType type = new AMMediaType();
                type.FourCC = header.Handler;
                type.Format = format;
                type.SampleSize = header.SampleSize;

                IPin pin = null;
                switch (header.Type)
                {
                    case "vids":
                        type.MajorType = MediaMajorTypes.Video;
                        // The handler is upper-cased and trimmed, so "dib " matches DIB.
                        switch (((string)header.Handler).ToUpper().Trim())
                        {
                            case "ARGB":
                            case "DIB":
                                type.FourCC = "RGBA";
                                type.SubType = MediaSubTypes.ARGB;
                                break;
                            // Four null characters take the subtype from ParseRGB; the cast throws
                            // if the format is not a bitmap header.
                            case "\0\0\0\0":
                                ParseRGB(type, (BitmapInfoHeader)format);
                                break;
                            default:
                                type.SubType = MediaSubTypes.Unknown;
                                break;
                        }
                        pin = new AviSourceSplitterVideoOutputPin(this, type);
                        break;
                    case "auds":
                        type.MajorType = MediaMajorTypes.Audio;
                        switch (((string)header.Handler).ToUpper().Trim())
                        {
                            case "\0\0\0\0":
                            case "PCM":
                                type.FourCC = "PCM";
                                type.SubType = MediaSubTypes.PCM;
                                break;
                            default:
                                // Any other handler still counts as PCM when the wave format tag
                                // is 1.
                                if (type.Format is WaveFormatExtensible && ((WaveFormatExtensible)type.Format).FormatTag == 1)
                                {
                                    type.SubType = MediaSubTypes.PCM;
                                    type.FourCC = "PCM";
                                }
                                else
                                {
                                    type.SubType = MediaSubTypes.Unknown;
                                }
                                break;
                        }
                        pin = new AviSourceSplitterAudioOutputPin(this, type);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown header type");
                }
                if (pin != null)
                {
                    this.Pins.Add(pin);
                }
            }
        }

        /// <summary>
        /// Only a bit count of 24 sets a subtype; any other count leaves SubType untouched.
        /// </summary>
        private static void ParseRGB(AMMediaType type, BitmapInfoHeader format)
        {
            if (format.BitCount == 24)
            {
                type.FourCC = "RGB24";
                type.SubType = MediaSubTypes.RGB24;
            }
        }
    }
}
