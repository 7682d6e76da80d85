/*
 * Marks one stream chunk inside the shared file stream without copying it: StartOffset is the
 * position of its size field, and EndOffset is the even-aligned end where the next read begins.
 */
using System.IO;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviPacket
    {
        public Stream Stream { get; private set; }
        public int StreamIndex { get; private set; }
        public long StartOffset { get; private set; }
        public long EndOffset { get; private set; }

        public AviPacket(Stream stream, long startOffset, long endOffset, int streamIndex)
        {
            this.Stream = stream;
            this.StartOffset = startOffset;
            this.EndOffset = endOffset;
            this.StreamIndex = streamIndex;
        }
    }
}
