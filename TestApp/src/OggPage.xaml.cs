/*
 * Decodes an Ogg Vorbis file bundled with the app and plays it through a bar visualization to the
 * renderer. Loading starts in the constructor. Load completion connects decoder, visualization and
 * renderer, and starts the graph immediately. The buttons stop the graph, toggle pause, or run it
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.DirectShow.Avi;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.Ogg;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.UI;
using System.ComponentModel;

namespace Test
{
    public partial class OggPage : UserControl
    {
        FilterGraph graph;
        WaveWriter writer;
        OggVorbisDecoder sourceFilter;
        VideoAudioRenderer videoAudioRenderer;
        AudioVisualization audioVisualization;

        public OggPage()
        {
            InitializeComponent();

            graph = new FilterGraph();

            videoAudioRenderer = new VideoAudioRenderer();
            graph.AddFilter("render", videoAudioRenderer);

            sourceFilter = new OggVorbisDecoder();
            sourceFilter.LoadCompleted += new AsyncCompletedEventHandler(sourceFilter_LoadCompleted);
            // The relative URI names the bundled file test1.ogg. The connections wait for
            // LoadCompleted.
            sourceFilter.LoadAsync(new Uri("test1.ogg", UriKind.Relative));
            graph.AddFilter("source", sourceFilter);

            Visualization visualization = new BarVisualization();
            audioVisualization = new AudioVisualization(visualization);
            v.Child = audioVisualization.UIElement;
            graph.AddFilter("av", audioVisualization);
        }

        void sourceFilter_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            graph.ConnectFilters(sourceFilter, audioVisualization);
            graph.ConnectFilters(audioVisualization, videoAudioRenderer);
            // Playback starts automatically once the decoder has loaded.
            graph.RunAsync();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            graph.StopAsync();
        }

        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Running, including Stopped, leads to RunAsync, so this button
            // also restarts a stopped graph.
            if (graph.State == FilterState.Running)
                graph.PauseAsync();
            else
                graph.RunAsync();
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            // The graph runs whatever its current state, using the connections made after loading.
            graph.RunAsync();
        }

    }
}
