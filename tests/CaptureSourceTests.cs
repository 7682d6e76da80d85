using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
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
        /// Demo CapturePage's graph, with a file writer in place of the renderer: connected
        /// before SetElement, then run.
        /// </summary>
        ElementCaptureSource BuildElementGraph(bool setElement)
        {
            return Host.OnUI(() =>
            {
                graph = new FilterGraph();
                events = new GraphEvents(graph);
                var source = new ElementCaptureSource();
                graph.AddFilter("capture", source);
                graph.AddFilter("file", new FileWriter() { FileStream = output });
                graph.ConnectFilters(source, graph.Filters.Last(), MediaMajorTypes.Video);
                var border = new FrameworkElement() { Width = 200, Height = 150 };
                border.UpdateLayout();
                if (setElement)
                    source.SetElement(border, 12);
                graph.RunAsync();
                return source;
            });
        }

        /// <summary>
        /// Waits until something is written, then stops the graph.
        /// </summary>
        void CaptureAndStop()
        {
            events.WaitFor(MediaNotification.Started);
            Assert.True(SpinWait.SpinUntil(() => output.Length > 0, Host.Timeout), "Nothing captured");
            Host.OnUI(() => graph.StopAsync());
            events.WaitFor(MediaNotification.Stopped);
        }

        [Fact]
        public void ElementIsCapturedAsWholeRgbaFrames()
        {
            ElementCaptureSource source = BuildElementGraph(true);
            CaptureAndStop();

            AMMediaType type = source.Pins.Single().ConnectedMediaType;
            var format = (BitmapInfoHeader)type.Format;
            Assert.Equal(MediaMajorTypes.Video, type.MajorType);
            Assert.Equal(MediaSubTypes.ARGB, type.SubType);
            Assert.Equal("RGBA", (string)type.FourCC);
            Assert.Equal(new[] { 200, 150 }, new[] { format.Width, format.Height });
            Assert.Equal(0, output.Length % 120000);
        }

        [Fact]
        public void RunningBeforeSetElementRaisesError()
        {
            BuildElementGraph(false);
            var error = (ErrorEventArgs)events.WaitFor(MediaNotification.Error);
            Assert.IsType<InvalidOperationException>(error.Error);
            Assert.Equal(FilterState.Stopped, graph.State);
        }

        /// <summary>
        /// TestApp CapturePage's graph, with the file writer right after the source: the
        /// microphone loaded, then connected and run in LoadCompleted.
        /// </summary>
        DeviceCaptureSource BuildMicrophoneGraph(AudioCaptureDevice device)
        {
            return Host.OnUI(() =>
            {
                graph = new FilterGraph();
                events = new GraphEvents(graph);
                var source = new DeviceCaptureSource();
                var writer = new FileWriter() { FileStream = output };
                graph.AddFilter("source", source);
                graph.AddFilter("file writer", writer);
                source.LoadCompleted += (s, e) =>
                {
                    graph.ConnectFilters(source, writer);
                    graph.RunAsync();
                };
                source.LoadAsync(new CaptureSource() { AudioCaptureDevice = device });
                return source;
            });
        }

        [Fact]
        public void MicrophoneIsCapturedInWholeBlocksUntilStopped()
        {
            var device = CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice();
            DeviceCaptureSource source = BuildMicrophoneGraph(device);
            CaptureAndStop();

            var format = (WaveFormatExtensible)source.Pins.Single().ConnectedMediaType.Format;
            AudioFormat captured = device.DesiredFormat;
            Assert.Equal(new[] { 1, captured.Channels, captured.SamplesPerSecond, captured.BitsPerSample },
                new[] { format.FormatTag, format.Channels, format.SamplesPerSec, format.BitsPerSample });
            Assert.Equal(0, output.Length % format.BlockAlign);
        }

        [Fact]
        public void MicrophoneCapturesAgainAfterPauseAndStop()
        {
            BuildMicrophoneGraph(CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice());
            CaptureAndStop();
            Host.OnUI(() => graph.RunAsync());
            events.WaitFor(MediaNotification.Started, 2);
            Host.OnUI(() => graph.PauseAsync());
            events.WaitFor(MediaNotification.Paused);
            long length = output.Length;
            Host.OnUI(() => graph.RunAsync());
            events.WaitFor(MediaNotification.Started, 3);
            Assert.True(SpinWait.SpinUntil(() => output.Length > length, Host.Timeout), "Nothing captured");
            Assert.DoesNotContain(MediaNotification.Error, events.Notifications);
        }
    }
}
