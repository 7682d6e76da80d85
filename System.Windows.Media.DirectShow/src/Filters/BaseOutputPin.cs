/*
 * Pushes samples to a connected input pin through a buffered stream. Connect records the peer and
 * media type and lets the peer accept or refuse it. If no allocator is set yet, it then picks one
 * using the peer's requirements and creates the BufferedOutputStream over it. Incoming samples or
 * stream ranges are appended under a lock on the pin and drained into samples, which DeliverAsync
 * passes to the peer's IMemInputPin.Receive. Run commits the allocator and Inactive decommits it,
 * but only when this pin chose it.
 */
using System.IO;
using System.Linq;
using System.Windows.Media.DirectShow.MediaTypes;

namespace System.Windows.Media.DirectShow.Filters
{
    public abstract class BaseOutputPin : BasePin
    {
        #region private members
        /// <summary>
        /// Stays null until DecideBufferSize runs during Connect.
        /// </summary>
        BufferedOutputStream _buffer;
        /// <summary>
        /// True only when Connect chose the allocator, which makes this pin the one that commits
        /// and decommits it.
        /// </summary>
        bool allocatorDecided;
        #endregion
        public BaseOutputPin(IBaseFilter filter) : base (filter)
        {

        }

        public override PinDirection Direction
        {
            get { return PinDirection.Output; }
        }

        protected BufferedOutputStream Buffer
        {
            get { return _buffer; }
        }

        

        protected internal virtual IMediaSample GetDeliveryBuffer(TimeSpan startTime, TimeSpan endTime)
        {
            return this.Allocator.GetBuffer(startTime, endTime);
        }

        protected internal virtual void DeliverAsync(IMediaSample sample)
        {
            // With no connected pin the sample is dropped without error.
            if (ConnectedPin != null)
            {
                IMemInputPin memInput = ConnectedPin as IMemInputPin;
                if (memInput == null)
                    throw new InvalidOperationException(
                        "The connected input pin does not support push data mode");

                memInput.Receive(sample);
            }
        }

        public virtual void ProcessSample(IMediaSample sample)
        {
            // An unconnected pin discards input before touching the buffer.
            if (this.ConnectedPin == null)
                return;

            BufferSample(sample);
            DeliverBuffer(false);
        }

        public virtual void ProcessStream(Stream stream, long offset, int length)
        {
            if (this.ConnectedPin == null)
                return;

            lock (this)
            {
                this.Buffer.AppendStream(stream, offset, length);
            }
            DeliverBuffer(false);
        }

        /// <summary>
        /// Uses the same lock as BufferSample and ProcessStream, so appends and draining never
        /// interleave. Returns early until an allocator has created the buffer.
        /// </summary>
        protected virtual void DeliverBuffer(bool flush)
        {
            lock (this)
            {
                if (this.Buffer == null)
                    return;

                // Normal delivery stops once HasEnoughtData is false, keeping partial data for
                // later; a flush also drains the remainder until Length is 0.
                while ((flush && this.Buffer.Length > 0) || this.Buffer.HasEnoughtData)
                {
                    IMediaSample sample = this.Buffer.GetSample(TimeSpan.Zero, TimeSpan.Zero);

                    // A null sample ends the loop, since the condition alone could keep it
                    // spinning.
                    if (sample == null)
                        break;

                    DeliverReferenced(sample);
                }
            }
        }

        protected void DeliverReferenced(IMediaSample sample)
        {
            // The extra reference keeps the sample alive while the peer handles it, and finally
            // releases it even when Receive throws.
            sample.AddRef();
            try
            {
                DeliverAsync(sample);
            }
            finally
            {
                sample.Release();
            }
        }

        protected virtual void BufferSample(IMediaSample sample)
        {
            lock (this)
            {
                this.Buffer.AppendSample(sample, 0);
            }
        }

        public virtual void Flush()
        {
            // Passing true drains leftover bytes that would not fill a normal sample.
            DeliverBuffer(true); //flush the buffer
        }

        public virtual void DeliverEndOfStream()
        {
            if (ConnectedPin != null)
                ConnectedPin.EndOfStream();
        }

        protected virtual void QueryToConnectedPinNewMediaType(AMMediaType mediaType)
        {
            // Passes when nothing is connected; otherwise a refusal of the type throws.
            if ((ConnectedPin != null) && (!ConnectedPin.QueryAccept(mediaType)))
                throw new ArgumentException("Input pin has refused sample media type", "mediaType");
        }

        protected override void ReceiveConnection(IPin connector, AMMediaType mediaType)
        {
            throw new InvalidOperationException("Cannot call this method. This is an output pin");
        }

        protected override void Connect(IPin receivePin, AMMediaType mediaType)
        {
            if (this.ConnectedPin != null)
                throw new InvalidOperationException("Pin already connected");

            //set the connected pin
            this.ConnectedPin = receivePin;

            if (mediaType == null)
            {
                //choose the first valid mediaType
                mediaType = this.MediaTypes.First();
            }
            this.ConnectedMediaType = mediaType;

            // A refusal by the input pin leaves this pin unconnected again.
            try
            {
                //notify the receive connection
                this.ConnectedPin.ReceiveConnection(this, mediaType);

                QueryToConnectedPinNewMediaType(mediaType);
            }
            catch
            {
                this.ConnectedPin = null;
                this.ConnectedMediaType = null;
                throw;
            }

            //use the connected pin allocator (if any), else create a new one
            if (Allocator == null)
            {
                this.Allocator = DecideAllocator(receivePin as IMemInputPin);
                allocatorDecided = true;
            }
        }

        protected virtual IMemAllocator InitAllocator()
        {
            return new MemAllocator(); //use the default direct show implementation
        }

        protected virtual void DecideBufferSize(IMemAllocator allocator, AllocatorProperties ap)
        {
            allocator.Properties = ap;
            _buffer = new BufferedOutputStream(allocator);
        }

        protected virtual IMemAllocator DecideAllocator(IMemInputPin inputPin)
        {
            AllocatorProperties ap = null;
            IMemAllocator allocator = null;

            if (inputPin != null)
            {
                // ap stays null when there is no IMemInputPin, and a null allocator is replaced by
                // InitAllocator below.
                ap = inputPin.GetAllocatorRequirements();
                allocator = inputPin.GetAllocator();
            }

            if (allocator == null)
                allocator = InitAllocator();

            // Creates the buffer before the peer is told of the allocator.
            DecideBufferSize(allocator, ap);

            if (inputPin != null)
                inputPin.NotifyAllocator(allocator, false);

            //default allocator
            return allocator;
        }

        protected override void Disconnect()
        {
            // Disconnect is refused unless the owning filter is Stopped.
            if (this.Filter.State != FilterState.Stopped)
                throw new InvalidOperationException("Cannot disconnect while filter is running");

            this.ConnectedPin = null;
            this.ConnectedMediaType = null;
        }

        public override void Run(TimeSpan start)
        {
            // Commits the allocator and resets the buffer before base.Run, so each run starts from
            // a reset buffer.
            if (allocatorDecided)
                Allocator.Commit();

            if (Buffer != null)
                Buffer.Reset();

            base.Run(start);
        }

        //offload the data active in the allocator
        public override void Inactive()
        {
            // Decommit follows base.Inactive.
            base.Inactive();

            if (allocatorDecided)
                Allocator.Decommit();
        }
    }
}
