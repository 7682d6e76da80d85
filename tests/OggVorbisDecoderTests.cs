/*
 * Runs the Ogg Vorbis decoder in a filter graph on the UI thread and checks its output against
 * what NVorbis reads from the same files. The constructor builds a graph of the decoder and a file
 * writer, and its LoadCompleted handler does the connecting and, unless run is cleared, starts the
 * graph. Add must therefore come before Load so that the handler sees the middle and sink filters.
 * Load blocks until LoadCompleted, and GraphEvents records the notifications that the tests wait
 * on.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.Ogg;
using System.Windows.Media.DirectShow.UI;
using NVorbis;
using Xunit;

namespace Tests
{
    public class OggVorbisDecoderTests
    {
        FilterGraph graph;
        GraphEvents events;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh decoder, graph
        /// and output stream.
        /// </summary>
        OggVorbisDecoder source = new OggVorbisDecoder();
        FileWriter writer;
        IBaseFilter middle, sink;
        MemoryStream output = new MemoryStream();
        AsyncCompletedEventArgs loaded;
        /// <summary>
        /// This is auto-reset, so each Load waits for its own LoadCompleted and not an earlier one.
        /// </summary>
        AutoResetEvent loadedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Cleared by a test that only inspects formats and must not start playback.
        /// </summary>
        bool run = true;

        /// <summary>
        /// The pages' graph, with a file writer as the sink unless another is added: connected in
        /// LoadCompleted, then run.
        /// </summary>
        public OggVorbisDecoderTests()
        {
            Host.OnUI(() =>
            {
                graph = new FilterGraph();
                events = new GraphEvents(graph);
                writer = new FileWriter() { FileStream = output };
                graph.AddFilter("source", source);
                graph.AddFilter("file", writer);
                source.LoadCompleted += (s, e) =>
                {
                    loaded = e;
                    // On error nothing is connected or run, but loadedEvent is still set so that
                    // Load does not hang.
                    if (e.Error == null)
                    {
                        // Through the middle filter when one was added.
                        graph.ConnectFilters(source, middle ?? sink ?? writer, false);
                        if (middle != null)
                            graph.ConnectFilters(middle, sink ?? writer, false);
                        if (run)
                            graph.RunAsync();
                    }
                    loadedEvent.Set();
                };
            });
        }

        void Load(string name)
        {
            Host.OnUI(() => source.LoadAsync(new Uri(name, UriKind.Relative)));
            Assert.True(loadedEvent.WaitOne(Host.Timeout));
        }

        /// <summary>
        /// Channels, rate and PCM byte length of the file, as the Ogg headers give them.
        /// </summary>
        static int[] Expected(string name)
        {
            // The byte count is samples per channel × channels × 2, because the decoder's output
            // is 16-bit. For example, 1000 stereo samples give 4000 bytes.
            using (var reader = new VorbisReader(name))
                return new[] { reader.Channels, reader.SampleRate, (int)reader.TotalSamples * reader.Channels * 2 };
        }

        /// <summary>
        /// Channels and rate of the single output pin's 16-bit PCM format.
        /// </summary>
        int[] Format()
        {
            AMMediaType type = source.Pins.Single().MediaTypes.Single();
            var f = (WaveFormatExtensible)type.Format;
            Assert.Equal(MediaSubTypes.PCM, type.SubType);
            // Block align and byte rate must follow from 16 bits. For 2 channels at 44100 Hz they
            // are 4 and 176400.
            Assert.Equal(new[] { 1, 16, f.Channels * 2, f.Channels * 2 * f.SamplesPerSec }, new[] { f.FormatTag, f.BitsPerSample, f.BlockAlign, f.AverageBytesPerSecond });
            return new[] { (int)f.Channels, f.SamplesPerSec };
        }

        /// <summary>
        /// OggPage's graph: the decoder, the visualization and the renderer.
        /// </summary>
        [Fact]
        public void OggLoadedByRelativeUriPlaysToItsEnd()
        {
            // The renderer replaces the file writer, and the visualization sits between it and the
            // decoder.
            Add(new AudioVisualization(new BarVisualization()), new VideoAudioRenderer());
            Load("test1.ogg");
            Assert.Null(loaded.Error);
            int[] expected = Expected("test1.ogg");
            Assert.Equal(expected.Take(2), Format());

            events.WaitFor(MediaNotification.Completed);
            // Exactly these two notifications, so no error or stop happened along the way.
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Completed }, events.Notifications.ToArray());
            // Dividing the bytes by 2 bytes per sample, then by channels and by rate, gives the
            // audio's length in seconds. The graph's final position must match it to within a
            // millisecond.
            double end = expected[2] / 2.0 / expected[0] / expected[1];
            Assert.InRange(Host.OnUI(() => graph.CurrentPosition).TotalSeconds, end - 0.001, end + 0.001);
        }

        void Add(IBaseFilter middle, IBaseFilter sink)
        {
            // Stored before Load because the LoadCompleted handler reads these fields when it
            // connects.
            this.middle = middle;
            this.sink = sink;
            Host.OnUI(() =>
            {
                graph.AddFilter("middle", middle);
                // Without a sink, the file writer stays as the last filter.
                if (sink == null)
                    return;
                graph.RemoveFilter(writer);
                graph.AddFilter("sink", sink);
            });
        }

        [Fact]
        public void WaveWriterPageGraphWritesTheDecodedStreamAsWav()
        {
            // WaveWriter sits before the file writer, so the output holds a whole WAV file rather
            // than bare PCM.
            Add(new WaveWriter(), null);
            Load("test2.ogg");
            events.WaitFor(MediaNotification.Completed);

            int[] expected = Expected("test2.ogg");
            var reader = new BinaryReader(new MemoryStream(output.ToArray()));
            Assert.Equal("RIFF", (string)(FourCC)reader.ReadInt32());
            // In a 44-byte WAV header, offset 22 is the channel count: 12 bytes of RIFF header, 8
            // of fmt chunk header and 2 of format tag come first. The rate follows at 24.
            reader.BaseStream.Position = 22;
            Assert.Equal(expected[0], reader.ReadInt16());
            Assert.Equal(expected[1], reader.ReadInt32());
            // Offset 40 is the data chunk's size, after 36 header bytes and the "data" tag. The
            // file is therefore 44 bytes plus the data.
            reader.BaseStream.Position = 40;
            Assert.Equal(expected[2], reader.ReadInt32());
            Assert.Equal(44 + expected[2], output.Length);
        }

        [Fact]
        public void SecondLoadLeavesOnePinWithTheNewFormat()
        {
            run = false;
            Load("test1.ogg");
            Load("test2.ogg");
            int[] expected = Expected("test2.ogg");
            // The two files differ in channel count, so finding test2's format proves that the pin
            // was rebuilt rather than kept.
            Assert.NotEqual(Expected("test1.ogg")[0], expected[0]);
            Assert.Equal(expected.Take(2), Format());
        }

        [Fact]
        public void SecondRunDecodesAgainFromTheStart()
        {
            Load("test2.ogg");
            events.WaitFor(MediaNotification.Completed);
            Host.OnUI(() => graph.StopAsync());
            events.WaitFor(MediaNotification.Stopped);
            byte[] first = output.ToArray();
            // Emptying the output lets the second run's bytes be compared with the first's.
            output.SetLength(0);
            Host.OnUI(() => graph.RunAsync());
            // Count 2, because the first run's Completed is still in the record.
            events.WaitFor(MediaNotification.Completed, 2);
            Assert.Equal(Expected("test2.ogg")[2], first.Length);
            Assert.Equal(first, output.ToArray());
        }

        [Fact]
        public void StreamThatIsNotOggVorbisEndsItsLoadWithTheError()
        {
            // A valid WAV stream, which is not Ogg Vorbis.
            Host.OnUI(() => source.LoadAsync(new MemoryStream(Host.Wav(1, 22050, 16, Host.Tone(440, 22050, 1, 0.1)))));
            Assert.True(loadedEvent.WaitOne(Host.Timeout));
            Assert.NotNull(loaded.Error);
            // A failed load leaves the decoder with no output pin.
            Assert.Empty(source.Pins);
        }
    }
}
