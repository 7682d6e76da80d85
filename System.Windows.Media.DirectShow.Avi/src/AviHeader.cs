/*
 * Holds the main AVI header, which the parser reads from the avih chunk with FillType and stores
 * as the value of the hdrl chunk; every field is a 32-bit integer property.
 */
namespace System.Windows.Media.DirectShow.Avi
{
    public class AviHeader
    {
        public int HeaderSize { get; set; }
        public int Delay { get; set; }
        public int DataRate { get; set; }
        public int Padding { get; set; }
        public int Flag { get; set; }
        public int VideoFrames { get; set; }
        public int PreviewFrames { get; set; }
        public int DataStreams { get; set; }
        public int PlaybackBufferSize { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public int TimeScale { get; set; }
        public int FrameRate { get; set; }
        public int StartingTime { get; set; }
        public int Size { get; set; }
    }
}
