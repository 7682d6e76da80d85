using System.Windows.Controls;

namespace System.Windows.Media.DirectShow.UI
{
    /// <summary>
    /// A control that shows the audio passing through its filter.
    /// </summary>
    public abstract class Visualization : ContentControl
    {
        /// <summary>
        /// The filter feeding this visualization, set by AudioVisualization.
        /// </summary>
        public IBaseFilter Filter { get; set; }
    }
}
