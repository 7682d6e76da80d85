// Stand-in for Silverlight's System.Windows.Controls.Image: an element showing an ImageSource;
// nothing is drawn here.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }
}
