namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Media events. Complete and EC_COMPLETE name Completed, EC_USERABORT names Stopped.
    /// </summary>
    public enum MediaNotification
    {
        Started,
        Paused,
        Stopping,
        Stopped,
        Completed,
        Error,
        Complete = Completed,
        EC_COMPLETE = Completed,
        EC_USERABORT = Stopped
    }
}
