/*
 * Defines the graph's exception types: a common base, a filter error that keeps the failing
 * IBaseFilter, and the error BaseInputPin.ReceiveConnection throws when QueryAccept rejects a
 * media type.
 */
using System;

namespace System.Windows.Media.DirectShow
{
    public class DirectShowException : Exception
    {
        public DirectShowException(string message)
            : base(message)
        {
        }

        public DirectShowException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// An error raised by a filter; Filter tells which.
    /// </summary>
    public class DirectShowFilterException : DirectShowException
    {
        IBaseFilter _filter;

        public DirectShowFilterException(string message, IBaseFilter filter, Exception inner)
            : base(message, inner)
        {
            // Stored without a null check, so Filter can return null.
            _filter = filter;
        }

        public IBaseFilter Filter
        {
            get { return _filter; }
        }
    }

    public class InvalidDirectShowMediaTypeException : DirectShowException
    {
        public InvalidDirectShowMediaTypeException(string message)
            : base(message)
        {
        }
    }
}
