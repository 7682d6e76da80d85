// Stand-in for Silverlight's System.Windows.Media.CaptureDeviceConfiguration: the plug-in's
// capture devices. Here the default microphone is a device of no sound (see CaptureSource).
namespace System.Windows.Media
{
    public static class CaptureDeviceConfiguration
    {
        /// <summary>
        /// A new default microphone: mono 16-bit PCM at 44,100 samples a second.
        /// </summary>
        public static AudioCaptureDevice GetDefaultAudioCaptureDevice()
        {
            return new AudioCaptureDevice() { DesiredFormat = new AudioFormat(WaveFormatType.Pcm, 1, 44100, 16) };
        }
    }
}
