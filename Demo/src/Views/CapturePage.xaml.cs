/*
 * Builds a capture graph on each navigation to the page. A source that captures the border element
 * feeds a renderer over a video connection, and the graph goes to the shared viewer and starts
 * running at once. Leaving the page requests a stop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;

namespace Demo
{
    public partial class CapturePage : Page
    {
        FilterGraph graph;
        VideoAudioRenderer videoAudioRenderer;
        ElementCaptureSource captureSource;

        public CapturePage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A fresh graph is made on each navigation; the previous one is only stopped, not
            // reused.
            this.graph = new FilterGraph();

            this.captureSource = new ElementCaptureSource();
            this.graph.AddFilter("capture", this.captureSource);

            this.videoAudioRenderer = new VideoAudioRenderer();
            this.graph.AddFilter("render", this.videoAudioRenderer);

            this.graph.ConnectFilters(this.captureSource, this.videoAudioRenderer, MediaMajorTypes.Video);

            // No samples are passed, so sources is null and the viewer's sample list stays empty.
            this.gv.SetGraph(this.graph, null);

            // update the layout so that the width has a proper value
            this.border.UpdateLayout();
            this.captureSource.SetElement(this.border, 12);
            this.graph.RunAsync();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            this.graph.StopAsync();
        }
    }
}
