// Stand-in for Silverlight's System.Windows.Duration: the length of a media, as MediaElement gives
// it.
namespace System.Windows
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
            : this()
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }
}
