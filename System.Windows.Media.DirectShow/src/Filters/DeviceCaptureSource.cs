using System.ComponentModel;
using System.Windows.Media.DirectShow.Pins;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Live audio source: captures from the audio device of a CaptureSource while running and
    /// delivers each captured PCM buffer, with its time stamps, as one sample.
    /// </summary>
    public class DeviceCaptureSource : BaseFilter
    {
        CaptureOutputPin _outputPin;
        Sink sink;

        public DeviceCaptureSource()
        {
            sink = new Sink(this);
        }

        public override string Name
        {
            get { return "Device Capture Source"; }
        }

        public event AsyncCompletedEventHandler LoadCompleted;

        /// <summary>
        /// Attaches to the capture source and replaces the output pin with one of its audio
        /// device's format. LoadCompleted is posted to the calling thread's context, as
        /// MediaSourceAsync does.
        /// </summary>
        public void LoadAsync(CaptureSource captureSource)
        {
            if (State != FilterState.Stopped)
                throw new InvalidOperationException("Filter is currently running");

            AudioFormat device = captureSource.AudioCaptureDevice.DesiredFormat;
            AMMediaType mediaType = WaveFormatExtensible.PcmMediaType((short)device.Channels, device.SamplesPerSecond, (short)device.BitsPerSample);

            if (_outputPin != null)
                Pins.Remove(_outputPin);
            // A device buffer holds at most a second.
            _outputPin = new CaptureOutputPin(this, "Capture output", mediaType) { BufferSize = ((WaveFormatExtensible)mediaType.Format).AverageBytesPerSecond };
            Pins.Add(_outputPin);
            sink.CaptureSource = captureSource;

            AsyncOperation loadOperation = AsyncOperationManager.CreateOperation(null);
            loadOperation.PostOperationCompleted(
                (s) =>
                {
                    if (LoadCompleted != null)
                        LoadCompleted(this, new AsyncCompletedEventArgs(null, false, null));
                }, null);
        }

        /// <summary>
        /// This filter requires a capture source to run. The capture source is a UI object, so
        /// it starts and stops on the UI thread.
        /// </summary>
        protected override void RunInternal(TimeSpan start)
        {
            if (sink.CaptureSource == null)
                throw new InvalidOperationException("No capture source loaded for this filter");

            base.RunInternal(start);
            Graph.Dispatcher.Invoke(sink.CaptureSource.Start);
        }

        protected override void PauseInternal()
        {
            Graph.Dispatcher.Invoke(sink.CaptureSource.Stop);
            base.PauseInternal();
        }

        /// <summary>
        /// The allocator is decommitted first, so a capture waiting for a buffer gives up, and
        /// nothing is delivered once the capture source has stopped.
        /// </summary>
        protected override void StopInternal()
        {
            base.StopInternal();
            if (sink.CaptureSource != null)
                Graph.Dispatcher.Invoke(sink.CaptureSource.Stop);
        }

        /// <summary>
        /// Passes what the capture source captures to the output pin.
        /// </summary>
        class Sink : AudioSink
        {
            DeviceCaptureSource filter;

            public Sink(DeviceCaptureSource filter)
            {
                this.filter = filter;
            }

            protected override void OnCaptureStarted()
            {
            }

            protected override void OnCaptureStopped()
            {
            }

            /// <summary>
            /// The pin's format is the device's, taken at load.
            /// </summary>
            protected override void OnFormatChange(AudioFormat audioFormat)
            {
            }

            protected override void OnSamples(long sampleTimeInHundredNanoseconds, long sampleDurationInHundredNanoseconds, byte[] sampleData)
            {
                filter._outputPin.Deliver(sampleData, sampleData.Length,
                    TimeSpan.FromTicks(sampleTimeInHundredNanoseconds),
                    TimeSpan.FromTicks(sampleTimeInHundredNanoseconds + sampleDurationInHundredNanoseconds));
            }
        }
    }
}
