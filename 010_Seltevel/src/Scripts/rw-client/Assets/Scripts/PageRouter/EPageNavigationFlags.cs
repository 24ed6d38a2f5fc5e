namespace Seltevel
{
    /// <summary>
    /// How a navigation treats the history. The low four bits are one choice, compared whole; LockCanvas is a flag
    /// beside them.
    /// </summary>
    [System.Flags]
    public enum EPageNavigationFlags
    {
        /// <summary>Push the page on the history.</summary>
        Top = 0,
        /// <summary>Remove every page before.</summary>
        ClearHistory = 1,
        /// <summary>Replace the page on top.</summary>
        ClearBefore = 2,
        /// <summary>Remove the earlier copy of the same URL and everything above it.</summary>
        ClearMatchUrl = 3,
        /// <summary>Keep the current page from taking input while the next one loads.</summary>
        LockCanvas = 0x10,
    }
}
