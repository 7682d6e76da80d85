using System.Collections.Generic;
using System.IO;
using Format = System.Windows.Media.DirectShow.FourCC;

namespace System.Windows.Media.DirectShow.Avi
{
    /// <summary>
    /// Writes only the RIFF and LIST tags with zero sizes; list contents are not written.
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
            writer.Write((int)(Format)"RIFF");
            // The size is left as zero and is not filled in later.
            writer.Write(0);
            writer.Write((int)(Format)"AVI");
            this.WriteLists(file.Lists);
        }

        private void WriteLists(IList<AviList> list)
        {
            foreach (var l in list)
            {
                writer.Write((int)(Format)"LIST");
                writer.Write(0);
            }
        }
    }
}
