using System.Collections.Generic;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// The pins of a filter, in the order they were added.
    /// </summary>
    public class PinsCollection : List<IPin>, IPinsEnumerable
    {
    }
}
