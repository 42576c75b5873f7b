/*
 * Plays .mp3 files from a directory tree through a WPF MediaPlayer, keeping a track list and a
 * current track. AddTracks builds the list and selects the first track. Next and Previous pick
 * another track, either in order or at random, and reopen it. Because the end of each track
 * triggers Next, playback continues until paused. Every track change is reported through
 * TrackChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using RalvaNix.Core;

namespace RalvaNix.UI
{
	public class SoundPlayer
	{
		private List<string> _allowedExtensions = new List<string> { ".mp3" };
		private MediaPlayer _player;
		private List<SoundPlayerTrack> _tracks;
		private SoundPlayerTrack _currentTrack;
		public Action<SoundPlayerTrack> TrackChanged;
		private static string _defaultSoundDirectory = PathManager.RenvilixDefaultBackgroundMusicDirectory;
		public SoundPlayerParameters Parameters { get; private set; }

		public SoundPlayer()
		{
			_player = new MediaPlayer();
			Parameters = SoundPlayerParameters.Default;
			// The end of a track starts the next one, so playback runs continuously.
			_player.MediaEnded += (s, e) => { Next(); };

			// If the default music directory has no files, the embedded music resources named in
			// PathManager are written into it.
			if (Directory.GetFiles(_defaultSoundDirectory).Length == 0)
			{
				var resourcePath = $"RalvaNix.UI.Resources.{PathManager.DefaultBackgroundMusicResourcePath}";
				foreach (var file in PathManager.BackgroundMusicFileNames)
				{
					var resource = $"{resourcePath}.{file}";
					var destination = Path.Combine(PathManager.RenvilixDefaultBackgroundMusicDirectory, file);
					ResourceHelper.SaveEmbeddedResourceAsFile(resource, destination);
				}
			}
		}

		public void AddTracks(string directory)
		{
			// Reset first so that a missing directory leaves an empty list and no current track
			// instead of the previous ones.
			_tracks = new List<SoundPlayerTrack>();
			
			// A missing directory falls back to the default one. If that is missing as well, the
			// player reports no current track.
			if (!Directory.Exists(directory))
			{
				directory = _defaultSoundDirectory;
				if (!Directory.Exists(directory))
				{
					_currentTrack = null;
					TrackChanged?.Invoke(_currentTrack);
					return;
				}
			}

			// AllDirectories includes files in subfolders.
			var files = Directory.GetFiles(directory, "*", System.IO.SearchOption.AllDirectories);

			// The extension is lowercased before the check, so "Song.MP3" is kept and ".wav" files
			// are dropped.
			_tracks = files.Where(f => _allowedExtensions.Contains(Path.GetExtension(f).ToLower()))
				.Select(f => new SoundPlayerTrack(f))
				.ToList();

			_currentTrack = _tracks.FirstOrDefault();
			TrackChanged?.Invoke(_currentTrack);
		}

		public void ApplyParameters(SoundPlayerParameters parameters)
		{
			Parameters = parameters;
			// For example, VolumePercent 50 becomes a MediaPlayer volume of 0.5.
			_player.Volume = Parameters.VolumePercent / 100.0;
		}

		public void Play(bool resume = true)
		{
			// TrackChanged fires before the checks, so listeners see null when there is no track
			// to play.
			TrackChanged?.Invoke(_currentTrack);
			if (_currentTrack == null) { return; }
			if (!File.Exists(_currentTrack.FilePath)) { return; }
			// A file is opened when no media is loaded or resume is false. Otherwise Play
			// continues the loaded media from where Pause left it.
			if (!_player.HasAudio || !resume)
			{
				_player.Open(new Uri(_currentTrack.FilePath));
			}
			_player.Play();
		}

		public void Pause()
		{
			if (_player.CanPause)
			{
				_player.Pause();
			}
		}

		public void Previous()
		{
			// With PlayNextTrackAtRandom set, Previous also picks at random instead of stepping
			// back through the list.
			_currentTrack = Parameters.PlayNextTrackAtRandom ? RandomProvider.GetRandomItemFromList<SoundPlayerTrack>(_tracks) : _tracks.GetPreviousUsingCycle(_currentTrack);
			Play(false);
		}

		public void Next()
		{
			_currentTrack = Parameters.PlayNextTrackAtRandom ? RandomProvider.GetRandomItemFromList<SoundPlayerTrack>(_tracks) : _tracks.GetNextUsingCycle(_currentTrack);
			Play(false);
		}
	}
}
