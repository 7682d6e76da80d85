using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// The filters of a graph by name, enumerated in the order they were added.
    /// </summary>
    public class FiltersDictionary : IFiltersDictionary
    {
        List<KeyValuePair<string, IBaseFilter>> _filters = new List<KeyValuePair<string, IBaseFilter>>();

        public void Add(string name, IBaseFilter filter)
        {
            if (_filters.Any(f => f.Key == name))
                throw new ArgumentException("A filter with the same name already exists", "name");
            _filters.Add(new KeyValuePair<string, IBaseFilter>(name, filter));
        }

        public IEnumerable<IBaseFilter> Values
        {
            get { return _filters.Select(f => f.Value).ToList(); }
        }

        public void RemoveByValue(IBaseFilter filter)
        {
            _filters.RemoveAll(f => f.Value == filter);
        }

        /// <summary>
        /// Sinks (filters with no output pin) first, then the filters that feed them, going
        /// upstream through the connected input pins; filters reached from no sink come last.
        /// </summary>
        public IEnumerable<IBaseFilter> GetFiltersFromRenderer()
        {
            List<IBaseFilter> all = Values.ToList();
            List<IBaseFilter> ordered = all.Where(f => !f.Pins.Any(p => p.Direction == PinDirection.Output)).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                foreach (IPin pin in ordered[i].Pins.Where(p => p.Direction == PinDirection.Input && p.ConnectedPin != null))
                {
                    IBaseFilter upstream = pin.ConnectedPin.Filter;
                    if (all.Contains(upstream) && !ordered.Contains(upstream))
                        ordered.Add(upstream);
                }
            }
            return ordered.Concat(all.Except(ordered)).ToList();
        }

        public IEnumerator<IBaseFilter> GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
