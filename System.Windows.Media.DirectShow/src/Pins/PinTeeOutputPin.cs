using System.Collections.Generic;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Pins
{
    /// <summary>
    /// Output pin of the tee: offers the input's media type once the input is connected, and
    /// passes on the input's samples themselves.
    /// </summary>
    public class PinTeeOutputPin : BaseOutputPin
    {
        PinTee _tee;
        string _name;

        public PinTeeOutputPin(PinTee filter, string name)
            : base(filter)
        {
            _tee = filter;
            _name = name;
        }

        public override string Name
        {
            get { return _name; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get
            {
                AMMediaType mediaType = _tee.InputPin.ConnectedMediaType;
                return mediaType == null ? new AMMediaType[0] : new[] { mediaType };
            }
        }

        /// <summary>
        /// A connection leaves a new free output.
        /// </summary>
        protected override void Connect(IPin receivePin, AMMediaType mediaType)
        {
            base.Connect(receivePin, mediaType);
            _tee.AddFreeOutput();
        }
    }
}
