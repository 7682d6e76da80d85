using System.Collections.Generic;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Pins
{
    /// <summary>
    /// Output pin of the WAV writer: the bytes of the WAV file, for a file sink.
    /// </summary>
    public class WaveWriterOutputPin : BaseOutputPin
    {
        /// <summary>
        /// A byte stream: no major type or subtype.
        /// </summary>
        AMMediaType[] _mediaTypes = new[] { new AMMediaType() };

        public WaveWriterOutputPin(WaveWriter filter)
            : base(filter)
        {
        }

        public override string Name
        {
            get { return "Wave writer output"; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return _mediaTypes; }
        }

        /// <summary>
        /// Delivers data in a sample of its own whose media time is position, so the file sink
        /// writes it there; what is buffered is delivered first.
        /// </summary>
        internal void DeliverAt(byte[] data, long position)
        {
            lock (this)
            {
                Flush();
                IMediaSample sample = ConnectedPin == null ? null : GetDeliveryBuffer(TimeSpan.Zero, TimeSpan.Zero);
                if (sample == null)
                    return;

                data.CopyTo(sample.Data, 0);
                sample.Length = data.Length;
                sample.StartMediaTime = position;
                sample.EndMediaTime = position + data.Length;
                DeliverReferenced(sample);
            }
        }
    }
}
