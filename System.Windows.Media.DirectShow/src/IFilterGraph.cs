using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows.Media.DirectShow
{
    public interface IFilterGraph
    {
        IFiltersDictionary Filters { get; }
        Dispatcher Dispatcher { get; }
        void AddFilter(string name, IBaseFilter filter);
        void RemoveFilter(IBaseFilter filter);
        void ConnectDirect(IPin pinOut, IPin pinIn, AMMediaType mediaType);
        void Disconnect(IPin pin);
        void SetDefaultSyncSource();
    }

    public interface IMediaControl
    {
        FilterState State { get; }
        void RunAsync();
        void StopAsync();
        void PauseAsync();
    }

    public interface IMediaEvent
    {
        event EventHandler<MediaEventArgs> MediaEvent;
        void NotifyEvent(MediaEventArgs e);
    }

    public interface IMediaPosition
    {
        TimeSpan Duration { get; }
        TimeSpan CurrentPosition { get; set; }
        bool CanSeekForward { get; }
        bool CanSeekBackward { get; }
    }

    public interface IBasicAudio
    {
        double Balance { get; set; }
        double Volume { get; set; }
    }

    public interface IBasicVideo
    {
        Size VideoSize { get; }
    }

    /// <summary>
    /// A clock: GetTime is its current time, AdviseTime calls back once that time is reached.
    /// </summary>
    public interface IReferenceClock
    {
        TimeSpan GetTime();
        void AdviseTime(TimeSpan time, TimerCallback callback, object state);
    }

    public interface IUriSourceFilter
    {
        event AsyncCompletedEventHandler LoadCompleted;
        void LoadAsync(Uri uri);
    }

    public interface IStreamSourceFilter
    {
        event AsyncCompletedEventHandler LoadCompleted;
        void LoadAsync(Stream stream);
    }

    public interface IFileSinkFilter
    {
        Stream FileStream { get; set; }
    }

    /// <summary>
    /// A filter that shows something on the page.
    /// </summary>
    public interface IUIElement
    {
        UIElement UIElement { get; }
    }

    /// <summary>
    /// A format block of a media type, written as codec data with ToCodecDataString.
    /// </summary>
    public interface IMediaTypeFormat
    {
    }
}
