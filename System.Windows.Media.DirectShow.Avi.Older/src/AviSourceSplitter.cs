/*
 * A source filter for AVI input. When a stream arrives, it parses the headers and builds one
 * output pin per stream header, in header order. When run, it queues a background task that reads
 * packets and hands each one to the pin whose index matches the packet's stream number. When
 * packets run out and the filter has not been stopped, every pin is flushed and sent end of
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.DirectShow.Filters;
using System.IO;

namespace System.Windows.Media.DirectShow.Avi
{    
    public class AviSourceSplitter : MediaSourceAsync
    {
        /// <summary>
        /// Created in OnStreamAvailable; SendPackets reads from it, so a stream must arrive before
        /// running.
        /// </summary>
        AviFileParser parser;

        public AviSourceSplitter()
        {
        }

        public override string Name { get { return "AVI Splitter"; } }

        protected override void RunInternal(TimeSpan start)
        {
            base.RunInternal(start);
            // The packet loop runs on queued work, not on the caller's thread.
            QueueWork(SendPackets);
        }

        void SendPackets(object s)
        {
            AviPacket packet;
            // Stopping the filter ends the loop, and the end-of-stream step below is then skipped.
            while (State != FilterState.Stopped && (packet = parser.ReadNextPacket()) != null)
            {
                // A packet's stream number is used as a pin index, so packets for streams without
                // a pin are dropped.
                if (packet.StreamIndex < 0 || packet.StreamIndex >= Pins.Count)
                    continue;
                BaseOutputPin pin = (BaseOutputPin)Pins[packet.StreamIndex];
                // The length passed runs from the size field to the padded end, so a size of 5 at
                // offset 100 passes 10 bytes starting at 100.
                if (pin.ConnectedPin != null)
                    pin.ProcessStream(packet.Stream, packet.StartOffset, (int)(packet.EndOffset - packet.StartOffset));
            }
            if (State != FilterState.Stopped)
            {
                Pins.ExecuteAction<BaseOutputPin>(p => { p.Flush(); p.DeliverEndOfStream(); });
            }
        }

        protected override void OnStreamAvailable(Stream stream)
        {
            base.OnStreamAvailable(stream);

            parser = new AviFileParser(new BinaryReader(stream));
            AviFile file = parser.Parse();
            // Old pins are disconnected and removed first, so pins of a previous file are not
            // kept.
            Pins.ExecuteAction<IPin>(p => p.Disconnect());
            Pins.Clear();

            // Chunks from all nested lists are flattened, which places each stream header directly
            // before its format chunk.
            IList<AviChunk> chunks = file.Lists.ToFlat(p => p.Lists).SelectMany(c => c.Chunks).ToList();
            for (int i = 0; i < chunks.Count; i++)
            {
                ParseChunk(chunks, i);
            }
        }

        /// <summary>
        /// Only stream header chunks make pins. The chunk right after each must be a media format,
        /// otherwise this throws, as it does for types other than "vids" and "auds".
        /// </summary>
        private void ParseChunk(IList<AviChunk> chunks, int x)
        {
            AviChunk chunk = chunks[x];
            if (chunk.Value is AviStreamHeader)
            {
                AviStreamHeader header = (AviStreamHeader)chunk.Value;
                IMediaTypeFormat headerFormat = x + 1 < chunks.Count ? chunks[x + 1].Value as IMediaTypeFormat : null;
                if (headerFormat == null)
                    throw new InvalidOperationException("Unknown AVI header format");
                AMMediaType mediaType = new AMMediaType();
                mediaType.FourCC = header.Handler;
                mediaType.Format = headerFormat;
                mediaType.SampleSize = header.SampleSize;

                IPin pin = null;

                switch (header.Type)
                {
                    case "vids":
                        mediaType.MajorType = MediaMajorTypes.Video;
                        switch (((string)header.Handler).ToUpper().Trim())
                        {
                            case "ARGB":
                            case "DIB":
                                mediaType.FourCC = "RGBA";
                                mediaType.SubType = MediaSubTypes.ARGB;
                                break;
                            // An all-zero handler is treated as uncompressed video. Only a 24-bit
                            // count sets a subtype, and any other bit count leaves it unset.
                            case "\0\0\0\0":
                                ParseRGB(mediaType, (BitmapInfoHeader)headerFormat);
                                break;
                            default:
                                mediaType.SubType = MediaSubTypes.Unknown;
                                break;
                        }                        
                        pin = new AviSourceSplitterVideoOutputPin(this, mediaType);
                        break;
                    case "auds":
                        mediaType.MajorType = MediaMajorTypes.Audio;
                        switch (((string)header.Handler).ToUpper().Trim())
                        {
                            case "\0\0\0\0":
                            case "PCM":
                                mediaType.FourCC = "PCM";
                                mediaType.SubType = MediaSubTypes.PCM;
                                break;
                            default:
                                // A format tag of 1 makes the stream PCM whatever its handler
                                // says.
                                if (mediaType.Format is WaveFormatExtensible && ((WaveFormatExtensible)mediaType.Format).FormatTag == 0x1)
                                {
                                    mediaType.SubType = MediaSubTypes.PCM;
                                    mediaType.FourCC = "PCM";
                                }
                                else
                                    mediaType.SubType = MediaSubTypes.Unknown;
                                break;
                        }
                        pin = new AviSourceSplitterAudioOutputPin(this, mediaType);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown header type");
                }
                if (pin != null)
                    Pins.Add(pin);
            }
        }

        private static void ParseRGB(AMMediaType mediaType, BitmapInfoHeader format)
        {
            if (format.BitCount == 24)
            {
                mediaType.FourCC = "RGB24";
                mediaType.SubType = MediaSubTypes.RGB24;
            }
        }

    }
}
