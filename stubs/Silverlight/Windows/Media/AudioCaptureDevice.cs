// Stand-in for Silverlight's System.Windows.Media.AudioCaptureDevice: a microphone. The plug-in's
// devices do not exist here; this one has no sound (see CaptureSource).
namespace System.Windows.Media
{
    public class AudioCaptureDevice
    {
        internal AudioCaptureDevice()
        {
        }

        /// <summary>
        /// The format captured.
        /// </summary>
        public AudioFormat DesiredFormat { get; set; }
    }
}
