using System.Collections.Generic;
using System.Windows.Media.DirectShow.UI;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Input pin of AudioVisualization: takes 16-bit PCM, turns each block it receives into a
    /// magnitude spectrum whose band peaks go to the visualization, and passes the audio unchanged
    /// to the filter's output pin.
    /// </summary>
    public class AudioPeaksVisualizationInputPin : BaseInputPin
    {
        /// <summary>
        /// Frames of a transform: the first of each block, mixed to mono; a shorter block is
        /// padded with silence.
        /// </summary>
        const int TransformSize = 1024;
        const int Bands = 16;
        AudioVisualization filter;
        PeaksVisualization visualization;
        AMMediaType[] _mediaTypes = new AMMediaType[] { new AMMediaType() { MajorType = MediaMajorTypes.Audio, SubType = MediaSubTypes.PCM } };

        public AudioPeaksVisualizationInputPin(AudioVisualization filter, PeaksVisualization visualization)
            : base(filter)
        {
            this.filter = filter;
            this.visualization = visualization;
        }

        public override string Name
        {
            get { return "Audio input"; }
        }

        public override IEnumerable<AMMediaType> MediaTypes
        {
            get { return _mediaTypes; }
        }

        AudioVisualizationOutputPin OutputPin
        {
            get { return (AudioVisualizationOutputPin)filter.OutputPin; }
        }

        /// <summary>
        /// The output pin takes the upstream format here, before any run, so that the pin
        /// downstream finds it in the connected media type.
        /// </summary>
        protected override void ReceiveConnection(IPin connector, AMMediaType mediaType)
        {
            base.ReceiveConnection(connector, mediaType);
            OutputPin.Format = (WaveFormatExtensible)mediaType.Format;
        }

        public override void Receive(IMediaSample sample)
        {
            WaveFormatExtensible format = (WaveFormatExtensible)ConnectedMediaType.Format;
            double[] re = new double[TransformSize];
            double[] im = new double[TransformSize];
            int frames = Math.Min(TransformSize, (int)sample.Length / format.BlockAlign);
            for (int i = 0; i < frames; i++)
                for (int c = 0; c < format.Channels; c++)
                    re[i] += BitConverter.ToInt16(sample.Data, i * format.BlockAlign + c * 2) / 32768.0 / format.Channels;
            Transform(re, im);

            // A full-scale sine gives a magnitude of 1 at its bin.
            double[] peaks = new double[Bands];
            for (int i = 0; i < TransformSize / 2; i++)
            {
                int band = i * Bands / (TransformSize / 2);
                peaks[band] = Math.Max(peaks[band], Math.Sqrt(re[i] * re[i] + im[i] * im[i]) * 2 / TransformSize);
            }
            visualization.Update(peaks);

            OutputPin.ProcessSample(sample);
        }

        public override void EndOfStream()
        {
            OutputPin.Flush();
            OutputPin.DeliverEndOfStream();
        }

        /// <summary>
        /// In-place radix-2 fast Fourier transform; the length is a power of 2.
        /// </summary>
        static void Transform(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j |= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int length = 2; length <= n; length <<= 1)
            {
                for (int k = 0; k < length / 2; k++)
                {
                    double wr = Math.Cos(-2 * Math.PI * k / length);
                    double wi = Math.Sin(-2 * Math.PI * k / length);
                    for (int a = k; a < n; a += length)
                    {
                        int b = a + length / 2;
                        double xr = re[b] * wr - im[b] * wi;
                        double xi = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - xr;
                        im[b] = im[a] - xi;
                        re[a] += xr;
                        im[a] += xi;
                    }
                }
            }
        }
    }
}
