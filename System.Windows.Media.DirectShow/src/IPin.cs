/*
 * Pin contracts: IPin connects pins and lists the media types they offer, IMemInputPin takes
 * pushed samples, and IMemAllocator supplies the buffers those samples travel in.
 */
using System;
using System.Collections.Generic;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Inputs sort before outputs.
    /// </summary>
    public enum PinDirection
    {
        Input,
        Output
    }

    public interface IPin
    {
        string Name { get; }
        PinDirection Direction { get; }
        IBaseFilter Filter { get; }
        IEnumerable<AMMediaType> MediaTypes { get; }
        IPin ConnectedPin { get; }
        AMMediaType ConnectedMediaType { get; }
        void Connect(IPin receivePin, AMMediaType mediaType);
        void ReceiveConnection(IPin connector, AMMediaType mediaType);
        void Disconnect();
        /// <summary>
        /// ConnectFilters asks this of each input pin of the destination to pick the one an output
        /// pin's media type is connected to.
        /// </summary>
        bool QueryAccept(AMMediaType mediaType);
        void EndOfStream();
    }

    /// <summary>
    /// An input pin that takes data pushed to it.
    /// </summary>
    public interface IMemInputPin
    {
        void Receive(IMediaSample sample);
        IMemAllocator GetAllocator();
        AllocatorProperties GetAllocatorRequirements();
        void NotifyAllocator(IMemAllocator allocator, bool readOnly);
    }

    public interface IMemAllocator
    {
        AllocatorProperties Properties { get; set; }
        /// <summary>
        /// MemAllocator blocks here while committed and all of its buffers are out, and returns
        /// null once decommitted.
        /// </summary>
        IMediaSample GetBuffer(TimeSpan startTime, TimeSpan endTime);
        void Commit();
        void Decommit();
    }
}
