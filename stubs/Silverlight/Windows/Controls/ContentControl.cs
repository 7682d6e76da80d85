// Stand-in for Silverlight's System.Windows.Controls.ContentControl: a control showing one content.
namespace System.Windows.Controls
{
    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }
}
