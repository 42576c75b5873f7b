/*
 * Drives a tutorial wizard that starts on the provider's default control. Next with a
 * RemoteControlType argument selects that remote's step set. Next and Back then move through the
 * set and swap CurrentControl. After every move, the navigation flags are raised again because
 * they are computed from the current step index.
 */
using System.Linq;

namespace RalvaNix.UI
{
	public class TutorialViewModel : BaseModalViewModel
	{
		private TutorialProvider _tutorialProvider;
		private TutorialStepSet _currentStepSet;
		private System.Windows.Controls.Control _currentControl;

		#region Commands
		public RelayCommand NextCommand { get; set; }

		public RelayCommand BackCommand { get; set; }
		#endregion

		public TutorialViewModel()
		{
			_tutorialProvider = new TutorialProvider();
			_currentControl = _tutorialProvider.DefaultControl;
		
			NextCommand = new RelayCommand((o) => 
			{
				// Only a RemoteControlType argument switches sets. Any other argument keeps the
				// current set.
				if (o is RemoteControlType remoteControl)
				{
					_currentStepSet = _tutorialProvider.Sets.FirstOrDefault((s) => s.RemoteControl == remoteControl);
				}
				// If GetNext or GetPrevious returns null, the current control stays in place, but
				// the flags are still refreshed.
				var next = _currentStepSet.GetNext();
				if (next != null)
				{
					CurrentControl = next.CreateOrGetControl();
				}
				NotifyProperties();
			});
			BackCommand = new RelayCommand((o) =>
			{
				if (_currentStepSet == null) { return; }
				var previous = _currentStepSet.GetPrevious();
				if (previous != null)
				{
					CurrentControl = previous.CreateOrGetControl();
				}
				NotifyProperties();
			});
		}

		/// <summary>
		/// These three properties have no backing fields, so changes must be announced here by
		/// hand.
		/// </summary>
		private void NotifyProperties()
		{
			OnPropertyChanged(nameof(CanNavigateNext));
			OnPropertyChanged(nameof(IsLastStep));
			OnPropertyChanged(nameof(IsBackNavigationEnabled));
		}

		#region Properties
		/// <summary>
		/// Uses the provider's indexes 0 to 3: Next is available on steps 1 and 2, IsLastStep is
		/// true on step 3, and Back is available on steps 1 to 3.
		/// </summary>
		public bool CanNavigateNext => _currentStepSet != null && _currentStepSet.CurrentStep.Index > 0 && _currentStepSet.CurrentStep.Index < 3;

		public bool IsLastStep => _currentStepSet != null && _currentStepSet.CurrentStep.Index == 3;

		public bool IsBackNavigationEnabled => _currentStepSet != null && _currentStepSet.CurrentStep.Index > 0;

		public System.Windows.Controls.Control CurrentControl
		{
			get => _currentControl;
			set => SetField(ref _currentControl, value);
		}
		#endregion
	}
}
