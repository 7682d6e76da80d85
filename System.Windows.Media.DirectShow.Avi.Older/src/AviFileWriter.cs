/*
 * Writes a RIFF header whose size is patched in afterwards, then a "LIST" tag and a zero size for
 * each top-level list. List contents are not written.
 */
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviFileWriter
    {
        BinaryWriter writer;

        public AviFileWriter(BinaryWriter writer)
        {
            this.writer = writer;
        }

        public void Write(AviFile file)
        {
            long start = writer.BaseStream.Position;
            writer.Write((int)(FourCC)"RIFF");
            writer.Write(0);
            writer.Write((int)(FourCC)"AVI");
            WriteLists(file.Lists);
            long end = writer.BaseStream.Position;
            // The size counts everything after the first 8 bytes; the stream is then returned to
            // the end.
            writer.Seek((int)start + 4, SeekOrigin.Begin);
            writer.Write((int)(end - start - 8));
            writer.Seek((int)end, SeekOrigin.Begin);
        }

        private void WriteLists(IList<AviList> list)
        {
            foreach (AviList aviList in list)
            {
                writer.Write((int)(FourCC)"LIST");
                writer.Write(0);
            }
        }
    }
}
