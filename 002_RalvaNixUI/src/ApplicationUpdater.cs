using System;

namespace RalvaNix.UI
{
    /// <summary>
    /// Tells of a new version of the application. Nothing in the program asks for updates, so the
    /// event is never raised.
    /// </summary>
    public static class ApplicationUpdater
    {
        public static event Action<Version> UpdateReceived;
    }
}
