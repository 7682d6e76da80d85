// Stand-in for Silverlight's System.Windows.UIElement: the base of what a filter shows on a page.
// Nothing is laid out or drawn here.
namespace System.Windows
{
    public class UIElement
    {
        /// <summary>
        /// Lays out the element; the stand-in's sizes are always laid out.
        /// </summary>
        public void UpdateLayout()
        {
        }
    }
}
