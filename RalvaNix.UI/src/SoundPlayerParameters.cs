/*
 * Background-music settings: the source folder, random or ordered track changes, whether playback
 * follows scenario start and finish, and the volume as a percentage.
 */
using Newtonsoft.Json;

namespace RalvaNix.UI
{
	public class SoundPlayerParameters
	{
		public SoundPlayerParameters()
		{
		}

		public SoundPlayerParameters(string soundDirectory, bool playNextTrackAtRandom, bool startAndStopWithScenario, int volumePercent)
		{
			SoundDirectory = soundDirectory;
			PlayNextTrackAtRandom = playNextTrackAtRandom;
			StartAndStopWithScenario = startAndStopWithScenario;
			VolumePercent = volumePercent;
		}

		public string SoundDirectory { get; set; }

		public bool PlayNextTrackAtRandom { get; set; }

		public bool StartAndStopWithScenario { get; set; }

		public int VolumePercent { get; set; }

		/// <summary>
		/// One shared instance with no folder, so SoundPlayer falls back to its default directory.
		/// It uses ordered playback, follows scenarios and sets volume 50.
		/// </summary>
		public static SoundPlayerParameters Default { get; } = new SoundPlayerParameters(null, false, true, 50);
	}
}
