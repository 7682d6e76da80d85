// Stand-in for Silverlight's System.Windows.Media.CaptureSource: captures from its devices while
// started. The plug-in's microphone does not exist here: once started, the sinks attached get the
// audio device's format and then a silent PCM buffer every 100 ms, on a capture thread, until Stop.
// No video is captured.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Media
{
    public class CaptureSource
    {
        static readonly TimeSpan BufferDuration = TimeSpan.FromMilliseconds(100);
        internal readonly List<AudioSink> Sinks = new List<AudioSink>();
        Thread thread;
        ManualResetEvent stopping;

        public AudioCaptureDevice AudioCaptureDevice { get; set; }

        public void Start()
        {
            if (thread != null)
                throw new InvalidOperationException("Capture already started");
            stopping = new ManualResetEvent(false);
            thread = new Thread(Capture);
            thread.IsBackground = true;
            thread.Name = "Capture thread";
            thread.Start(stopping);
        }

        /// <summary>
        /// Once it returns, the sinks get nothing more.
        /// </summary>
        public void Stop()
        {
            if (thread == null)
                return;
            stopping.Set();
            if (thread != Thread.CurrentThread)
                thread.Join();
            thread = null;
        }

        void Capture(object state)
        {
            ManualResetEvent stop = (ManualResetEvent)state;
            AudioFormat format = AudioCaptureDevice.DesiredFormat;
            int size = (int)(format.SamplesPerSecond * BufferDuration.Ticks / TimeSpan.TicksPerSecond) * format.Channels * format.BitsPerSample / 8;
            AudioSink[] sinks;
            lock (Sinks)
                sinks = Sinks.ToArray();

            foreach (AudioSink sink in sinks)
            {
                sink.OnCaptureStarted();
                sink.OnFormatChange(format);
            }
            Stopwatch clock = Stopwatch.StartNew();
            // Each buffer goes out once its duration has passed.
            for (long time = BufferDuration.Ticks; !stop.WaitOne(TimeSpan.FromTicks(Math.Max(0, time - clock.Elapsed.Ticks))); time += BufferDuration.Ticks)
            {
                foreach (AudioSink sink in sinks)
                    sink.OnSamples(time - BufferDuration.Ticks, BufferDuration.Ticks, new byte[size]);
            }
            foreach (AudioSink sink in sinks)
                sink.OnCaptureStopped();
        }
    }
}
