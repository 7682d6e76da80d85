/*
 * Defines the media type that pins offer and connect with, plus fixed GUIDs for its major type and
 * subtype. BasePin.QueryAccept matches a type only by MajorType and SubType, so FourCC, Format and
 * the sample fields don't decide whether a connection is accepted.
 */
using System;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Describes the data a pin carries: its major type, subtype, FourCC and format block.
    /// </summary>
    public class AMMediaType
    {
        public Guid MajorType { get; set; }
        public Guid SubType { get; set; }
        public FourCC FourCC { get; set; }
        /// <summary>
        /// Receivers cast this to a concrete format, such as WaveFormatExtensible for PCM audio or
        /// BitmapInfoHeader for video.
        /// </summary>
        public IMediaTypeFormat Format { get; set; }
        public int SampleSize { get; set; }
        public bool FixedSizeSamples { get; set; }
    }

    public static class MediaMajorTypes
    {
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubTypes
    {
        public static readonly Guid PCM = new Guid("00000001-0000-0010-8000-00AA00389B71");
        public static readonly Guid ARGB = new Guid("773C9AC0-3274-11D0-B724-00AA006C1A01");
        public static readonly Guid RGB24 = new Guid("E436EB7D-524F-11CE-9F53-0020AF0BA770");
        /// <summary>
        /// Guid.Empty, which is also what MajorType and SubType hold on a new AMMediaType.
        /// </summary>
        public static readonly Guid Unknown = Guid.Empty;
    }
}
