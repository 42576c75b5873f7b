/*
 * Wraps one audio file path. FileName is the name with its extension, or null for a blank path.
 */
using System.IO;

namespace RalvaNix.UI
{
	public class SoundPlayerTrack
	{
		public SoundPlayerTrack(string filePath)
		{
			FilePath = filePath;
		}

		public string FilePath { get; }
		public string FileName => string.IsNullOrWhiteSpace(FilePath) ? null : Path.GetFileName(FilePath);
	}
}
