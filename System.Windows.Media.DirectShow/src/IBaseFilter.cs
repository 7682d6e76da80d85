using System;
using System.Collections.Generic;

namespace System.Windows.Media.DirectShow
{
    public enum FilterState
    {
        Stopped,
        Paused,
        Running
    }

    /// <summary>
    /// State changes of a filter or of a whole graph.
    /// </summary>
    public interface IMediaFilter
    {
        void Run(TimeSpan start);
        void Stop();
        void Pause();
        FilterState State { get; }
        IReferenceClock SyncSource { get; set; }
    }

    public interface IBaseFilter : IMediaFilter
    {
        string Name { get; }
        IPinsEnumerable Pins { get; }
        IFilterGraph Graph { get; }
    }

    /// <summary>
    /// Marks a filter that processes media; it has no members of its own.
    /// </summary>
    public interface IMediaObject
    {
    }

    public interface IPinsEnumerable : IEnumerable<IPin>
    {
    }

    public interface IFiltersDictionary : IEnumerable<IBaseFilter>
    {
    }
}
