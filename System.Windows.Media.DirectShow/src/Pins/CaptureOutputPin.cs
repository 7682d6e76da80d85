using System.Collections.Generic;
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Pins
{
    /// <summary>
    /// Output pin of the capture sources: delivers each captured buffer as one sample with its
    /// time stamps. Media times are byte positions from the start of the run.
    /// </summary>
    public class CaptureOutputPin : BaseOutputPin
    {
        string _name;
        AMMediaType[] _mediaTypes;
        long position;

        public CaptureOutputPin(IBaseFilter filter, string name, AMMediaType mediaType)
            : base(filter)
        {
            _name = name;
            _mediaTypes = new[] { mediaType };
        }

        public override string Name
        {
            get { return _name; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return _mediaTypes; }
        }

        /// <summary>
        /// The largest buffer captured: the allocator's buffers get this size at Run.
        /// </summary>
        public int BufferSize { get; set; }

        /// <summary>
        /// The buffers are sized before base.Run commits them, as the size may be known only
        /// after connecting.
        /// </summary>
        public override void Run(TimeSpan start)
        {
            if (Allocator != null && Allocator.Properties.BufferSize != BufferSize)
                Allocator.Properties = new AllocatorProperties() { BuffersCount = Allocator.Properties.BuffersCount, BufferSize = BufferSize };
            position = 0;
            base.Run(start);
        }

        /// <summary>
        /// Delivers the first length bytes of data (an array of a primitive type) as one sample.
        /// Nothing is delivered unconnected or once the allocator is decommitted.
        /// </summary>
        public void Deliver(Array data, int length, TimeSpan startTime, TimeSpan endTime)
        {
            if (ConnectedPin == null)
                return;

            IMediaSample sample = GetDeliveryBuffer(startTime, endTime);
            if (sample == null)
                return;

            length = Math.Min(length, sample.Data.Length);
            System.Buffer.BlockCopy(data, 0, sample.Data, 0, length);
            sample.Length = length;
            sample.StartMediaTime = position;
            sample.EndMediaTime = position += length;
            sample.MediaType = _mediaTypes[0];
            DeliverReferenced(sample);
        }
    }
}
