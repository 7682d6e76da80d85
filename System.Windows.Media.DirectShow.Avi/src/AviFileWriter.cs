using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media.DirectShow.Avi
{
    /// <summary>
    /// Writes the RIFF tag with its size, then only the LIST tags with zero sizes; list contents
    /// are not written.
    /// </summary>
    public class AviFileWriter
    {


        private BinaryWriter writer;

        public AviFileWriter(BinaryWriter writer)
        {
            this.writer = writer;
        }

        public void Write(AviFile file)
        {
            long start = writer.BaseStream.Position;
            writer.Write((int)(FourCC)"RIFF");
            // The size is filled in once the lists are written.
            writer.Write(0);
            writer.Write((int)(FourCC)"AVI");
            this.WriteLists(file.Lists);
            long end = writer.BaseStream.Position;
            writer.Seek((int)start + 4, SeekOrigin.Begin);
            writer.Write((int)(end - start - 8));
            writer.Seek((int)end, SeekOrigin.Begin);
        }

        private void WriteLists(IList<AviList> list)
        {
            foreach (var l in list)
            {
                writer.Write((int)(FourCC)"LIST");
                writer.Write(0);
            }
        }
    }
}
