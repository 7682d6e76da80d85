using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Interop;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// A MediaSourceFilter is a class that given a Uri loads from the uri and returns a raw
    /// stream included into it
    /// </summary>
    public class MediaSourceAsync : BaseFilter, IUriSourceFilter, IStreamSourceFilter
    {
        /// <summary>
        /// Holds the stream handed to OnStreamAvailable. Load disposes it before starting a new
        /// request.
        /// </summary>
        Uri _currentUri;
        WebRequest request;
        Stream _stream;
        /// <summary>
        /// Created on the calling thread, so LoadCompleted is posted back to that thread's
        /// synchronization context, for example the UI thread.
        /// </summary>
        AsyncOperation loadOperation;


        public MediaSourceAsync()
        {
        }



        public override string Name
        {
            get { return "Media Source Async"; }
        }

        public event AsyncCompletedEventHandler LoadCompleted;

        public Uri CurrentUri
        {
            get { return _currentUri; }
            private set { _currentUri = value; }
        }

        public Stream CurrentStream
        {
            get { return _stream; }
        }

        /// <summary>
        /// Load a media from a stream
        /// </summary>
        public void LoadAsync(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (State != FilterState.Stopped)
                throw new InvalidOperationException("Filter is currently running");

            _currentUri = null;
            _stream = stream;
            loadOperation = AsyncOperationManager.CreateOperation(null);

            ThreadPool.QueueUserWorkItem((s) =>
            {
                try
                {
                    OnStreamAvailable(_stream);
                    OnLoadCompleted(new AsyncCompletedEventArgs(null, false, null));
                }
                catch (Exception e)
                {
                    OnLoadCompleted(new AsyncCompletedEventArgs(e, false, null));
                }
            });
        }

        /// <summary>
        /// Load a media from an absolute or relative Uri
        /// </summary>
        public void LoadAsync(Uri uri)
        {
            if (State != FilterState.Stopped)
                throw new InvalidOperationException("Filter is currently running");

            CurrentUri = EnsureAbsolute(uri);
            loadOperation = AsyncOperationManager.CreateOperation(null);
            ThreadPool.QueueUserWorkItem((s) => Load());
        }

        /// <summary>
        /// Nothing is posted when no handler is attached at the time of the call.
        /// </summary>
        protected virtual void OnLoadCompleted(AsyncCompletedEventArgs e)
        {
            if (LoadCompleted != null)
                loadOperation.PostOperationCompleted(
                    (s) =>
                    {
                        LoadCompleted(this, e);
                    }, null);
        }

        private void Load()
        {
            if (_stream != null)
                _stream.Dispose();//cerrar el actual
            _stream = null;

            try
            {
                request = WebRequest.Create(CurrentUri);
                request.BeginGetResponse(OnGetResponse, null);
            }
            catch (Exception e)
            {
                // A request that cannot start ends the load with its error in LoadCompleted.
                OnLoadCompleted(new AsyncCompletedEventArgs(e, false, null));
            }
        }

        /// <summary>
        /// Runs on a request callback thread. OnStreamAvailable therefore executes off the UI
        /// thread.
        /// </summary>
        private void OnGetResponse(IAsyncResult ar)
        {
            try
            {
                WebResponse response = request.EndGetResponse(ar);
                _stream = response.GetResponseStream();
                OnStreamAvailable(_stream);
                OnLoadCompleted(new AsyncCompletedEventArgs(null, false, null));
            }
            catch (Exception e)
            {
                // With an IMediaEvent graph the error is reported as an event and LoadCompleted
                // then carries it too. Otherwise LoadCompleted alone carries it.
                if (this.Graph is IMediaEvent)
                    HandleException(e);

                OnLoadCompleted(new AsyncCompletedEventArgs(e, false, null));
            }
        }

        /// <summary>
        /// Return the the stream builded
        /// </summary>
        public Stream BaseStream
        {
            get { return _stream; }
        }

        /// <summary>
        /// Hook for subclasses. An exception thrown here becomes the error in LoadCompleted.
        /// </summary>
        protected virtual void OnStreamAvailable(Stream stream)
        {
        }

        private void HandleException(Exception e)
        {
            if (this.Graph is IMediaEvent)
            {
                ((IMediaEvent)this.Graph).NotifyEvent(new ErrorEventArgs(this, e));
            }
            else
            {
                throw new DirectShowFilterException(
                       "Error reading stream",
                       this,
                       e);
            }
        }

        private static Uri EnsureAbsolute(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                var host = new SilverlightHost();
                return new Uri(host.Source, uri);
            }

            return uri;
        }

        /// <summary>
        /// This filter requires a an uri or a stream to run
        /// </summary>
        protected override void RunInternal(TimeSpan start)
        {
            if (this.CurrentStream == null)
                throw new InvalidOperationException("No uri or stream loaded for this filter");

            base.RunInternal(start);
        }
    }
}
