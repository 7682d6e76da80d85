/*
 * Builds a filter graph when the page is shown, with an Ogg Vorbis decoder feeding a wave writer
 * that feeds a file writer. The three filters are added on navigation, but they are linked only
 * after the decoder reports a load that finished without error. The graph and two relative Ogg
 * URIs go to gv, and the graph is stopped when the user leaves the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Ogg;
using System.Windows.Media.DirectShow.Filters;

namespace Demo
{
    public partial class WaveWriterPage : Page
    {
        FilterGraph graph;
        OggVorbisDecoder sourceFilter;
        WaveWriter waveWriter;
        FileWriter fileWriter;

        public WaveWriterPage()
        {
            InitializeComponent();
        }

        // Executes when the user navigates to this page.
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            graph = new FilterGraph();

            sourceFilter = new OggVorbisDecoder();
            // The filter links are made in this handler, so they wait until the decoder's load
            // completes.
            sourceFilter.LoadCompleted += sourceFilter_LoadCompleted;
            graph.AddFilter("source", sourceFilter);

            waveWriter = new WaveWriter();
            graph.AddFilter("wave", waveWriter);

            fileWriter = new FileWriter();
            graph.AddFilter("file", fileWriter);

            gv.SetGraph(graph, new Uri[] { new Uri("test1.ogg", UriKind.Relative), new Uri("test2.ogg", UriKind.Relative) });
        }

        private void sourceFilter_LoadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // On a failed load, the filters stay in the graph but are never connected.
            if (e.Error == null)
            {
                graph.ConnectFilters(sourceFilter, waveWriter, false);
                // Links are made in stream order: decoder output first, then wave writer to file
                // writer.
                graph.ConnectFilters(waveWriter, fileWriter, false);
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            graph.StopAsync();
        }
    }
}
