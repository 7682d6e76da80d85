/*
 * Declares an empty type with no members, state or behaviour.
 */
using System.Windows.Media.DirectShow.Filters;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviMuxer
    {
    }
}
