/*
 * Checks the filter graph's connecting, completion and state-change rules with test filters whose
 * pins are given as lists of media types. Each test gets a graph made on the UI thread, and most
 * graph calls go through Host.OnUI; a few, such as running a single filter or notifying an event,
 * are made straight from the test thread. GatedFilter holds a run back until the test opens its
 * gate, so a stop can be asked for while the run is under way.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
using Xunit;

namespace Tests
{
    public class FilterGraphTests
    {
        /// <summary>
        /// An empty pin list, for a source without inputs or a sink without outputs.
        /// </summary>
        static readonly AMMediaType[] None = new AMMediaType[0];
        static readonly AMMediaType Audio = TestFilter.Audio, Video = TestFilter.Video;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test has a graph of its own.
        /// </summary>
        FilterGraph graph = Host.OnUI(() => new FilterGraph());

        TestFilter Add(string name, AMMediaType[] inputs, AMMediaType[] outputs)
        {
            var filter = new TestFilter(name, inputs, outputs);
            Host.OnUI(() => graph.AddFilter(name, filter));
            return filter;
        }

        [Fact]
        public void ConnectDirectFreesLinksRefusesTypesAndKeepsRunningLinks()
        {
            TestFilter source = Add("source", None, new[] { Audio, Audio });
            TestFilter sink = Add("sink", new[] { Audio, Video }, None);
            IPin out1 = source.Pin(0), out2 = source.Pin(1), audioIn = sink.Pin(0), videoIn = sink.Pin(1);
            Host.OnUI(() =>
            {
                graph.ConnectDirect(out1, audioIn, Audio);
                // The input's link is freed for the new output.
                graph.ConnectDirect(out2, audioIn, Audio);
                Assert.Same(out2, audioIn.ConnectedPin);
                Assert.Same(audioIn, out2.ConnectedPin);
                // The output's link is freed for the new input (which refuses audio).
                Assert.Throws<DirectShowException>(() => graph.ConnectDirect(out2, videoIn, Audio));
                Assert.Null(videoIn.ConnectedPin);
                Assert.Null(out2.ConnectedPin);
                Assert.Null(out2.ConnectedMediaType);
                graph.ConnectFilters(source, sink);
                Assert.Same(audioIn, out2.ConnectedPin);
            });

            // The sink is run directly, not through the graph; disconnecting its pin is refused
            // while it runs and allowed after Stop.
            sink.Run(TimeSpan.Zero);
            Host.OnUI(() => Assert.Throws<InvalidOperationException>(() => graph.Disconnect(audioIn)));
            sink.Stop();
            Host.OnUI(() => graph.Disconnect(audioIn));
            Assert.Null(audioIn.ConnectedPin);
        }

        [Fact]
        public void ConnectFiltersTakesFreeOutputsOfTheMajorType()
        {
            TestFilter source = Add("source", None, new[] { Video, Audio, Audio });
            TestFilter sink = Add("sink", new[] { Audio, Audio, Video }, None);
            TestFilter other = Add("other", new[] { Audio, Audio }, None);
            Host.OnUI(() =>
            {
                // With the Audio type, the video output Pin(0) is passed over and the first audio
                // output, Pin(1), takes the sink's first audio input, Pin(0).
                graph.ConnectFilters(source, sink, MediaMajorTypes.Audio);
                Assert.Same(sink.Pin(0), source.Pin(1).ConnectedPin);
                Assert.Null(source.Pin(0).ConnectedPin);

                // Only the first free output.
                graph.ConnectFilters(source, sink);
                // With no type, the first free output, the video Pin(0), goes to the sink's video
                // input Pin(2); audio Pin(2) is left free.
                Assert.Same(sink.Pin(2), source.Pin(0).ConnectedPin);
                Assert.Null(source.Pin(2).ConnectedPin);

                // Every free output; connected ones stay where they are.
                graph.ConnectFilters(source, other, true);
                // Pin(2) is the only free output left, so other gets one link and its second input
                // stays free.
                Assert.Same(other.Pin(0), source.Pin(2).ConnectedPin);
                Assert.Same(sink.Pin(0), source.Pin(1).ConnectedPin);
                Assert.Null(other.Pin(1).ConnectedPin);
            });
        }

        [Fact]
        public void CompletedIsRaisedOnceEverySinkCompleted()
        {
            TestFilter source = Add("source", None, new[] { Audio });
            TestFilter sink1 = Add("sink1", new[] { Audio }, None);
            TestFilter sink2 = Add("sink2", new[] { Audio }, None);
            var events = new GraphEvents(graph);
            IMediaEvent mediaEvent = graph;
            // Completion is notified straight from the test thread, once per sink; the source is
            // not a sink and never completes.
            mediaEvent.NotifyEvent(new MediaEventArgs(sink1, MediaNotification.Completed));
            mediaEvent.NotifyEvent(new MediaEventArgs(sink2, MediaNotification.Completed));

            // The graph's Completed comes once, after the last sink, and names that sink.
            Assert.Same(sink2, events.WaitFor(MediaNotification.Completed).Filter);
            Assert.Equal(new[] { MediaNotification.Completed }, events.Notifications.ToArray());
        }

        [Fact]
        public void FailedRunStopsTheFiltersItStarted()
        {
            // The sink runs first; the source, with nothing loaded, refuses to run.
            TestFilter sink = Add("sink", new[] { Audio }, None);
            var events = new GraphEvents(graph);
            Host.OnUI(() =>
            {
                graph.AddFilter("source", new WaveSourceParser());
                graph.RunAsync();
            });

            events.WaitFor(MediaNotification.Error);
            // The sink had started before the source's failure and is stopped again.
            Assert.Equal(FilterState.Stopped, sink.State);
        }

        [Fact]
        public void StateChangesRunInTheOrderAsked()
        {
            var sink = new GatedFilter();
            Host.OnUI(() => graph.AddFilter("sink", sink));
            var events = new GraphEvents(graph);
            Host.OnUI(() =>
            {
                graph.RunAsync();
                // Both are asked for at once; the stop must wait for the run.
                graph.StopAsync();
            });
            // The stop is asked for while the run is still under way.
            Thread.Sleep(1500);
            // Opening the gate lets the run finish, then the queued stop follows.
            sink.Gate.Set();

            events.WaitFor(MediaNotification.Stopped);
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Stopped }, events.Notifications.ToArray());
            Assert.Equal(FilterState.Stopped, sink.State);
        }

        /// <summary>
        /// A sink whose run waits until the gate opens.
        /// </summary>
        class GatedFilter : TestFilter
        {
            /// <summary>
            /// Set by the test; the run waits at most Host.Timeout for it.
            /// </summary>
            public readonly ManualResetEvent Gate = new ManualResetEvent(false);

            public GatedFilter() : base("gated", new[] { Audio }, None)
            {
            }

            protected override void RunInternal(TimeSpan start)
            {
                Gate.WaitOne(Host.Timeout);
                // After the gate the run carries on as any test filter's does.
                base.RunInternal(start);
            }
        }

        [Fact]
        public void FiltersFromRendererComeSinksFirstThenUpstream()
        {
            TestFilter source = Add("source", None, new[] { Audio });
            TestFilter lonely = Add("lonely", None, new[] { Audio });
            TestFilter middle = Add("middle", new[] { Audio }, new[] { Audio });
            TestFilter sink = Add("sink", new[] { Audio }, None);
            Host.OnUI(() =>
            {
                graph.ConnectFilters(source, middle);
                graph.ConnectFilters(middle, sink);
            });

            var filters = new FiltersDictionary();
            // The dictionary is filled in the graph's own order; GetFiltersFromRenderer orders the
            // filters itself.
            foreach (IBaseFilter filter in graph.Filters)
                filters.Add(filter.Name, filter);
            // Sinks come first, then filters upstream of them; lonely reaches no sink and comes
            // last.
            Assert.Equal(new IBaseFilter[] { sink, middle, source, lonely }, filters.GetFiltersFromRenderer().ToArray());
        }
    }
}
