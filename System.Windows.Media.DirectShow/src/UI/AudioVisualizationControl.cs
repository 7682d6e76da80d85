using System.Windows.Controls;

namespace System.Windows.Media.DirectShow.UI
{
    /// <summary>
    /// Hosts the visualization of an AudioVisualization filter as its content.
    /// </summary>
    public class AudioVisualizationControl : ContentControl
    {
    }
}
