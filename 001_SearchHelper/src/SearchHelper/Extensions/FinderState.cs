namespace SearchHelper.Extensions
{
    public enum FinderState
    {
        Free,
        /// <summary>
        /// A finder that ended its search or clean is free again: one state under two names.
        /// </summary>
        Idle = Free,
        WillBeStarted,
        Scanning,
        Paused,
        Cleaning
    }
}
