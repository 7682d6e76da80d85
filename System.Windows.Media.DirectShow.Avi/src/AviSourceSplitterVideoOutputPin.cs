/*
 * Output pin for one video stream, plus the stream header type that the parser fills from strh
 * chunks. The pin offers only the media type the splitter built, keeps the connected format as a
 * bitmap header, and tags each sample with its type before passing it on.
 */
using System.Collections.Generic;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Avi
{
    class AviSourceSplitterVideoOutputPin : BaseOutputPin
    {
        private AMMediaType[] _mediaTypes;
        BitmapInfoHeader format;
        public AviSourceSplitterVideoOutputPin(AviSourceSplitter filter, AMMediaType mediaType)
            : base(filter)
        {
            _mediaTypes = new[] { mediaType };
        }

        protected override void Connect(IPin receivePin, AMMediaType mediaType)
        {
            base.Connect(receivePin, mediaType);

             // The cast throws InvalidCastException when the connected format is not a
             // BitmapInfoHeader.
             format = (BitmapInfoHeader)ConnectedMediaType.Format;
        }

        protected internal override void DeliverAsync(IMediaSample sample)
        {
            // Samples get the pin's own type even when the connected type differs.
            sample.MediaType = _mediaTypes[0];
            base.DeliverAsync(sample);
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return _mediaTypes; }
        }

        public override string Name
        {
            get { return "Video output"; }
        }
    }

    /// <summary>
    /// Filled from a strh chunk by FillType; the splitter reads Type (vids or auds) to pick the pin
    /// kind, Handler to choose the subtype, and SampleSize for the media type.
    /// </summary>
    public class AviStreamHeader
    {
        public int HeaderSize { get; set; }
        public FourCC Type { get; set; }
        public FourCC Handler { get; set; }
        public int Flags { get; set; }
        public int Priority { get; set; }
        public int InitialFrames { get; set; }
        public int Scale { get; set; }
        public int Rate { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public int SuggestedBufferSize { get; set; }
        public int Quality { get; set; }
        public int SampleSize { get; set; }
        public ushort Left { get; set; }
        public ushort Top { get; set; }
        public ushort Right { get; set; }
        public ushort Bottom { get; set; }
    }
}
