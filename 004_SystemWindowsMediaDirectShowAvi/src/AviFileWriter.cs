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
            writer.Write((int)(FourCC)"RIFF");
            writer.Write(0);
            writer.Write((int)(FourCC)"AVI");
            WriteLists(file.Lists);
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
