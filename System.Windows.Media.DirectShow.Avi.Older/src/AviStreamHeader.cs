/*
 * Holds one AVI stream header as settable properties. Type and Handler are FourCC codes. Most
 * fields are 32-bit ints. The four rectangle edges are ushort, so each edge is limited to the
 * range 0 to 65535.
 */
using System;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviStreamHeader
    {
        public int HeaderSize { get; set; }

        public FourCC Type { get; set; }

        public FourCC Handler { get; set; }

        public int Flags { get; set; }

        public int Priority { get; set; }

        public int InitialFrames { get; set; }

        public int Scale { get; set; }

        public int Rate { get; set; }

        public int Start { get; set; }

        public int Length { get; set; }

        public int SuggestedBufferSize { get; set; }

        public int Quality { get; set; }

        public int SampleSize { get; set; }

        public ushort Left { get; set; }

        public ushort Top { get; set; }

        public ushort Right { get; set; }

        public ushort Bottom { get; set; }
    }
}
