namespace System.Windows.Media.DirectShow.UI
{
    /// <summary>
    /// A visualization of the peaks of the spectrum's bands, fed by
    /// AudioPeaksVisualizationInputPin.
    /// </summary>
    public abstract class PeaksVisualization : Visualization
    {
        /// <summary>
        /// Called on the streaming thread; the peaks are drawn on the UI thread.
        /// </summary>
        internal void Update(double[] peaks)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => DrawPeaks(peaks));
        }

        /// <summary>
        /// Draws one peak a band, each from 0 (silence) to 1 (a full-scale tone).
        /// </summary>
        protected abstract void DrawPeaks(double[] peaks);
    }
}
