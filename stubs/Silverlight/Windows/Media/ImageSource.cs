// Stand-in for Silverlight's System.Windows.Media.ImageSource: what an Image shows.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
