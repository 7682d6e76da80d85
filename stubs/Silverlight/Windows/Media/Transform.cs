// Stand-in for Silverlight's System.Windows.Media.Transform: a render transform; none is applied.
namespace System.Windows.Media
{
    public class Transform
    {
    }
}
