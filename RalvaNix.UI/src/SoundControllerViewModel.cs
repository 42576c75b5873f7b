/*
 * Exposes a SoundPlayer to the UI. Commands and the scenario start and finish hooks call Play,
 * Pause, Next or Previous. Each call is passed to the UI thread, where IsPlaying is set before the
 * player is called. The player's TrackChanged callback updates CurrentTrackName, from which
 * HasTracks is derived.
 */
using System.Windows.Threading;
using RalvaNix.Core;

namespace RalvaNix.UI
{
	public class SoundControllerViewModel : BaseViewModel
	{
		#region Fields
		private SoundPlayer _soundPlayer;
		private bool _isPlaying;
		private string _currentTrackName;
		#endregion

		#region Commands
		public RelayCommand PlayCommand { get; set; }
		public RelayCommand PauseCommand { get; set; }
		public RelayCommand NextCommand { get; set; }
		public RelayCommand PreviousCommand { get; set; }
		#endregion

		public SoundControllerViewModel()
		{
			_soundPlayer = new SoundPlayer();
			// The player reports null when there is no track, which makes CurrentTrackName null
			// and HasTracks false.
			_soundPlayer.TrackChanged += (currentTrack) => { CurrentTrackName = currentTrack?.FileName; };

			PlayCommand = new RelayCommand((o) => { Play(); });
			PauseCommand = new RelayCommand((o) => { Pause(); });
			NextCommand = new RelayCommand((o) => { Next(); });
			PreviousCommand = new RelayCommand((o) => { Previous(); });

			// With sourceChanged left false, this only stores the parameters and sets the volume.
			// AddTracks then loads the configured directory, or the default one if the configured
			// one is missing.
			ApplyParameters(SettingsModel.Instance.SoundPlayerParameters);
			_soundPlayer.AddTracks(SettingsModel.Instance.SoundPlayerParameters.SoundDirectory);
		}

		public void ScenarioStarted()
		{
			if (!_soundPlayer.Parameters.StartAndStopWithScenario) { return; }

			// Starting a scenario moves to another track and opens it from the beginning, instead
			// of resuming the paused one.
			Next();
		}

		public void ScenarioFinished()
		{
			if (!_soundPlayer.Parameters.StartAndStopWithScenario) { return; }

			Pause();
		}

		public void Play(bool resume = true)
		{
			// MediaPlayer is a dispatcher-bound WPF object, so the player is driven on the UI
			// thread whichever thread calls this.
			SyncNotifyExtension.InvokeInUIThread(() =>
			{
				IsPlaying = true;
				_soundPlayer.Play(resume);
			}, DispatcherPriority.Normal, false);
		}

		public void Pause()
		{
			SyncNotifyExtension.InvokeInUIThread(() =>
			{
				IsPlaying = false;
				_soundPlayer.Pause();
			}, DispatcherPriority.Normal, false);
		}

		public void Next()
		{
			SyncNotifyExtension.InvokeInUIThread(() =>
			{
				IsPlaying = true;
				_soundPlayer.Next();
			}, DispatcherPriority.Normal, false);
		}

		public void Previous()
		{
			SyncNotifyExtension.InvokeInUIThread(() =>
			{
				IsPlaying = true;
				_soundPlayer.Previous();
			}, DispatcherPriority.Normal, false);
		}

		#region Properties
		public bool IsPlaying
		{
			get => _isPlaying;
			set => SetField(ref _isPlaying, value);
		}
		public string CurrentTrackName
		{
			get => _currentTrackName;
			// HasTracks is also notified because it is computed from this field.
			set => SetField(ref _currentTrackName, value, nameof(CurrentTrackName), nameof(HasTracks));
		}
		public bool HasTracks => !string.IsNullOrWhiteSpace(_currentTrackName);
		#endregion

		public void ApplyParameters(SoundPlayerParameters parameters, bool sourceChanged = false)
		{
			// After a directory change, playback pauses and the list reloads. If a track is found,
			// it is opened from its start. The parameters are stored in both cases.
			if (sourceChanged)
			{
				Pause();
				_soundPlayer.AddTracks(parameters.SoundDirectory);
				if (HasTracks)
				{
					Play(false);
				}
			}
			_soundPlayer.ApplyParameters(parameters);
		}
	}
}
