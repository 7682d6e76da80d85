using System.Collections.Generic;
using System.IO;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Pins
{
    /// <summary>
    /// Input pin of the file writer: takes any media type and writes the data it receives to
    /// FileStream; end of stream completes the filter.
    /// </summary>
    public class FileWriterInputPin : BaseInputPin
    {
        public FileWriterInputPin(FileWriter filter)
            : base(filter)
        {
        }

        public Stream FileStream { get; set; }

        public override string Name
        {
            get { return "File input"; }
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
            // Written at the sample's media time (a byte position), so a writer can rewrite its
            // header.
            if (FileStream.Position != sample.StartMediaTime)
                FileStream.Seek(sample.StartMediaTime, SeekOrigin.Begin);
            FileStream.Write(sample.Data, 0, (int)sample.Length);
        }

        public override void EndOfStream()
        {
            FileStream.Flush();
            NotifyCompleted();
        }
    }
}
