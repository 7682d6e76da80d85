/*
 * Pairs a name with a value of any type; ToString returns the name.
 */
namespace System.Windows.Media.DirectShow.Avi
{
    public class AviChunk
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
