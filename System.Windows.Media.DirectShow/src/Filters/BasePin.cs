using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Base pin definition. Connections are made through IPin, so that the graph drives them.
    /// </summary>
    public abstract class BasePin : IPin
    {
        IBaseFilter _filter;

        public BasePin(IBaseFilter filter)
        {
            _filter = filter;
        }

        public abstract string Name { get; }

        public abstract PinDirection Direction { get; }

        public abstract IEnumerable<AMMediaType> MediaTypes { get; }

        public IBaseFilter Filter
        {
            get { return _filter; }
        }

        public IPin ConnectedPin { get; protected set; }

        public AMMediaType ConnectedMediaType { get; protected set; }

        public IMemAllocator Allocator { get; protected set; }

        protected abstract void Connect(IPin receivePin, AMMediaType mediaType);

        protected abstract void ReceiveConnection(IPin connector, AMMediaType mediaType);

        protected abstract void Disconnect();

        /// <summary>
        /// Accepts a media type whose major type and subtype match one of MediaTypes.
        /// </summary>
        public virtual bool QueryAccept(AMMediaType mediaType)
        {
            return mediaType != null && MediaTypes.Any(t => t.MajorType == mediaType.MajorType && t.SubType == mediaType.SubType);
        }

        public virtual void EndOfStream()
        {
        }

        /// <summary>
        /// Called when the filter pauses, or resumes from pause.
        /// </summary>
        public virtual void Active()
        {
        }

        /// <summary>
        /// Called when the filter stops.
        /// </summary>
        public virtual void Inactive()
        {
        }

        /// <summary>
        /// Called when the filter runs from stopped.
        /// </summary>
        public virtual void Run(TimeSpan start)
        {
        }

        #region IPin Members

        void IPin.Connect(IPin receivePin, AMMediaType mediaType)
        {
            Connect(receivePin, mediaType);
        }

        void IPin.ReceiveConnection(IPin connector, AMMediaType mediaType)
        {
            ReceiveConnection(connector, mediaType);
        }

        void IPin.Disconnect()
        {
            Disconnect();
        }

        #endregion
    }
}
