/*
 * Lets the user pick an AVI file and loads it into a splitter inside a freshly built graph. Once
 * loading completes, it lists the media types of each splitter pin. The audio stream is connected
 * to a renderer only if some pin offers PCM, and then the graph is run. Every successful pick
 * replaces the graph, splitter and renderer fields, so the completion handler always works on the
 * latest set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.DirectShow.Avi;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow;

namespace Test
{
    public partial class AviPage : UserControl
    {
        FilterGraph graph;
        AviSourceSplitter sourceFilter;
        VideoAudioRenderer render;

        public AviPage()
        {
            InitializeComponent();
        }

        void sourceFilter_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                var sb = new StringBuilder();
                foreach (var pin in sourceFilter.Pins)
                {
                    // Only the first media type of each pin is reported. The FourCC line is
                    // skipped when that code is four null characters.
                    var fourCC = pin.MediaTypes.First().FourCC;
                    sb.AppendFormat("MajorType: {0}\r\n", pin.MediaTypes.First().MajorType);
                    sb.AppendFormat("SubType: {0}\r\n", pin.MediaTypes.First().SubType);
                    if (fourCC != "\0\0\0\0")
                        sb.AppendFormat("FourCC: {0}\r\n", fourCC);
                    sb.AppendLine("==========================================");
                }
                MessageBox.Show(sb.ToString());
                // The PCM check searches the media types of all pins, not only the first type of
                // each pin.
                if (sourceFilter.Pins.SelectMany(p => p.MediaTypes).Any(p => p.SubType.Equals(MediaSubTypes.PCM)))
                    graph.ConnectFilters(sourceFilter, render, MediaMajorTypes.Audio);
                else
                    MessageBox.Show("Only PCM audio stream is supported");
                // The graph is run even when no audio connection was made.
                graph.RunAsync();
            }
            else
            {
                MessageBox.Show(string.Format("Error: {0}", e.Error.Message));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The previous graph is stopped before the dialog opens. If the dialog is cancelled,
            // the old fields stay in place, stopped.
            if (graph != null)
                graph.StopAsync();
            var openFile = new OpenFileDialog();
            openFile.Filter = "AVI file (*.avi)|*.avi";
            if (openFile.ShowDialog() == true)
            {
                graph = new FilterGraph();

                sourceFilter = new AviSourceSplitter();
                // The completion handler is attached before LoadAsync starts, so the completion
                // event cannot be missed.
                sourceFilter.LoadCompleted += new AsyncCompletedEventHandler(sourceFilter_LoadCompleted);
                graph.AddFilter("source", sourceFilter);

                render = new VideoAudioRenderer();
                graph.AddFilter("render", render);

                // The splitter reads from the stream opened on the chosen file. Connecting and
                // running happen in sourceFilter_LoadCompleted.
                sourceFilter.LoadAsync(openFile.File.OpenRead());
            }
        }
    }
}
