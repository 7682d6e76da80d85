/*
 * Assembles a wave audio graph each time the page is navigated to. A wave parser source, an audio
 * visualisation filter around a 300 by 200 BarVisualization and a renderer are added, then handed
 * to the viewer with one sample file. The filters stay unconnected until a load completes, when
 * the source is chained through the visualisation into the renderer. Leaving the page requests a
 * stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Navigation;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.UI;

namespace Demo
{
    public partial class WavePage : Page
    {
        FilterGraph graph;
        VideoAudioRenderer videoAudioRenderer;
        WaveSourceParser sourceFilter;
        AudioVisualization audioVisualization;
        public WavePage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.graph = new FilterGraph();
            this.videoAudioRenderer = new VideoAudioRenderer();
            this.graph.AddFilter("render", this.videoAudioRenderer);

            this.sourceFilter = new WaveSourceParser();
            // Subscribed before SetGraph, so the parser carries this handler beside the viewer's
            // own, and connecting happens only for loads without an error.
            this.sourceFilter.LoadCompleted += this.sourceFilter_LoadCompleted;
            this.graph.AddFilter("source", this.sourceFilter);

            BarVisualization visual = new BarVisualization();
            visual.Width = 300;
            visual.Height = 200;
            visual.HorizontalAlignment = HorizontalAlignment.Right;
            this.audioVisualization = new AudioVisualization(visual);
            this.graph.AddFilter("av", this.audioVisualization);

            // The single relative URI is the only item in the viewer's sample list.
            this.gv.SetGraph(this.graph, new Uri("test1.wav", UriKind.Relative));
        }

        void sourceFilter_LoadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // Source to visualisation comes first, then visualisation to renderer, so the
                // audio passes through the bar display on its way out.
                this.graph.ConnectFilters(this.sourceFilter, this.audioVisualization, false);
                this.graph.ConnectFilters(this.audioVisualization, this.videoAudioRenderer, false);
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            this.graph.StopAsync();
        }
    }
}
