/*
 * Holds a video format's header fields as settable properties. ElementCaptureSource sets Size 40,
 * one plane and 32 bits, and SizeImage to Width * Height * 4, so 320 x 240 gives 307200.
 */
namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Video format: the 40-byte BITMAPINFOHEADER in order.
    /// </summary>
    public class BitmapInfoHeader : IMediaTypeFormat
    {
        public int Size { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public short Planes { get; set; }
        public short BitCount { get; set; }
        public int Compression { get; set; }
        public int SizeImage { get; set; }
        public int XPelsPerMeter { get; set; }
        public int YPelsPerMeter { get; set; }
        public int ClrUsed { get; set; }
        public int ClrImportant { get; set; }
    }
}
