/*
 * Drives the two capture sources through graphs on the UI thread: an element capture source
 * feeding a renderer or a counting test sink, and a microphone source feeding a file writer,
 * straight or through a visualization and a wave writer. Each builder keeps the graph and its
 * GraphEvents in fields; CaptureAndStop waits for the run to start, polls until something arrives,
 * then stops the graph. The tests then read the captured media type, sample sizes, the WAV header
 * or the output length.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.UI;
using Xunit;
using ErrorEventArgs = System.Windows.Media.DirectShow.ErrorEventArgs;

namespace Tests
{
    public class CaptureSourceTests
    {
        FilterGraph graph;
        GraphEvents events;
        MemoryStream output = new MemoryStream();

        /// <summary>
        /// Demo CapturePage's graph: connected before SetElement, then run.
        /// </summary>
        ElementCaptureSource BuildElementGraph(bool setElement, IBaseFilter renderer)
        {
            return Host.OnUI(() =>
            {
                graph = new FilterGraph();
                events = new GraphEvents(graph);
                var source = new ElementCaptureSource();
                graph.AddFilter("capture", source);
                graph.AddFilter("render", renderer);
                graph.ConnectFilters(source, renderer, MediaMajorTypes.Video);
                // A 200 by 150 element, whose size the renderer later reports as the video's width
                // and height.
                var border = new FrameworkElement() { Width = 200, Height = 150 };
                border.UpdateLayout();
                // Without an element the graph is still run, which makes the source raise an
                // error.
                if (setElement)
                    source.SetElement(border, 12);
                graph.RunAsync();
                return source;
            });
        }

        /// <summary>
        /// Waits until the condition holds, then stops the graph.
        /// </summary>
        void CaptureAndStop(Func<bool> captured)
        {
            // Polling starts only once Started has come, and the stop is awaited before the test
            // reads anything.
            events.WaitFor(MediaNotification.Started);
            Assert.True(SpinWait.SpinUntil(captured, Host.Timeout), "Nothing captured");
            Host.OnUI(() => graph.StopAsync());
            events.WaitFor(MediaNotification.Stopped);
        }

        [Fact]
        public void ElementIsRenderedAsRgbaVideoOfItsSize()
        {
            var renderer = new VideoAudioRenderer();
            BuildElementGraph(true, renderer);
            var element = (MediaElement)renderer.UIElement;
            // The renderer's MediaElement has streams only once it has opened the video.
            CaptureAndStop(() => element.AvailableMediaStreams != null);

            var video = element.AvailableMediaStreams.Single(s => s.Type == MediaStreamType.Video).MediaAttributes;
            // Attributes are strings, so the size is compared as text.
            Assert.Equal(new[] { "200", "150", "RGBA" }, new[] { video[MediaStreamAttributeKeys.Width], video[MediaStreamAttributeKeys.Height], video[MediaStreamAttributeKeys.VideoFourCC] });
        }

        [Fact]
        public void EachFrameIsOneSampleOfWidthTimesHeightTimesFour()
        {
            // A sink with one video input and no outputs; Received holds the length of each sample
            // it gets.
            var sink = new TestFilter("sink", new[] { TestFilter.Video }, new AMMediaType[0]);
            BuildElementGraph(true, sink);
            CaptureAndStop(() => { lock (sink.Received) return sink.Received.Count >= 2; });
            // Each RGBA frame is 200 * 150 pixels * 4 bytes = 120000 bytes, and at least two
            // frames must have arrived.
            Assert.All(sink.Received, length => Assert.Equal(120000, length));
        }

        [Fact]
        public void RunningBeforeSetElementRaisesError()
        {
            BuildElementGraph(false, new VideoAudioRenderer());
            var error = (ErrorEventArgs)events.WaitFor(MediaNotification.Error);
            Assert.IsType<InvalidOperationException>(error.Error);
            // After the error the graph is back at Stopped.
            Assert.Equal(FilterState.Stopped, graph.State);
        }

        /// <summary>
        /// TestApp CapturePage's graph (source, visualization, wave writer, file writer), or the
        /// source straight into the file writer: the microphone loaded, then connected and run in
        /// LoadCompleted; the file is closed when the graph stops.
        /// </summary>
        DeviceCaptureSource BuildMicrophoneGraph(AudioCaptureDevice device, bool asTestApp)
        {
            return Host.OnUI(() =>
            {
                graph = new FilterGraph();
                events = new GraphEvents(graph);
                var source = new DeviceCaptureSource();
                // These filters are made in both cases but added to the graph only for the TestApp
                // shape.
                var av = new AudioVisualization(new BarVisualization());
                var wave = new WaveWriter();
                var writer = new FileWriter() { FileStream = output };
                graph.AddFilter("source", source);
                if (asTestApp)
                {
                    graph.AddFilter("av", av);
                    graph.AddFilter("wav writer", wave);
                }
                graph.AddFilter("file writer", writer);
                // In the TestApp shape the user abort closes the output stream, which finishes the
                // file.
                graph.MediaEvent += (s, e) =>
                {
                    if (asTestApp && e.Notification == MediaNotification.EC_USERABORT)
                        writer.FileStream.Close();
                };
                source.LoadCompleted += (s, e) =>
                {
                    graph.ConnectFilters(source, asTestApp ? (IBaseFilter)av : writer);
                    graph.ConnectFilters(av, wave);
                    graph.ConnectFilters(wave, writer);
                    graph.RunAsync();
                };
                source.LoadAsync(new CaptureSource() { AudioCaptureDevice = device });
                return source;
            });
        }

        [Fact]
        public void MicrophoneIsWrittenAsWavUntilStopped()
        {
            var device = CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice();
            BuildMicrophoneGraph(device, true);
            // CanRead turns false once the stream is closed, and Length would then throw, so it is
            // checked first; more than 44 bytes means data past the WAV header.
            CaptureAndStop(() => output.CanRead && output.Length > 44);

            // ToArray still works on a closed MemoryStream.
            var reader = new BinaryReader(new MemoryStream(output.ToArray()));
            AudioFormat captured = device.DesiredFormat;
            // The canonical 44-byte WAV header: format tag at 20 (1 is PCM), channels at 22, rate
            // at 24, bits per sample at 34, data size at 40.
            reader.BaseStream.Position = 20;
            Assert.Equal(new[] { 1, captured.Channels, captured.SamplesPerSecond },
                new[] { reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt32() });
            reader.BaseStream.Position = 34;
            Assert.Equal(captured.BitsPerSample, reader.ReadInt16());
            reader.BaseStream.Position = 40;
            int data = reader.ReadInt32();
            Assert.Equal(reader.BaseStream.Length - 44, data);
            // The data holds whole frames: with 2 channels of 16 bits, a multiple of 4 bytes.
            Assert.True(data > 0 && data % (captured.Channels * captured.BitsPerSample / 8) == 0);
        }

        [Fact]
        public void MicrophoneCapturesAgainAfterPauseAndStop()
        {
            // Without the wave writer the file gets the raw samples, so any length shows capture.
            BuildMicrophoneGraph(CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice(), false);
            CaptureAndStop(() => output.Length > 0);
            Host.OnUI(() => graph.RunAsync());
            // The second Started, from the run after the first stop.
            events.WaitFor(MediaNotification.Started, 2);
            Host.OnUI(() => graph.PauseAsync());
            events.WaitFor(MediaNotification.Paused);
            // Measured while paused; capture after the third run must make the output grow past
            // it.
            long length = output.Length;
            Host.OnUI(() => graph.RunAsync());
            events.WaitFor(MediaNotification.Started, 3);
            Assert.True(SpinWait.SpinUntil(() => output.Length > length, Host.Timeout), "Nothing captured");
            // None of the runs, the pause or the stops raised an error.
            Assert.DoesNotContain(MediaNotification.Error, events.Notifications);
        }
    }
}
