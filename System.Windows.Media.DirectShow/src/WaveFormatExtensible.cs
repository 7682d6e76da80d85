namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Audio format in WAVEFORMATEX order, the order FillType and WriteType follow.
    /// </summary>
    public class WaveFormatExtensible : IMediaTypeFormat
    {
        public short FormatTag { get; set; }
        public short Channels { get; set; }
        public int SamplesPerSec { get; set; }
        public int AverageBytesPerSecond { get; set; }
        public short BlockAlign { get; set; }
        public short BitsPerSample { get; set; }
        public short Size { get; set; }

        /// <summary>
        /// The media type of PCM audio of these channels, rate and sample size, whose format's
        /// block align and byte rate follow from them.
        /// </summary>
        internal static AMMediaType PcmMediaType(short channels, int samplesPerSec, short bitsPerSample)
        {
            WaveFormatExtensible format = new WaveFormatExtensible();
            format.FormatTag = 1;
            format.Channels = channels;
            format.SamplesPerSec = samplesPerSec;
            format.BitsPerSample = bitsPerSample;
            format.BlockAlign = (short)(channels * bitsPerSample / 8);
            format.AverageBytesPerSecond = samplesPerSec * format.BlockAlign;

            AMMediaType mediaType = new AMMediaType();
            mediaType.MajorType = MediaMajorTypes.Audio;
            mediaType.SubType = MediaSubTypes.PCM;
            mediaType.FixedSizeSamples = true;
            mediaType.Format = format;
            mediaType.SampleSize = format.BlockAlign;
            return mediaType;
        }
    }
}
