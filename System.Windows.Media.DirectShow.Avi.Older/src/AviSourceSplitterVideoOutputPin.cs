/*
 * Provides the video output pin of the AVI splitter, offering exactly one media type, the one
 * given at construction. On connection it keeps the negotiated format as a BitmapInfoHeader, and
 * it stamps each outgoing sample with its media type before delivery.
 */
using System.Collections.Generic;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Avi
{
    class AviSourceSplitterVideoOutputPin : BaseOutputPin
    {
        private AMMediaType[] _mediaTypes;
        private BitmapInfoHeader format;
         
        public AviSourceSplitterVideoOutputPin(AviSourceSplitter filter, AMMediaType mediaType)
            : base(filter)
        {
            // Wraps the single type in an array so MediaTypes can return it as a sequence, and
            // DeliverAsync can read it at index zero.
            _mediaTypes = new[] { mediaType };
        }

        protected override void Connect(IPin receivePin, AMMediaType mediaType)
        {
            base.Connect(receivePin, mediaType);
            // The explicit cast throws InvalidCastException if the connected format is some other
            // type.
            format = (BitmapInfoHeader)ConnectedMediaType.Format;
        }

        protected internal override void DeliverAsync(IMediaSample sample)
        {
            // Overwrites any media type the sample already carried, so downstream filters always
            // see the pin's own type.
            sample.MediaType = _mediaTypes[0];
            base.DeliverAsync(sample);
        }

        public override IEnumerable<AMMediaType> MediaTypes { get { return _mediaTypes; } }

        public override string Name { get { return "Video output"; } }
    }
}
