using System;

namespace RalvaNix.UI
{
    /// <summary>
    /// Stand-in for the maker's update service, which can't be had here. It tells of a new version
    /// of the application; nothing in the program asks for updates, so the event is never raised.
    /// </summary>
    public static class ApplicationUpdater
    {
        public static event Action<Version> UpdateReceived;
    }
}
