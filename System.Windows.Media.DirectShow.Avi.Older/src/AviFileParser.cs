/*
 * Reads a RIFF AVI stream in two phases. Parse walks the header lists recursively into an AviFile
 * tree and records where packet data begins. ReadNextPacket then hands out one packet per call
 * from that point. Both phases share the reader's stream and the dataPosition and lastPacket
 * fields, so Parse must run first, and parsing again restarts packet reading. Chunks are matched
 * by their four-character tag, and unneeded ones are stepped over with relative seeks based on
 * their size fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.DirectShow.Avi;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviFileParser
    {
        BinaryReader reader;
        /// <summary>
        /// Offset where packet reading starts. It stays null until Parse meets a "movi" list or the
        /// first packet tag.
        /// </summary>
        long? dataPosition;
        /// <summary>
        /// The packet returned last; the next ReadNextPacket call resumes at its EndOffset.
        /// </summary>
        AviPacket lastPacket;

        public AviFileParser(BinaryReader reader)
        {
            this.reader = reader;
        }

        public AviFile Parse()
        {
            // Rewinding and clearing both fields makes a repeated Parse start over, including
            // packet reading.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            dataPosition = null;
            lastPacket = null;
            FourCC type = reader.ReadInt32();
            if (type != "RIFF")
                throw new ArgumentException("Invalid file format");

            // The RIFF size is read but not used to bound parsing.
            int fileChunkSize = reader.ReadInt32();
            FourCC secondType = reader.ReadInt32();

            if (secondType != "AVI ")
                throw new ArgumentException("Invalid file format");

            AviFile file = new AviFile();

            bool movieFound = false;
            // Top-level lists are read in turn until one reports reaching packet data or a data
            // position has been recorded.
            while (!movieFound && !dataPosition.HasValue)
                movieFound = ParseList(file.Lists, false);

            return file;
        }

        /// <summary>
        /// With skipList true, the "LIST" tag is already consumed and the caller has added the
        /// target list; otherwise a JUNK chunk is skipped or a new list is appended. It returns
        /// true once packet data is reached, and that result unwinds every nested call.
        /// </summary>
        bool ParseList(IList<AviList> aviList, bool skipList)
        {
            FourCC type;
            if (!skipList)
            {
                type = reader.ReadInt32();
                if (type == "JUNK")
                {
                    ProcessJunk();
                    return false;
                }
                if (type != "LIST")
                    throw new FormatException("Expecting LIST");
                aviList.Add(new AviList());
            }

            int listSize = reader.ReadInt32();
            // The loop stops at start + listSize, so chunks past this list's size are left to the
            // caller.
            long start = reader.BaseStream.Position;

            while (reader.BaseStream.Position < start + listSize)
            {
                string chunkType = ((FourCC)reader.ReadInt32()).Value;
                switch (chunkType)
                {
                    case "hdrl":
                        AviHeader aviHeader = ParseHdrl();
                        aviList[aviList.Count - 1].Chunks.Add(new AviChunk { Name = chunkType, Value = aviHeader });
                        break;
                    case "odml":
                        aviList[aviList.Count - 1].Name = chunkType;
                        break;
                    case "dmlh":
                        int dmlhSize = reader.ReadInt32();
                        int frames = reader.ReadInt32();
                        // The dmlh size includes the 4-byte frame count just read, so a size of
                        // 248 skips 244 more bytes.
                        SkipBytes(dmlhSize - 4);
                        break;
                    // Only the list type is consumed; the stream's strh and strf chunks then
                    // arrive as chunks of this same loop.
                    case "strl":
                        break;
                    case "LIST":
                        AviList list = aviList[aviList.Count - 1];
                        list.Lists.Add(new AviList());
                        // A true result means packet data was found inside the nested list, so
                        // header parsing stops at every level.
                        if (ParseList(list.Lists, skipList: true))
                            return true;
                        break;
                    case "ncdt":
                        FourCC nodeType = reader.ReadInt32();
                        SkipList();
                        break;
                    case "nctg":
                    case "ncth":
                    case "ncvw":
                    case "ncdb":
                        SkipList();
                        break;
                    case "strh":
                        aviList[aviList.Count - 1].Name = chunkType;
                        AviStreamHeader header = reader.FillType<AviStreamHeader>();
                        aviList[aviList.Count - 1].Chunks.Add(new AviChunk { Name = chunkType, Value = header });
                        break;
                    case "strf":
                        var format = ParseStreamFormat();
                        aviList[aviList.Count - 1].Chunks.Add(new AviChunk { Name = chunkType, Value = format });
                        break;
                    case "JUNK":
                        ProcessJunk();
                        return false;
                    // dataPosition points just after the "movi" type, and the loop goes on, so a
                    // following packet tag can move it again.
                    case "movi":
                        aviList[aviList.Count - 1].Name = chunkType;
                        dataPosition = reader.BaseStream.Position;
                        break;
                    case "strd": // stream data
                        SkipList();
                        break;
                    case "indx": // master index of streams
                        SkipList();
                        break;
                    case "INFO":
                        // Skips everything left in the current list, since INFO entries are not
                        // kept.
                        SkipBytes(start + listSize - reader.BaseStream.Position);
                        break;
                    default:
                        if (chunkType.StartsWith("ix"))
                        {
                            SkipBytes(reader.ReadInt32());
                        }
                        else if (chunkType.EndsWith("wb") || chunkType.EndsWith("db") || chunkType.EndsWith("dc"))
                        {
                            dataPosition = reader.BaseStream.Position - 4;
                            return true;
                        }
                        else if (dataPosition.HasValue)
                        {
                            return true;
                        }
                        else throw new FormatException("Unknown " + chunkType);
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Each call seeks to the data position or to the previous packet's end, so other users
        /// moving the shared stream between calls do not lose the place.
        /// </summary>
        public AviPacket ReadNextPacket()
        {
            if (!dataPosition.HasValue)
                throw new InvalidOperationException("Cannot read packets. You must parse file before");

            if (lastPacket == null)
                reader.BaseStream.Seek(dataPosition.Value, SeekOrigin.Begin);
            else
                reader.BaseStream.Seek(lastPacket.EndOffset, SeekOrigin.Begin);

            while (true)
            {
                string packetHeader = ((FourCC)reader.ReadInt32()).Value;
                // The "idx1" index follows the packet data, so null signals end of data.
                if (packetHeader == "idx1")
                {
                    return null;
                }
                if (!char.IsDigit(packetHeader[0]))
                {
                    // Non-packet chunks are skipped. A "LIST rec " record is entered so its
                    // packets are read in order. Other lists skip size - 4 because their type was
                    // already read, and plain chunks skip their padded size, so a size of 7 skips
                    // 8 bytes.
                    int size = reader.ReadInt32();
                    if (packetHeader != "LIST" || ((FourCC)reader.ReadInt32()).Value != "rec ")
                        SkipBytes(packetHeader == "LIST" ? size - 4 : size + size % 2);
                    continue;
                }

                string suffix = packetHeader.Substring(2);
                // The first two tag characters give the stream number, so "01wb" gives stream 1.
                int streamIndex = Convert.ToInt32(packetHeader.Substring(0, 2));
                switch (suffix)
                {
                    case "wb":
                        return ProcessStreamData(streamIndex, false);
                    case "db":
                        return ProcessStreamData(streamIndex, false);
                    case "dc":
                        return ProcessStreamData(streamIndex, true);
                    default:
                        throw new FormatException("Unknown packet header" + packetHeader);
                }
            }
        }

        private void SkipList()
        {
            SkipBytes(reader.ReadInt32());
        }

        /// <summary>
        /// The packet spans from its size field to the end of its data, rounded up to an even
        /// offset. A size of 5 at offset 100 gives an end of 110.
        /// </summary>
        AviPacket ProcessStreamData(int streamIndex, bool compressed)
        {
            long startOffset = reader.BaseStream.Position;
            int size = reader.ReadInt32();
            if (size < 0)
                throw new FormatException("Invalid packet size");
            long endOffset = startOffset + size + 4;
            if (endOffset % 2 != 0)
                endOffset++;
            lastPacket = new AviPacket(reader.BaseStream, startOffset, endOffset, streamIndex);
            return lastPacket;
        }

        private void ProcessJunk()
        {
            SkipBytes(reader.ReadInt32());
        }

        void SkipBytes(long skip)
        {
            reader.BaseStream.Seek(skip, SeekOrigin.Current);
        }

        /// <summary>
        /// The format kind is chosen only by chunk size: 16, 18 and 30 are read as audio, and 40 or
        /// more as a bitmap header with the rest skipped. Any other size throws.
        /// </summary>
        object ParseStreamFormat()
        {
            int chunkSize = reader.ReadInt32();
            if (chunkSize == 16)
            {
                return reader.FillType<WaveFormatExtensible>(chunkSize); // PCM
            }
            else if (chunkSize == 18) // compressed audio
            {
                return reader.FillType<WaveFormatExtensible>(chunkSize);
            }
            else if (chunkSize == 30)
            {
                WaveFormatExtensible format = reader.FillType<WaveFormatExtensible>(chunkSize);
                // The 12 bytes beyond the 18 read for this 30-byte layout are skipped to stay
                // aligned.
                SkipBytes(12);
                return format;
            }
            else if (chunkSize >= 40)
            {
                BitmapInfoHeader header = reader.FillType<BitmapInfoHeader>();
                SkipBytes(chunkSize - 40);
                return header;
            }
            else
                throw new NotSupportedException("Unknown stream format size");
        }

        /// <summary>
        /// The "hdrl" type has been consumed by the caller, so the next tag must be "avih".
        /// </summary>
        AviHeader ParseHdrl()
        {
            FourCC avihType = reader.ReadInt32();
            if (avihType != "avih")
                throw new FormatException("Expecting avih");

            return reader.FillType<AviHeader>();
        }
    }
}
