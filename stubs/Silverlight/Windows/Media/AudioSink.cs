// Stand-in for Silverlight's System.Windows.Media.AudioSink: receives what the audio device of the
// capture source it is attached to captures (see CaptureSource).
namespace System.Windows.Media
{
    public abstract class AudioSink
    {
        CaptureSource _captureSource;

        /// <summary>
        /// Attaches the sink to a capture source, detaching it from the one before.
        /// </summary>
        public CaptureSource CaptureSource
        {
            get { return _captureSource; }
            set
            {
                if (_captureSource != null)
                    lock (_captureSource.Sinks)
                        _captureSource.Sinks.Remove(this);
                _captureSource = value;
                if (value != null)
                    lock (value.Sinks)
                        value.Sinks.Add(this);
            }
        }

        protected internal abstract void OnCaptureStarted();

        protected internal abstract void OnCaptureStopped();

        protected internal abstract void OnFormatChange(AudioFormat audioFormat);

        protected internal abstract void OnSamples(long sampleTimeInHundredNanoseconds, long sampleDurationInHundredNanoseconds, byte[] sampleData);
    }
}
