/*
 * Carries graph notifications. MediaEventArgs pairs a notification with the filter that raised it.
 * ErrorEventArgs adds the exception and fixes the notification to Error. BaseFilter hands these to
 * an IMediaEvent graph when one of its steps fails.
 */
using System;

namespace System.Windows.Media.DirectShow
{
    public class MediaEventArgs : EventArgs
    {
        MediaNotification _notification;
        IBaseFilter _filter;

        public MediaEventArgs(IBaseFilter filter, MediaNotification notification)
        {
            // Only this constructor requires a filter; the single-argument one leaves Filter null.
            if (filter == null)
                throw new ArgumentNullException("filter");

            _filter = filter;
            _notification = notification;
        }

        public MediaEventArgs(MediaNotification mediaEvent)
        {
            _notification = mediaEvent;
        }

        public IBaseFilter Filter
        {
            get { return _filter; }
        }

        public MediaNotification Notification
        {
            get { return _notification; }
        }
    }

    public class ErrorEventArgs : MediaEventArgs
    {
        Exception _error;

        public ErrorEventArgs(Exception e)
            : base(MediaNotification.Error)
        {
            _error = e;
        }

        public ErrorEventArgs(IBaseFilter filter, Exception e)
            : base(filter, MediaNotification.Error)
        {
            _error = e;
        }

        public Exception Error
        {
            get { return _error; }
        }
    }
}
