using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tests
{
    /// <summary>
    /// A classic AVI: hdrl (avih, a strl of strh and strf per stream), JUNK, movi, idx1. Stream 0
    /// is 24-bit RGB video with an empty handler, stream 1 16-bit PCM audio.
    /// </summary>
    static class TestAvi
    {
        public const int Width = 4, Height = 2, Rate = 8000;
        public const short Channels = 2;

        /// <summary>
        /// Frames and audio chunks alternate in movi, each indexed in idx1. Codec data, when given,
        /// follows the video format's 40-byte header.
        /// </summary>
        public static byte[] Build(byte[][] frames, byte[][] audio, byte[] codecData = null)
        {
            var movi = new List<byte[]> { Tag("movi") };
            var index = new List<byte[]>();
            int block = Channels * 2, offset = 4;
            for (int i = 0; i < Math.Max(frames.Length, audio.Length); i++)
            {
                foreach (var c in new[] { i < frames.Length ? Chunk("00db", frames[i]) : null, i < audio.Length ? Chunk("01wb", audio[i]) : null }.Where(c => c != null))
                {
                    index.Add(Join(c.Take(4).ToArray(), Ints(0x10, offset, BitConverter.ToInt32(c, 4))));
                    movi.Add(c);
                    offset += c.Length;
                }
            }
            return Chunk("RIFF", Tag("AVI "),
                Chunk("LIST", Tag("hdrl"),
                    Chunk("avih", Ints(40000, 0, 0, 0x10, frames.Length, 0, 2, 0, Width, Height, 0, 0, 0, 0)),
                    Chunk("LIST", Tag("strl"),
                        Chunk("strh", Tag("vids"), Ints(0, 0, 0, 0, 1, 25, 0, frames.Length, 0, -1, 0, 0, 0)),
                        Chunk("strf", Ints(40, Width, Height), Shorts(1, 24), Ints(0, Width * Height * 3, 0, 0, 0, 0), codecData ?? new byte[0])),
                    Chunk("LIST", Tag("strl"),
                        Chunk("strh", Tag("auds"), Ints(0, 0, 0, 0, block, Rate * block, 0, audio.Sum(a => a.Length) / block, 0, -1, block, 0, 0)),
                        Chunk("strf", Shorts(1, Channels), Ints(Rate, Rate * block), Shorts((short)block, 16)))),
                Chunk("JUNK", new byte[20]),
                Chunk("LIST", movi.ToArray()),
                Chunk("idx1", index.ToArray()));
        }

        /// <summary>
        /// Tag, size, the parts, and a pad byte when the size is odd.
        /// </summary>
        static byte[] Chunk(string tag, params byte[][] parts)
        {
            byte[] data = Join(parts);
            return Join(Tag(tag), Ints(data.Length), data, new byte[data.Length % 2]);
        }

        static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        static byte[] Tag(string tag)
        {
            return Encoding.ASCII.GetBytes(tag);
        }

        static byte[] Ints(params int[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        static byte[] Shorts(params short[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }
    }
}
