// Stand-in for Silverlight's System.Windows.Media.AudioFormat and WaveFormatType: the format of
// the audio a capture device gives.
namespace System.Windows.Media
{
    public enum WaveFormatType
    {
        Pcm = 1
    }

    public class AudioFormat
    {
        internal AudioFormat(WaveFormatType waveFormat, int channels, int samplesPerSecond, int bitsPerSample)
        {
            WaveFormat = waveFormat;
            Channels = channels;
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = bitsPerSample;
        }

        public WaveFormatType WaveFormat { get; private set; }

        public int Channels { get; private set; }

        public int SamplesPerSecond { get; private set; }

        public int BitsPerSample { get; private set; }
    }
}
