/*
 * Shows audio in a UI control. The visualization becomes the control's content and gets a
 * back-reference to this filter. An input pin built for the visualization's type feeds it, and an
 * output pin is added after it.
 */
using System.Windows.Controls;
using System.Windows.Media.DirectShow.UI;

namespace System.Windows.Media.DirectShow.Filters
{
    public class AudioVisualization : BaseFilter, IUIElement
    {
        private AudioVisualizationControl control;

        public AudioVisualization(Visualization visualization)
        {
            control = new AudioVisualizationControl();
            control.Content = visualization;
            // Back-reference so the visualization can reach its filter.
            visualization.Filter = this;

            // Only PeaksVisualization gets an input pin; any other type throws after the control
            // and back-reference are already set.
            if (visualization is PeaksVisualization)
                InputPin = new AudioPeaksVisualizationInputPin(this, visualization as PeaksVisualization);
            else throw new NotSupportedException("This visualization is not supported");


            OutputPin = new AudioVisualizationOutputPin(this);

            Pins.Add(InputPin);
            Pins.Add(OutputPin);

        }

        #region IFilter Members

        /// <summary>
        /// Return filter name
        /// </summary>
        public override string Name
        {
            get { return "Audio visualization"; }
        }

        #endregion

        public IPin InputPin { get; set; }

        public IPin OutputPin { get; set; }

        public Visualization Visualization
        {
            // Swaps the shown content only; the input pin and back-reference set in the
            // constructor stay unchanged.
            set { control.Content = value; }
        }

        #region IUIElement Members

        public System.Windows.UIElement UIElement
        {
            get { return control; }
        }

        #endregion
    }
}
