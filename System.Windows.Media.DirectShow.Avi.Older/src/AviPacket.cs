/*
 * Marks one stream's data as a byte range within a shared stream, without reading or copying any
 * bytes.
 */
using System.IO;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviPacket
    {
        /// <summary>
        /// The constructor stores its arguments as given, without checking that startOffset is no
        /// greater than endOffset. The setters are private, so the values stay fixed after
        /// construction.
        /// </summary>
        public AviPacket(Stream stream, long startOffset, long endOffset, int streamIndex)
        {
            Stream = stream;
            StartOffset = startOffset;
            EndOffset = endOffset;
            StreamIndex = streamIndex;
        }

        public Stream Stream { get; private set; }

        public int StreamIndex { get; private set; }

        public long StartOffset { get; private set; }

        public long EndOffset { get; private set; }
    }
}
