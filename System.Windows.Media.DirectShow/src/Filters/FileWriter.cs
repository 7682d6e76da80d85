/*
 * Sink filter whose single input pin holds the FileStream; the filter's FileStream property reads
 * it from that pin and sets it there.
 */
using System.IO;
using System.Windows.Media.DirectShow.Pins;

namespace System.Windows.Media.DirectShow.Filters
{
    public class FileWriter : BaseFilter, IFileSinkFilter
    {
        FileWriterInputPin inputPin;

        public FileWriter()
        {
            // The pin is kept in a field so FileStream can reach it.
            this.Pins.Add((inputPin = new FileWriterInputPin(this)));
        }

        #region IFilter Members

        public override string Name
        {
            get { return "File writer"; }
        }

        #endregion

        #region IFileSinkFilter Members

        public Stream FileStream
        {
            get { return inputPin.FileStream; }
            set { inputPin.FileStream = value; }
        }

        #endregion
    }
}
