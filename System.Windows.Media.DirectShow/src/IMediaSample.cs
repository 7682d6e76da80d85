using System;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Reference counting of a shared object.
    /// </summary>
    public interface IUnknown
    {
        void AddRef();
        void Release();
    }

    /// <summary>
    /// A buffer of media data. Length is the count of valid bytes in Data; media times are byte
    /// positions in the stream, StartTime and EndTime the times they are played at.
    /// </summary>
    public interface IMediaSample : IUnknown
    {
        byte[] Data { get; }
        AMMediaType MediaType { get; set; }
        long Length { get; set; }
        long StartMediaTime { get; set; }
        long EndMediaTime { get; set; }
        TimeSpan StartTime { get; set; }
        TimeSpan EndTime { get; set; }
    }
}
