/*
 * Captures the rendered text element as video and shows it through a renderer. The graph is built,
 * and the source connected to the renderer's video input, in the constructor. The element is
 * attached to the source, and the graph run, only after the page's Loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.DirectShow.Avi;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.Ogg;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.UI;

namespace Test
{
    public partial class ElementCapturePage : UserControl
    {
        FilterGraph graph;
        ElementCaptureSource sourceFilter;

        public ElementCapturePage()
        {
            InitializeComponent();

            graph = new FilterGraph();

            sourceFilter = new ElementCaptureSource();
            graph.AddFilter("source", sourceFilter);

            VideoAudioRenderer render = new VideoAudioRenderer();
            graph.AddFilter("render", render);
            
            // The connection is made before any element is set; the element is supplied later, in
            // the Loaded handler.
            graph.ConnectFilters(sourceFilter, render, MediaMajorTypes.Video);

            video.Child = render.UIElement;

            this.Loaded += new RoutedEventHandler(ElementCapturePage_Loaded);
        }

        void ElementCapturePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Layout is updated first so the text element is measured and arranged before it is
            // handed to the capture source.
            text.UpdateLayout();
            sourceFilter.SetElement(text, 12);

            graph.RunAsync();
        }
    }
}
