// Stand-in for Silverlight's System.Windows.Media.Imaging.WriteableBitmap: a bitmap of 32-bit ARGB
// pixels. Rendering an element needs the plug-in's renderer, which does not run here: such a
// bitmap has the element's laid-out size and blank pixels.
namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap : ImageSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(UIElement element, Transform transform)
            : this(SizeOf(element, true), SizeOf(element, false))
        {
        }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        public int[] Pixels { get; private set; }

        /// <summary>
        /// Marks the bitmap to be drawn again; nothing is drawn here.
        /// </summary>
        public void Invalidate()
        {
        }

        static int SizeOf(UIElement element, bool width)
        {
            FrameworkElement framework = element as FrameworkElement;
            if (framework == null)
                return 0;
            return (int)(width ? framework.ActualWidth : framework.ActualHeight);
        }
    }
}
