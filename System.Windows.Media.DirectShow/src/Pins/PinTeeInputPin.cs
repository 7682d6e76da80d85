using System.Collections.Generic;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Pins
{
    /// <summary>
    /// Input pin of the tee: takes any media type and hands each sample, with that type, and the
    /// end of stream to every connected output.
    /// </summary>
    public class PinTeeInputPin : BaseInputPin
    {
        public PinTeeInputPin(PinTee filter)
            : base(filter)
        {
        }

        public override string Name
        {
            get { return "Input"; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return new AMMediaType[0]; }
        }

        public override bool QueryAccept(AMMediaType mediaType)
        {
            return true;
        }

        public override void Receive(IMediaSample sample)
        {
            sample.MediaType = ConnectedMediaType;
            Filter.Pins.ExecuteAction<PinTeeOutputPin>(p => p.DeliverAsync(sample));
        }

        public override void EndOfStream()
        {
            Filter.Pins.ExecuteAction<PinTeeOutputPin>(p => p.DeliverEndOfStream());
        }
    }
}
