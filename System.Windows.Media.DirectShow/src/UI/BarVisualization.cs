using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace System.Windows.Media.DirectShow.UI
{
    /// <summary>
    /// Paints one bar a band into a bitmap of the control's Width and Height, each as high as its
    /// band's peak.
    /// </summary>
    public class BarVisualization : PeaksVisualization
    {
        const int BarColor = unchecked((int)0xFF3090FF);
        Image image = new Image();
        WriteableBitmap bitmap;

        /// <summary>
        /// The size is a default that the page may change.
        /// </summary>
        public BarVisualization()
        {
            Width = 256;
            Height = 128;
            Content = image;
        }

        protected override void DrawPeaks(double[] peaks)
        {
            int width = (int)Width;
            int height = (int)Height;
            if (bitmap == null || bitmap.PixelWidth != width || bitmap.PixelHeight != height)
                image.Source = bitmap = new WriteableBitmap(width, height);

            // Each bar leaves its last column blank, so that bars stand apart.
            int barWidth = width / peaks.Length;
            for (int x = 0; x < width; x++)
            {
                double peak = x / barWidth < peaks.Length && x % barWidth < barWidth - 1 ? peaks[x / barWidth] : 0;
                int top = height - (int)(Math.Min(peak, 1) * height);
                for (int y = 0; y < height; y++)
                    bitmap.Pixels[y * width + x] = y >= top ? BarColor : 0;
            }
            bitmap.Invalidate();
        }
    }
}
