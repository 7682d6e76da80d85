/*
 * Tests run Wave and tee filter graphs on the UI thread through Host and check the bytes each
 * FileWriter ends up with and the order of graph notifications. Build creates the graph, adds the
 * shared WaveSourceParser and the given filters, and gives each FileWriter a fresh MemoryStream.
 * It defers connecting and running until the source raises LoadCompleted. Each test then starts
 * LoadAsync and blocks on GraphEvents.WaitFor, so notifications must reach GraphEvents while the
 * test thread waits.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.UI;
using Xunit;

namespace Tests
{
    public class WaveWriterTests
    {
        /// <summary>
        /// Created anew by each Build call; the connect callbacks and the tests use it.
        /// </summary>
        FilterGraph graph;
        GraphEvents events;
        /// <summary>
        /// Shared by every graph that Build creates in this instance, and always added under the
        /// name source.
        /// </summary>
        WaveSourceParser source = new WaveSourceParser();
        /// <summary>
        /// Holds the first sink's bytes as they stood at the Complete notification, taken before
        /// that stream is disposed.
        /// </summary>
        byte[] atCompleted;

        /// <summary>
        /// The pages' way: filters added, connected in the source's LoadCompleted, then run; on
        /// Completed the first sink's stream is read and disposed as GraphViewer does.
        /// </summary>
        MemoryStream[] Build(Action connect, params IBaseFilter[] filters)
        {
            // Sink order follows the order of filters, so sinks[0] is the first FileWriter passed
            // in; the returned array uses the same order.
            var sinks = filters.OfType<FileWriter>().ToArray();
            Host.OnUI(() =>
            {
                graph = new FilterGraph();
                graph.MediaEvent += (s, e) =>
                {
                    if (e.Notification == MediaNotification.Complete)
                    {
                        // Only the first sink is captured here, so tests read any other sink
                        // through the array that Build returns.
                        atCompleted = ((MemoryStream)sinks[0].FileStream).ToArray();
                        sinks[0].FileStream.Dispose();
                    }
                };
                events = new GraphEvents(graph);
                graph.AddFilter("source", source);
                for (int i = 0; i < filters.Length; i++)
                    graph.AddFilter("f" + i, filters[i]);
                foreach (var sink in sinks)
                    sink.FileStream = new MemoryStream();
                // Connecting inside this handler means the connect callback runs only after the
                // test starts a load, and RunAsync follows the connections directly.
                source.LoadCompleted += (s, e) =>
                {
                    connect();
                    graph.RunAsync();
                };
            });
            // The streams are read back from the sinks after the UI call, so they are the ones
            // assigned above.
            return sinks.Select(f => (MemoryStream)f.FileStream).ToArray();
        }

        [Fact]
        public void WaveWriterPageGraphWritesTheSourceAsWav()
        {
            byte[] data = Host.Tone(440, 11025, 2, 1);
            string name = Host.WriteFile(".wav", Host.Wav(2, 11025, 16, data));
            var wave = new WaveWriter();
            var file = new FileWriter();
            Build(() =>
            {
                graph.ConnectFilters(source, wave, false);
                graph.ConnectFilters(wave, file, false);
            }, wave, file);
            Host.OnUI(() => source.LoadAsync(new Uri(name, UriKind.Relative)));

            events.WaitFor(MediaNotification.Complete);
            Assert.Equal(Host.Wav(2, 11025, 16, data), atCompleted);
            // Leaving the page stops the graph after the stream was disposed.
            Host.OnUI(() => graph.StopAsync());
            events.WaitFor(MediaNotification.Stopped);
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Completed, MediaNotification.Stopped }, events.Notifications.ToArray());
        }

        [Fact]
        public void TestAppMainPageGraphCompletesOnceBothBranchesFinished()
        {
            byte[] data = Host.Tone(300, 44100, 2, 1);
            var tee = new PinTee();
            var av = new AudioVisualization(new BarVisualization());
            var renderer = new VideoAudioRenderer();
            var wave = new WaveWriter();
            var file = new FileWriter();
            TimeSpan position = TimeSpan.Zero;
            Build(() =>
            {
                // Unlike the first test, these calls leave out the third argument.
                graph.ConnectFilters(source, tee);
                graph.ConnectFilters(tee, av);
                graph.ConnectFilters(tee, wave);
                graph.ConnectFilters(av, renderer);
                graph.ConnectFilters(wave, file);
                // This handler is added in connect, after Build's own one, and keeps the graph
                // position at the moment completion is reported.
                graph.MediaEvent += (s, e) =>
                {
                    if (e.Notification == MediaNotification.EC_COMPLETE)
                        position = graph.CurrentPosition;
                };
            }, file, renderer, tee, av, wave);
            Host.OnUI(() => source.LoadAsync(new MemoryStream(Host.Wav(2, 44100, 16, data))));

            // Pause, then run again, goes on where it paused.
            events.WaitFor(MediaNotification.Started);
            Host.OnUI(() => graph.PauseAsync());
            events.WaitFor(MediaNotification.Paused);
            Host.OnUI(() => graph.RunAsync());
            events.WaitFor(MediaNotification.EC_COMPLETE);
            Host.OnUI(() => graph.StopAsync());
            events.WaitFor(MediaNotification.EC_USERABORT);
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Paused, MediaNotification.Started, MediaNotification.Completed, MediaNotification.Stopped }, events.Notifications.ToArray());
            Assert.Equal(Host.Wav(2, 44100, 16, data), atCompleted);
            // The renderer had played to the end (its time stamps are whole milliseconds).
            Assert.InRange(position.TotalSeconds, 0.999, 1.001);
        }

        [Fact]
        public void StoppedMidStreamLeavesHeaderOfTheDataWritten()
        {
            byte[] data = Host.Tone(440, 11025, 2, 2);
            // The source stalls once its position reaches 44 + 32768. The assert below expects a
            // WAV that wraps exactly the first 32768 data bytes.
            var stream = new StallingStream(Host.Wav(2, 11025, 16, data), 44 + 32768);
            var wave = new WaveWriter();
            var file = new FileWriter();
            var outputs = Build(() =>
            {
                graph.ConnectFilters(source, wave);
                graph.ConnectFilters(wave, file);
            }, wave, file);
            Host.OnUI(() => source.LoadAsync(stream));

            // Stopping only after the stall is signalled makes sure the stop lands mid-stream, so
            // Completed never appears among the notifications.
            Assert.True(stream.Stalled.WaitOne(Host.Timeout));
            Host.OnUI(() => graph.StopAsync());
            events.WaitFor(MediaNotification.Stopped);
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Stopped }, events.Notifications.ToArray());
            Assert.Equal(Host.Wav(2, 11025, 16, data.Take(32768).ToArray()), outputs[0].ToArray());
        }

        [Fact]
        public void EveryTeeOutputGetsTheSameBytesAndOneStaysFree()
        {
            byte[] data = Host.Tone(440, 8000, 1, 2);
            var tee = new PinTee();
            var files = new[] { new FileWriter(), new FileWriter(), new FileWriter() };
            var outputs = Build(() =>
            {
                graph.ConnectFilters(source, tee);
                foreach (var file in files)
                    graph.ConnectFilters(tee, file);
            }, files.Concat(new IBaseFilter[] { tee }).ToArray());
            Host.OnUI(() => source.LoadAsync(new MemoryStream(Host.Wav(1, 8000, 16, data))));

            events.WaitFor(MediaNotification.Completed);
            // With no WaveWriter in this graph, each sink receives the raw data bytes and no WAV
            // wrapping.
            Assert.Equal(data, atCompleted);
            Assert.Equal(data, outputs[1].ToArray());
            Assert.Equal(data, outputs[2].ToArray());
            // After three outputs are connected, the tee must show exactly one unconnected output
            // pin.
            Assert.Single(tee.Pins, p => p.Direction == PinDirection.Output && p.ConnectedPin == null);
        }

        /// <summary>
        /// A source stream whose reads from stallAt on wait until the reading thread is aborted.
        /// </summary>
        class StallingStream : MemoryStream
        {
            /// <summary>
            /// This is the stream position at or after which reads stall.
            /// </summary>
            long stallAt;
            public ManualResetEvent Stalled = new ManualResetEvent(false);

            public StallingStream(byte[] bytes, long stallAt) : base(bytes)
            {
                this.stallAt = stallAt;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // The check uses the position at the start of each read, so a read that begins
                // before stallAt is served in full, even past it.
                if (Position >= stallAt)
                {
                    // Stalled is set before sleeping so the test can stop the graph while the
                    // reader is blocked here.
                    Stalled.Set();
                    Thread.Sleep(Host.Timeout);
                }
                return base.Read(buffer, offset, count);
            }
        }
    }
}
