using System;
using System.Collections.Generic;
using System.IO;

namespace RalvaNix.Core
{
    /// <summary>
    /// Folders of the program, under the user's local application data; each is created when first
    /// used.
    /// </summary>
    public static class PathManager
    {
        public static string RalvaNixDataDirectory =>
            Ensure(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalvaNix"));

        public static string RalvaNixLogDirectory => Ensure(Path.Combine(RalvaNixDataDirectory, "Logs"));

        public static string RalvaNixGameHistoryDirectory => Ensure(Path.Combine(RalvaNixDataDirectory, "GameHistory"));

        public static string RenvilixDefaultBackgroundMusicDirectory => Ensure(Path.Combine(RalvaNixDataDirectory, "Music"));

        /// <summary>
        /// Folder of the bundled tracks among the UI's embedded resources
        /// </summary>
        public static string DefaultBackgroundMusicResourcePath => "Music";

        public static IEnumerable<string> BackgroundMusicFileNames { get; } = new[] { "Track1.mp3", "Track2.mp3" };

        static string Ensure(string directory)
        {
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
