/*
 * A filter whose pins only declare one media type each, so graph tests can connect renderers and
 * other filters without real media. Input pins record the length of every sample they receive.
 * Pins are added inputs first, then outputs, so Pin(index) counts inputs before outputs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Filters;

namespace Tests
{
    /// <summary>
    /// A filter with input pins that take, and output pins that offer, the given media types.
    /// </summary>
    class TestFilter : BaseFilter
    {
        readonly string name;

        /// <summary>
        /// The length of each sample the input pins received.
        /// </summary>
        public readonly List<long> Received = new List<long>();

        public TestFilter(string name, AMMediaType[] inputs, AMMediaType[] outputs)
        {
            this.name = name;
            foreach (AMMediaType type in inputs)
                Pins.Add(new Input(this, type));
            foreach (AMMediaType type in outputs)
                Pins.Add(new Output(this, type));
        }

        /// <summary>
        /// These are shared single instances, so a test that changes them changes them for every
        /// later user.
        /// </summary>
        public static readonly AMMediaType Audio = new AMMediaType() { MajorType = MediaMajorTypes.Audio, SubType = MediaSubTypes.PCM };
        public static readonly AMMediaType Video = new AMMediaType() { MajorType = MediaMajorTypes.Video, SubType = MediaSubTypes.ARGB };

        public override string Name
        {
            get { return name; }
        }

        public IPin Pin(int index)
        {
            return Pins[index];
        }

        class Input : BaseInputPin
        {
            readonly AMMediaType[] types;

            public Input(IBaseFilter filter, AMMediaType type) : base(filter)
            {
                types = new[] { type };
            }

            public override string Name { get { return "in"; } }

            public override IEnumerable<AMMediaType> MediaTypes { get { return types; } }

            public override void Receive(IMediaSample sample)
            {
                // Locks on the list itself, so anyone reading Received should take the same lock.
                // The sample is neither referenced nor released; only its length is kept.
                lock (((TestFilter)Filter).Received)
                    ((TestFilter)Filter).Received.Add(sample.Length);
            }
        }

        class Output : BaseOutputPin
        {
            readonly AMMediaType[] types;

            public Output(IBaseFilter filter, AMMediaType type) : base(filter)
            {
                types = new[] { type };
            }

            public override string Name { get { return "out"; } }

            /// <summary>
            /// Each pin offers or takes exactly the one type it was built with.
            /// </summary>
            public override IEnumerable<AMMediaType> MediaTypes { get { return types; } }
        }
    }
}
