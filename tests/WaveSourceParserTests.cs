/*
 * Checks the WAV source parser end to end. Build makes a graph of the parser and a file writer on
 * the UI thread; its LoadCompleted handler connects them and, if asked, runs the graph. Tests then
 * load a file or stream and compare the written bytes with the PCM data. Because loadedEvent is
 * manual-reset, a test that loads twice must Reset it between loads. Errors are checked both
 * through LoadCompleted and through the graph's Error notification.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
using Xunit;

namespace Tests
{
    public class WaveSourceParserTests
    {
        FilterGraph graph;
        GraphEvents events;
        WaveSourceParser source;
        FileWriter writer;
        MemoryStream output = new MemoryStream();
        AsyncCompletedEventArgs loaded;
        ManualResetEvent loadedEvent = new ManualResetEvent(false);

        /// <summary>
        /// The pages' graph: the source connected to the file writer in LoadCompleted, then run.
        /// </summary>
        void Build(bool runOnLoad)
        {
            Host.OnUI(() =>
            {
                graph = new FilterGraph();
                events = new GraphEvents(graph);
                source = new WaveSourceParser();
                writer = new FileWriter() { FileStream = output };
                graph.AddFilter("source", source);
                graph.AddFilter("file", writer);
                source.LoadCompleted += (s, e) =>
                {
                    loaded = e;
                    // On error nothing is connected, but the event is still set so that waits end.
                    if (e.Error == null)
                    {
                        graph.ConnectFilters(source, writer);
                        if (runOnLoad)
                            graph.RunAsync();
                    }
                    loadedEvent.Set();
                };
            });
        }

        [Fact]
        public void WaveLoadedByRelativeUriIsWrittenWhole()
        {
            // 22050 Hz mono for 1.5 s gives 33075 frames, which is 66150 bytes.
            byte[] data = Host.Tone(440, 22050, 1, 1.5);
            string name = Host.WriteFile(".wav", Host.Wav(1, 22050, 16, data));
            Build(true);
            Host.OnUI(() => source.LoadAsync(new Uri(name, UriKind.Relative)));

            events.WaitFor(MediaNotification.Completed);
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Completed }, events.Notifications.ToArray());
            // The output equals the PCM alone, so the writer receives the data chunk's contents
            // and not the header.
            Assert.Equal(data, output.ToArray());
        }

        [Fact]
        public void WaveLoadedByStreamRunsAgainFromTheStartAfterStop()
        {
            // Two channels at 8000 Hz for 1 s gives 32000 bytes, with each value written to both
            // channels.
            byte[] data = Host.Tone(300, 8000, 2, 1);
            Build(true);
            Host.OnUI(() => source.LoadAsync(new MemoryStream(Host.Wav(2, 8000, 16, data))));
            events.WaitFor(MediaNotification.Completed);
            Assert.Equal(data, output.ToArray());

            Host.OnUI(() => graph.StopAsync());
            events.WaitFor(MediaNotification.Stopped);
            // Emptied so that the second run's bytes stand alone.
            output.SetLength(0);
            Host.OnUI(() => graph.RunAsync());
            // Count 2, because the first Completed is still recorded.
            events.WaitFor(MediaNotification.Completed, 2);
            Assert.Equal(data, output.ToArray());
        }

        [Fact]
        public void LoadErrorsEndInLoadCompletedWithTheError()
        {
            Build(true);
            Host.OnUI(() => source.LoadAsync(new Uri("no-such-file.wav", UriKind.Relative)));
            Assert.True(loadedEvent.WaitOne(Host.Timeout));
            Assert.NotNull(loaded.Error);
            // A failed load inside a graph also raises the graph's Error notification.
            events.WaitFor(MediaNotification.Error);

            // A fmt chunk of 18 bytes is refused.
            byte[] wav = Host.Wav(1, 8000, 16, new byte[100]);
            // Byte 16 is the low byte of the fmt chunk's size field, after "RIFF", its size,
            // "WAVE" and "fmt ". The field changes from 16 to 18 while the chunk itself stays as
            // written.
            wav[16] = 18;
            // The first load left the manual-reset event set.
            loadedEvent.Reset();
            Host.OnUI(() => source.LoadAsync(new MemoryStream(wav)));
            Assert.True(loadedEvent.WaitOne(Host.Timeout));
            Assert.IsType<InvalidDirectShowMediaTypeException>(loaded.Error);
        }

        [Theory]
        [InlineData("no-such-file.wav")]
        [InlineData("unknown://host/test1.wav")]
        public void FailedUriLoadOutsideAGraphEndsInLoadCompleted(string uri)
        {
            // The second request cannot even be created.
            var parser = new WaveSourceParser();
            parser.LoadCompleted += (s, e) =>
            {
                loaded = e;
                loadedEvent.Set();
            };
            // The parser is in no graph, so only LoadCompleted reports the failure.
            Host.OnUI(() => parser.LoadAsync(new Uri(uri, UriKind.RelativeOrAbsolute)));

            Assert.True(loadedEvent.WaitOne(Host.Timeout), "No LoadCompleted");
            Assert.NotNull(loaded.Error);
        }

        [Fact]
        public void RunWithNothingLoadedRaisesErrorAndStaysStopped()
        {
            // Built without running on load, and nothing is ever loaded.
            Build(false);
            Host.OnUI(() =>
            {
                graph.PauseAsync();
                graph.RunAsync();
            });
            events.WaitFor(MediaNotification.Error);
            Assert.Equal(FilterState.Stopped, Host.OnUI(() => graph.State));
            // Only Error is recorded, so the graph never reported Started.
            Assert.Equal(new[] { MediaNotification.Error }, events.Notifications.ToArray());
        }

        [Fact]
        public void SecondLoadLeavesOnePinWithTheNewFormat()
        {
            Build(false);
            Host.OnUI(() => source.LoadAsync(new MemoryStream(Host.Wav(1, 8000, 16, new byte[64]))));
            Assert.True(loadedEvent.WaitOne(Host.Timeout));
            loadedEvent.Reset();
            // A different channel count and rate from the first load, so the checks below can tell
            // the two formats apart.
            Host.OnUI(() => source.LoadAsync(new MemoryStream(Host.Wav(2, 44100, 16, new byte[64]))));
            Assert.True(loadedEvent.WaitOne(Host.Timeout));

            IPin pin = Assert.Single(source.Pins);
            var format = (WaveFormatExtensible)pin.MediaTypes.Single().Format;
            Assert.Equal(2, format.Channels);
            Assert.Equal(44100, format.SamplesPerSec);
            // SampleSize is one block: 2 channels × 2 bytes = 4.
            Assert.Equal(format.BlockAlign, pin.MediaTypes.Single().SampleSize);
            Assert.Same(pin, writer.Pins[0].ConnectedPin);
            // The writer stays connected to the new pin, and its connected type holds this very
            // format object.
            Assert.Same(format, writer.Pins[0].ConnectedMediaType.Format);
        }
    }
}
