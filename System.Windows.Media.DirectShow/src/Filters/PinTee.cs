using System.Linq;
using System.Windows.Media.DirectShow.Pins;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Infinite pin tee: one input, and outputs of which one is always free; connecting it adds
    /// the next. Each sample received goes to every connected output.
    /// </summary>
    public class PinTee : BaseFilter
    {
        public PinTee()
        {
            InputPin = new PinTeeInputPin(this);
            Pins.Add(InputPin);
            AddFreeOutput();
        }

        #region IFilter Members

        public override string Name
        {
            get { return "Infinite pin tee"; }
        }

        #endregion

        internal PinTeeInputPin InputPin { get; private set; }

        /// <summary>
        /// Adds an output pin unless one is still free.
        /// </summary>
        internal void AddFreeOutput()
        {
            if (!Pins.Any(p => p.Direction == PinDirection.Output && p.ConnectedPin == null))
                Pins.Add(new PinTeeOutputPin(this, "Output" + Pins.Count));
        }
    }
}
