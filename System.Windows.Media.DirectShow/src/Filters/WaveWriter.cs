using System.Windows.Media.DirectShow.Pins;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Turns the PCM it receives into a WAV file stream for a file sink: a 44-byte RIFF/WAVE header
    /// with the input's format, then the data. The header is sent again with its final sizes, at
    /// position 0, at end of stream or when the filter stops.
    /// </summary>
    public class WaveWriter : BaseFilter
    {
        public WaveWriter()
        {
            OutputPin = new WaveWriterOutputPin(this);
            Pins.Add(new WaveWriterInputPin(this));
            Pins.Add(OutputPin);
        }

        #region IFilter Members

        public override string Name
        {
            get { return "Wave writer"; }
        }

        #endregion

        internal WaveWriterOutputPin OutputPin { get; private set; }
    }
}
