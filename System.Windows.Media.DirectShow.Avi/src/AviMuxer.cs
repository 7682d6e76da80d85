/*
 * Declares a muxer type that has no members.
 */
namespace System.Windows.Media.DirectShow.Avi
{
    public class AviMuxer
    {
    }
}
