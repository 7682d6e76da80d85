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
    }
}
