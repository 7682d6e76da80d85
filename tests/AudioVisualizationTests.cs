/*
 * Plays generated 16-bit WAV data through a graph of wave source, audio visualization and either a
 * file writer or a renderer, then reads the bars the visualization drew. Play builds the graph on
 * the UI thread the first time and keeps it in fields, so a second call in the same test stops it
 * and loads again. Each test checks the passed-on audio or the end position, then which bands
 * light up.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.UI;
using System.Windows.Media.Imaging;
using Xunit;

namespace Tests
{
    public class AudioVisualizationTests
    {
        // 1024-point transform in 16 bands of 32 bins: a tone at bin 112 lies in band 3, at bin
        // 272 in band 8.
        const int Rate = 22050;
        /// <summary>
        /// One transform bin is 22050 / 1024 ≈ 21.53 Hz, so a tone of 112 * Bin is about 2412 Hz.
        /// </summary>
        const double Bin = Rate / 1024.0;
        FilterGraph graph;
        GraphEvents events;
        WaveSourceParser source;
        AudioVisualization av;
        FileWriter writer;
        VideoAudioRenderer renderer;
        BarVisualization bars;
        MemoryStream output;
        WaveFormatExtensible formatBeforeRun;
        /// <summary>
        /// Incremented before each wait for Completed and passed to it, then passed unchanged to
        /// the next call's wait for Stopped.
        /// </summary>
        int loads;

        /// <summary>
        /// WavePage's graph, with a file writer for the renderer unless render: joined in
        /// LoadCompleted, then run; a second call loads again as the Demo does. Returns each bar's
        /// height in pixels.
        /// </summary>
        int[] Play(short channels, byte[] data, bool render = false)
        {
            string name = Host.WriteFile(".wav", Host.Wav(channels, Rate, 16, data));
            // xUnit makes a new instance for each test, so each test's first call finds graph null
            // and builds it.
            if (graph == null)
                Host.OnUI(() =>
                {
                    graph = new FilterGraph();
                    events = new GraphEvents(graph);
                    source = new WaveSourceParser();
                    writer = new FileWriter();
                    renderer = new VideoAudioRenderer();
                    bars = new BarVisualization() { Width = 300, Height = 200 };
                    av = new AudioVisualization(bars);
                    // The lambdas capture this first call's render, so a later call's
                    // LoadCompleted still connects to the sink chosen here.
                    graph.AddFilter("render", render ? (IBaseFilter)renderer : writer);
                    graph.AddFilter("source", source);
                    graph.AddFilter("av", av);
                    // The handler is attached once and runs for every load, so connecting comes
                    // after the source has read each file, and a second load connects again with
                    // its own format.
                    source.LoadCompleted += (s, e) =>
                    {
                        graph.ConnectFilters(source, av, false);
                        graph.ConnectFilters(av, render ? (IBaseFilter)renderer : writer, false);
                        // Kept from before RunAsync so the tests can check the media type the
                        // connection negotiated.
                        formatBeforeRun = (WaveFormatExtensible)av.OutputPin.ConnectedMediaType.Format;
                        graph.RunAsync();
                    };
                });
            else
            {
                // A later call stops the running graph first and waits for that before loading the
                // next file.
                Host.OnUI(() => graph.StopAsync());
                events.WaitFor(MediaNotification.Stopped, loads);
            }
            // A fresh stream per call, so output holds only this load's data.
            output = new MemoryStream();
            Host.OnUI(() =>
            {
                writer.FileStream = output;
                source.LoadAsync(new Uri(name, UriKind.Relative));
            });
            events.WaitFor(MediaNotification.Completed, ++loads);
            if (render)
            {
                // The output pin's time stamps are whole milliseconds.
                double end = data.Length / 2.0 / channels / Rate;
                // A 1.5 s mono tone of 66150 bytes gives 66150 / 2 / 1 / 22050 = 1.5 s, which the
                // position must match within 1 ms.
                Assert.InRange(Host.OnUI(() => graph.CurrentPosition).TotalSeconds, end - 0.001, end + 0.001);
            }
            else
                Assert.Equal(data, output.ToArray());
            return Host.OnUI(() =>
            {
                // The visualization shows an Image whose source is a bitmap the size of its 300 by
                // 200 bounds.
                var bitmap = (WriteableBitmap)((Image)bars.Content).Source;
                Assert.Equal(new[] { 300, 200 }, new[] { bitmap.PixelWidth, bitmap.PixelHeight });
                // One pixel column per band is sampled at x = b * 300 / 16, so band 3 reads column
                // 56 and band 8 column 150; a bar's height is its count of non-zero pixels in that
                // column over all 200 rows.
                return Enumerable.Range(0, 16).Select(b => Enumerable.Range(0, 200).Count(y => bitmap.Pixels[y * 300 + b * 300 / 16] != 0)).ToArray();
            });
        }

        /// <summary>
        /// Passes when every expected band has a bar and every other band is under a quarter of the
        /// lowest of them; the message lists all 16 heights.
        /// </summary>
        static void AssertPeaksAt(int[] heights, params int[] bands)
        {
            int low = bands.Min(b => heights[b]);
            // With expected bands at 120 and 100 pixels, low is 100 and each other band must be
            // below 25.
            Assert.True(low > 0 && Enumerable.Range(0, 16).Except(bands).All(b => heights[b] < low / 4), string.Join(",", heights));
        }

        [Fact]
        public void ToneThroughVisualizationPlaysToItsEndAndDrawsItsBand()
        {
            byte[] data = Host.Tone(112 * Bin, Rate, 1, 1.5);
            AssertPeaksAt(Play(1, data, true), 3);
            // The source's rate reached the visualization's output type before the run.
            Assert.Equal(Rate, formatBeforeRun.SamplesPerSec);
        }

        [Fact]
        public void SilenceDrawsNoBar()
        {
            // Rate * 2 bytes is one second of 16-bit mono silence, 22050 zero samples.
            Assert.All(Play(1, new byte[Rate * 2]), h => Assert.Equal(0, h));
        }

        [Fact]
        public void BlockShorterThanTransformIsPaddedAndPassedOn()
        {
            // 300.0 / Rate seconds is 300 samples, fewer than the 1024 the transform takes.
            AssertPeaksAt(Play(1, Host.Tone(112 * Bin, Rate, 1, 300.0 / Rate)), 3);
        }

        /// <summary>
        /// Left and right carry different tones: both bands show, and the second load's stereo
        /// format replaces the first's in the output pin's media type before the run.
        /// </summary>
        [Fact]
        public void StereoIsMixedForSpectrumAndPassedOnAsStereo()
        {
            // A mono load first, so the second load has to replace the output pin's format.
            Play(1, Host.Tone(112 * Bin, Rate, 1, 0.5));
            byte[] left = Host.Tone(112 * Bin, Rate, 1, 1), right = Host.Tone(272 * Bin, Rate, 1, 1);
            byte[] data = new byte[left.Length * 2];
            // Interleaves the two mono signals sample by sample: the 2-byte sample at i goes to i
            // * 2 for left and i * 2 + 2 for right, so i = 2 fills bytes 4-5 and 6-7.
            for (int i = 0; i < left.Length; i += 2)
            {
                Array.Copy(left, i, data, i * 2, 2);
                Array.Copy(right, i, data, i * 2 + 2, 2);
            }
            // The mix shows both tones, in bands 3 and 8.
            AssertPeaksAt(Play(2, data), 3, 8);
            Assert.Equal(2, formatBeforeRun.Channels);
        }
    }
}
