/*
 * Carries the sample produced by an asynchronous reader request; the base is always given no error
 * and no cancellation.
 */
using System.ComponentModel;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Provides data for the readers getsampleAsync event. 
    /// </summary>
    public class ReaderAsyncCompletedEventArgs : AsyncCompletedEventArgs
    {
        IMediaSample _sample;
        internal ReaderAsyncCompletedEventArgs(IMediaSample sample, object userState)
            : base(null, false, userState)
        {
            _sample = sample;
        }

        public IMediaSample Sample
        {
            get
            {
                return _sample;
            }
        }
    }
}
