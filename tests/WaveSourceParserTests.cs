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
            byte[] data = Host.Tone(440, 22050, 1, 1.5);
            string name = Host.WriteFile(".wav", Host.Wav(1, 22050, 16, data));
            Build(true);
            Host.OnUI(() => source.LoadAsync(new Uri(name, UriKind.Relative)));

            events.WaitFor(MediaNotification.Completed);
            Assert.Equal(new[] { MediaNotification.Started, MediaNotification.Completed }, events.Notifications.ToArray());
            Assert.Equal(data, output.ToArray());
        }
    }
}
