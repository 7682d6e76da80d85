using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.DirectShow;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Does the host's part: runs graph code on the stand-in's UI thread and makes media files.
    /// </summary>
    static class Host
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        public static void OnUI(Action action)
        {
            Exception error = null;
            var done = new ManualResetEvent(false);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            Assert.True(done.WaitOne(Timeout), "UI thread did not answer");
            if (error != null)
                throw new Exception("On the UI thread: " + error.Message, error);
        }

        public static T OnUI<T>(Func<T> func)
        {
            T result = default(T);
            OnUI(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// A WAV file: RIFF header, 16-byte PCM fmt chunk, data chunk.
        /// </summary>
        public static byte[] Wav(short channels, int rate, short bits, byte[] data)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((int)(FourCC)"RIFF"); w.Write(36 + data.Length); w.Write((int)(FourCC)"WAVE");
            w.Write((int)(FourCC)"fmt "); w.Write(16);
            w.Write((short)1); w.Write(channels); w.Write(rate);
            w.Write(rate * channels * bits / 8); w.Write((short)(channels * bits / 8)); w.Write(bits);
            w.Write((int)(FourCC)"data"); w.Write(data.Length); w.Write(data);
            return stream.ToArray();
        }

        /// <summary>
        /// 16-bit PCM of a sine tone, the same in every channel.
        /// </summary>
        public static byte[] Tone(double frequency, int rate, short channels, double seconds)
        {
            int frames = (int)(rate * seconds);
            var data = new byte[frames * channels * 2];
            for (int i = 0; i < frames; i++)
            {
                short v = (short)(Math.Sin(2 * Math.PI * frequency * i / rate) * 16000);
                for (int c = 0; c < channels; c++)
                    BitConverter.GetBytes(v).CopyTo(data, (i * channels + c) * 2);
            }
            return data;
        }

        /// <summary>
        /// Writes a file of a unique name in the current directory and returns that name.
        /// </summary>
        public static string WriteFile(string extension, byte[] bytes)
        {
            string name = Guid.NewGuid().ToString("N") + extension;
            File.WriteAllBytes(Path.Combine(Directory.GetCurrentDirectory(), name), bytes);
            return name;
        }
    }

    /// <summary>
    /// Records the media events a graph raises.
    /// </summary>
    class GraphEvents
    {
        readonly List<MediaEventArgs> events = new List<MediaEventArgs>();

        public GraphEvents(FilterGraph graph)
        {
            graph.MediaEvent += (s, e) =>
            {
                lock (events)
                {
                    events.Add(e);
                    Monitor.PulseAll(events);
                }
            };
        }

        public List<MediaNotification> Notifications
        {
            get { lock (events) return events.ConvertAll(e => e.Notification); }
        }

        /// <summary>
        /// Waits for the count-th event of that kind and returns it.
        /// </summary>
        public MediaEventArgs WaitFor(MediaNotification notification, int count = 1)
        {
            DateTime end = DateTime.Now + Host.Timeout;
            lock (events)
            {
                while (true)
                {
                    var found = events.FindAll(e => e.Notification == notification);
                    if (found.Count >= count)
                        return found[count - 1];
                    TimeSpan left = end - DateTime.Now;
                    Assert.True(left > TimeSpan.Zero, "No " + notification + " event; had: " + string.Join(", ", events.ConvertAll(e => e.Notification)));
                    Monitor.Wait(events, left);
                }
            }
        }
    }
}
