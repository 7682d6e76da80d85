// Stand-in for Silverlight's System.Windows.Media.VideoCaptureDevice: a camera. None exists here.
namespace System.Windows.Media
{
    public class VideoCaptureDevice
    {
    }
}
