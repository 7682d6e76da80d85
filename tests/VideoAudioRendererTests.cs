/*
 * Drives the video/audio renderer in a fresh graph on the UI thread. Run connects either a wave
 * parser or a feed filter to the renderer, starts the graph and waits for Started. Tests then
 * check playback, stopping, the media element's stream description and each pin's type checks.
 * Sample lets a test push data straight into a renderer pin and count the references taken on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
using Xunit;

namespace Tests
{
    public class VideoAudioRendererTests
    {
        FilterGraph graph;
        GraphEvents events;
        VideoAudioRenderer renderer;

        /// <summary>
        /// The pages' graph: the renderer, a source connected to it in LoadCompleted (or at once
        /// for a feed), then run.
        /// </summary>
        void Run(IBaseFilter source, double seconds = 0)
        {
            Host.OnUI(() =>
            {
                graph = new FilterGraph();
                events = new GraphEvents(graph);
                renderer = new VideoAudioRenderer();
                graph.AddFilter("render", renderer);
                graph.AddFilter("source", source);
                var parser = source as WaveSourceParser;
                // Only a WaveSourceParser needs loading before it can connect. Any other source is
                // connected and run at once, and seconds is not used.
                if (parser == null)
                {
                    graph.ConnectFilters(source, renderer, true);
                    graph.RunAsync();
                    return;
                }
                parser.LoadCompleted += (s, e) =>
                {
                    graph.ConnectFilters(source, renderer);
                    graph.RunAsync();
                };
                // Mono 16-bit at 8000 Hz gives 16000 bytes per second of tone, for example 32000
                // bytes for two seconds.
                parser.LoadAsync(new Uri(Host.WriteFile(".wav", Host.Wav(1, 8000, 16, Host.Tone(440, 8000, 1, seconds))), UriKind.Relative));
            });
            // Returns only after Started, so every test begins with a running graph.
            events.WaitFor(MediaNotification.Started);
        }

        [Fact]
        public void WavePlaysToCompletedWithPositionAtItsEnd()
        {
            Run(new WaveSourceParser(), 2);
            Host.OnUI(() => { graph.Volume = 0.25; graph.Balance = -0.5; });
            Assert.Equal(new[] { 0.25, -0.5 }, Host.OnUI(() => new[] { graph.Volume, graph.Balance }));

            events.WaitFor(MediaNotification.Completed);
            // Exactly 2 s: 16000 frames at 8000 Hz, with no rounding.
            Assert.Equal(TimeSpan.FromSeconds(2), Host.OnUI(() => graph.CurrentPosition));
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Completed }, events.Notifications.ToArray());
        }

        [Fact]
        public void StopBeforeTheEndTakesNoMoreAndDropsLateSamples()
        {
            // Thirty seconds is long enough that the stop comes well before the end.
            Run(new WaveSourceParser(), 30);
            // Waits until the position has moved, so the stop hits a renderer that is already
            // consuming samples.
            Assert.True(SpinWait.SpinUntil(() => Host.OnUI(() => graph.CurrentPosition) > TimeSpan.Zero, Host.Timeout));
            Host.OnUI(() => graph.StopAsync());
            events.WaitFor(MediaNotification.Stopped);

            // A sample arriving after the stop, handed straight to the audio pin.
            var late = new Sample(renderer.Pins[0].ConnectedMediaType);
            ((IMemInputPin)renderer.Pins[0]).Receive(late);
            // No AddRef means the renderer dropped the sample instead of keeping it.
            Assert.Equal(0, late.AddRefs);
            // Stopping puts the position back to zero.
            Assert.Equal(TimeSpan.Zero, Host.OnUI(() => graph.CurrentPosition));
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Stopped }, events.Notifications.ToArray());
        }

        [Fact]
        public void OpenMediaDescribesTheConnectedFormats()
        {
            var wave = new WaveFormatExtensible { FormatTag = 1, Channels = 2, SamplesPerSec = 44100, AverageBytesPerSecond = 176400, BlockAlign = 4, BitsPerSample = 16 };
            var audio = Type(MediaMajorTypes.Audio, MediaSubTypes.PCM);
            audio.Format = wave;
            var video = Type(MediaMajorTypes.Video, MediaSubTypes.ARGB);
            video.FourCC = "RGBA";
            video.Format = new BitmapInfoHeader { Width = 320, Height = 240 };
            // A feed filter with no inputs and two outputs, audio first, connected at once.
            Run(new TestFilter("feed", new AMMediaType[0], new[] { audio, video }));

            ((IMemInputPin)renderer.Pins[0]).Receive(new Sample(audio));
            // After a sample reaches the audio pin, the media element's streams are keyed by type
            // so their attributes can be read.
            var streams = ((MediaElement)renderer.UIElement).AvailableMediaStreams.ToDictionary(s => s.Type, s => s.MediaAttributes);
            Assert.Equal("0100020044AC000010B10200040010000000", streams[MediaStreamType.Audio][MediaStreamAttributeKeys.CodecPrivateData]);
            // The video attributes are strings for width, height and FourCC.
            Assert.Equal(new[] { "320", "240", "RGBA" }, new[] { MediaStreamAttributeKeys.Width, MediaStreamAttributeKeys.Height, MediaStreamAttributeKeys.VideoFourCC }.Select(k => streams[MediaStreamType.Video][k]));
            Assert.Equal(new Size(320, 240), Host.OnUI(() => graph.VideoSize));
        }

        [Fact]
        public void EachPinRefusesTheTypesItDoesNotTake()
        {
            var types = new[] { Type(MediaMajorTypes.Audio, MediaSubTypes.PCM), Type(MediaMajorTypes.Audio, MediaSubTypes.Unknown), Type(MediaMajorTypes.Video, MediaSubTypes.ARGB), Type(MediaMajorTypes.Video, MediaSubTypes.RGB24) };
            var pins = new VideoAudioRenderer().Pins;
            // Pin 0 takes only PCM audio and pin 1 only ARGB video. The same major type with
            // another subtype is refused.
            Assert.Equal(new[] { true, false, false, false }, types.Select(pins[0].QueryAccept));
            Assert.Equal(new[] { false, false, true, false }, types.Select(pins[1].QueryAccept));
        }

        static AMMediaType Type(Guid major, Guid sub)
        {
            return new AMMediaType { MajorType = major, SubType = sub };
        }

        /// <summary>
        /// 4000 bytes at time 0, counting the references taken on it.
        /// </summary>
        class Sample : IMediaSample
        {
            /// <summary>
            /// Raised with Interlocked in AddRef. Release does nothing, so the count only grows.
            /// </summary>
            public int AddRefs;

            public Sample(AMMediaType type) { MediaType = type; }

            public byte[] Data { get; } = new byte[4000];
            public AMMediaType MediaType { get; set; }
            /// <summary>
            /// Length matches the size of Data, and every time stays at its default of zero.
            /// </summary>
            public long Length { get; set; } = 4000;
            public long StartMediaTime { get; set; }
            public long EndMediaTime { get; set; }
            public TimeSpan StartTime { get; set; }
            public TimeSpan EndTime { get; set; }
            public void AddRef() { Interlocked.Increment(ref AddRefs); }
            public void Release() { }
        }
    }
}
