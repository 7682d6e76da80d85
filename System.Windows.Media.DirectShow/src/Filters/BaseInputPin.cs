namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Input pin that receives the samples an output pin pushes. It has no allocator or
    /// requirements of its own unless a subclass gives them.
    /// </summary>
    public abstract class BaseInputPin : BasePin, IMemInputPin
    {
        public BaseInputPin(IBaseFilter filter) : base(filter)
        {
        }

        public override PinDirection Direction
        {
            get { return PinDirection.Input; }
        }

        public abstract void Receive(IMediaSample sample);

        public virtual IMemAllocator GetAllocator()
        {
            return null;
        }

        public virtual AllocatorProperties GetAllocatorRequirements()
        {
            return null;
        }

        public virtual void NotifyAllocator(IMemAllocator allocator, bool readOnly)
        {
            this.Allocator = allocator;
        }

        /// <summary>
        /// Input pins never start connections.
        /// </summary>
        protected override void Connect(IPin receivePin, AMMediaType mediaType)
        {
            throw new InvalidOperationException("Cannot call this method. This is an input pin");
        }

        protected override void ReceiveConnection(IPin connector, AMMediaType mediaType)
        {
            if (this.ConnectedPin != null)
                throw new InvalidOperationException("Pin already connected");
            if (!QueryAccept(mediaType))
                throw new InvalidDirectShowMediaTypeException("Media type not accepted by " + Name);

            this.ConnectedPin = connector;
            this.ConnectedMediaType = mediaType;
        }

        /// <summary>
        /// Only allowed while the owning filter is stopped.
        /// </summary>
        protected override void Disconnect()
        {
            if (this.Filter.State != FilterState.Stopped)
                throw new InvalidOperationException("Cannot disconnect while filter is running");

            this.ConnectedPin = null;
            this.ConnectedMediaType = null;
            this.Allocator = null;
        }

        /// <summary>
        /// Reports that this pin's stream is complete to the graph.
        /// </summary>
        protected void NotifyCompleted()
        {
            IMediaEvent mediaEvent = Filter.Graph as IMediaEvent;
            if (mediaEvent != null)
                mediaEvent.NotifyEvent(new MediaEventArgs(Filter, MediaNotification.Completed));
        }
    }
}
