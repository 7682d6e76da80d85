using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media.DirectShow.Avi
{
    /// <summary>
    /// Reads the RIFF AVI layout from the start of the reader's stream, then hands out packets one
    /// by one; Parse must run before ReadNextPacket.
    /// </summary>
    public class AviFileParser
    {
        private BinaryReader reader;
        private long? dataPosition;
        private AviPacket lastPacket;

        public AviFileParser(BinaryReader reader)
        {
            this.reader = reader;
        }

        public AviFile Parse()
        {
            // Rewinding and resetting both fields makes a second Parse start packet reading again
            // from the new data position.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            dataPosition = null;
            lastPacket = null;
            FourCC fourCC = reader.ReadInt32();
            if ("RIFF" != fourCC)
                throw new ArgumentException("Invalid file format");
            // The RIFF size is read and ignored, so a truncated or padded file is not rejected
            // here.
            reader.ReadInt32();

            fourCC = reader.ReadInt32();
            if ("AVI " != fourCC)
                throw new ArgumentException("Invalid file format");

            var file = new AviFile();
            // The top-level lists are read in turn until the packet data is reached.
            while (!this.ParseList(file.Lists, false) && !dataPosition.HasValue)
            {
            }
            return file;
        }

        /// <summary>
        /// With skipList true the "LIST" tag has already been consumed and the caller has added the
        /// target list. Returns true once packet data has been reached, which unwinds every nested
        /// call, and false at the end of the list or after a JUNK chunk.
        /// </summary>
        private bool ParseList(IList<AviList> aviList, bool skipList)
        {
            if (!skipList)
            {
                FourCC fourCC = reader.ReadInt32();
                if (fourCC == "JUNK")
                {
                    ProcessJunk();
                    return false;
                }
                if (fourCC != "LIST")
                    throw new FormatException("Expecting LIST");
                aviList.Add(new AviList());
            }
            // The list ends at its size, so the list that follows is its sibling.
            int size = reader.ReadInt32();
            long startPosition = reader.BaseStream.Position;
            while (reader.BaseStream.Position < startPosition + size)
            {
                string chunk = ((FourCC)reader.ReadInt32()).Value;
                switch (chunk)
                {
                    case "hdrl":
                        AviHeader header = ParseHdrl();
                        aviList[aviList.Count - 1].Chunks.Add(new AviChunk() { Name = chunk, Value = header });
                        break;
                    case "odml":
                        aviList[aviList.Count - 1].Name = chunk;
                        break;
                    case "dmlh":
                        var dmlhSize = reader.ReadInt32();
                        var frames = reader.ReadInt32();
                        // dmlh size counts the frame count just read, so 4 is taken off; a size of
                        // 248 skips 244 bytes.
                        this.SkipBytes(dmlhSize - 4);
                        break;
                    case "strl":
                        break;
                    case "LIST":
                        var list = aviList[aviList.Count - 1];
                        list.Lists.Add(new AviList());
                        if (ParseList(list.Lists, true))
                            return true;
                        break;
                    case "ncdt": //node information for node management
                        var type = (FourCC)reader.ReadInt32();
                        this.SkipList();
                        break;
                    case "nctg":
                    case "ncth":
                    case "ncvw":
                    case "ncdb": // database information
                        this.SkipList();
                        break;
                    case "strh":
                        aviList[aviList.Count - 1].Name = chunk;
                        var streamHeader = reader.FillType<AviStreamHeader>();
                        aviList[aviList.Count - 1].Chunks.Add(new AviChunk() { Name = chunk, Value = streamHeader });
                        break;
                    case "strf":
                        var format = this.ParseStreamFormat();
                        aviList[aviList.Count - 1].Chunks.Add(new AviChunk() { Name = chunk, Value = format });
                        break;
                    case "JUNK":
                        ProcessJunk();
                        // Returning false only leaves this nesting level; the caller carries on
                        // with its own loop.
                        return false; // we have to exit cause we might have have garbage left.
                    case "movi":
                        aviList[aviList.Count - 1].Name = chunk;
                        dataPosition = reader.BaseStream.Position;
                        break;
                    case "strd":
                        this.SkipList();
                        break;
                    case "indx":
                        this.SkipList();
                        break;
                    case "INFO":
                        // Every entry of the metadata list is passed over.
                        this.SkipBytes(startPosition + size - reader.BaseStream.Position);
                        break;
                    default:
                        // Index chunks such as "ix00" carry their own size and are stepped over
                        // whole.
                        if (chunk.StartsWith("ix"))
                        {
                            this.SkipBytes(reader.ReadInt32());
                            break;
                        }
                        if (chunk.EndsWith("wb") ||
                            chunk.EndsWith("db") ||
                            chunk.EndsWith("dc"))
                        {
                            // Stepping back 4 bytes puts the tag of the first packet at the data
                            // position, so ReadNextPacket reads it again.
                            dataPosition = reader.BaseStream.Position - 4;
                            return true;
                        }

                        // Once "movi" has been seen, any unknown tag ends header parsing instead
                        // of failing.
                        if (dataPosition.HasValue)
                            return true;

                        throw new FormatException("Unknown " + chunk);
                }
            }
            return false;
        }

        public AviPacket ReadNextPacket()
        {
            if (!dataPosition.HasValue)
                throw new InvalidOperationException("Cannot read packets. You must parse file before");

            // The first read starts at the data position; later reads jump to the end of the
            // previous packet, so seeking the shared stream between calls does not lose the place.
            if (lastPacket == null)
            {
                reader.BaseStream.Seek(dataPosition.Value, SeekOrigin.Begin);
            }
            else
            {
                reader.BaseStream.Seek(lastPacket.EndOffset, SeekOrigin.Begin);
            }
            string packetHeader = ((FourCC)reader.ReadInt32()).Value;
            // Chunks of no stream (padding, index) are passed over, and the packets of a record
            // list are read as they come.
            while (packetHeader != "idx1" && !char.IsDigit(packetHeader[0]))
            {
                int chunkSize = reader.ReadInt32();
                if (packetHeader != "LIST" || ((FourCC)reader.ReadInt32()) != "rec ")
                    this.SkipBytes(packetHeader == "LIST" ? chunkSize - 4 : chunkSize + chunkSize % 2);
                packetHeader = ((FourCC)reader.ReadInt32()).Value;
            }
            // The "idx1" index follows the packets, so null here means end of data.
            if (packetHeader == "idx1")
                return null;
            string suffix = packetHeader.Substring(2);
            // The first two tag characters must be decimal digits; "01wb" gives stream 1, while a
            // non-numeric prefix throws.
            int index = Convert.ToInt32(packetHeader.Substring(0, 2));

            switch (suffix)
            {
                case "wb":
                    return ProcessStreamData(index, false);
                case "db":
                    return ProcessStreamData(index, false);
                case "dc":
                    return ProcessStreamData(index, true);
            }
            throw new FormatException("Unknown packet header" + packetHeader);
        }

        private void SkipList()
        {
            SkipBytes(reader.ReadInt32());
        }

        /// <summary>
        /// The packet spans from its size field to the end of the data, rounded up to an even
        /// offset since RIFF pads chunks to a 2-byte boundary. A size of 5 at offset 100 gives an
        /// end of 110.
        /// </summary>
        private AviPacket ProcessStreamData(int index, bool compressed)
        {
            long packetOffset = reader.BaseStream.Position;
            int dataSize = reader.ReadInt32();
            if (dataSize < 0)
                throw new FormatException("Invalid packet size");
            long packetEnd = packetOffset + dataSize + 4;
            if (packetEnd % 2 != 0)
                packetEnd += 1;

            lastPacket = new AviPacket(reader.BaseStream, packetOffset, packetEnd, index);
            return lastPacket;
        }

        private void ProcessJunk()
        {
            SkipBytes(reader.ReadInt32());
        }

        private void SkipBytes(long skip)
        {
            // A negative size from a damaged file would seek backwards and can loop forever, so it
            // is rejected.
            if (skip < 0)
                throw new FormatException("Invalid chunk size");
            reader.BaseStream.Seek(skip, SeekOrigin.Current);
        }

        /// <summary>
        /// The format kind is decided only by the chunk size: 16, 18 and 30 are read as audio, 40
        /// or more as a bitmap header whose codec data is passed over; any other size throws.
        /// </summary>
        private object ParseStreamFormat()
        {
            int size = reader.ReadInt32();
            if (size == 16)
            {
                return reader.FillType<WaveFormatExtensible>(size);
            }
            else if (size == 18)
            {
                return reader.FillType<WaveFormatExtensible>(size);
            }
            else if (size == 30)
            {
                var format = reader.FillType<WaveFormatExtensible>(size);
                // Only the 18 bytes of the structure are read here; the 12 extra bytes of this
                // 30-byte layout are passed over to stay aligned.
                SkipBytes(12);  //12 extra bytes
                return format;
            }
            else if (size >= 40)
            {
                var header = reader.FillType<BitmapInfoHeader>();
                SkipBytes(size - 40);
                return header;
            }
            throw new NotSupportedException("Unknown stream format size");
        }

        private AviHeader ParseHdrl()
        {
            FourCC fourCC = reader.ReadInt32();
            if (fourCC != "avih")
                throw new FormatException("Expecting avih");
            return reader.FillType<AviHeader>();
        }
    }

    /// <summary>
    /// A named parsed value; Value holds an AviHeader, AviStreamHeader or stream format object.
    /// </summary>
    public class AviChunk
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public override string ToString()
        {
            return this.Name;
        }
    }
}
