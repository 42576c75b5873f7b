/*
 * Holds the choices for a modal that adds a target: fixed lists of target numbers and channels,
 * plus the selected value from each, both starting at 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalvaNix.UI
{
	public class AddTargetViewModel : BaseModalViewModel
	{
		private int _selectedTargetNumber = 1;
		private int _selectedTargetChannel = 1;

		public AddTargetViewModel()
		{
			// Range(1, 50) yields 1 through 50 and Range(1, 5) yields 1 through 5, so the default
			// selection of 1 is the first entry in each list.
			TargetNumbers = Enumerable.Range(1, 50).ToList();
			TargetChannels = Enumerable.Range(1, 5).ToList();
		}

		public int SelectedTargetNumber
		{
			get => _selectedTargetNumber;
			set => SetField(ref _selectedTargetNumber, value); 
		}

		public int SelectedTargetChannel
		{
			get => _selectedTargetChannel;
			set => SetField(ref _selectedTargetChannel, value);
		}

		public List<int> TargetNumbers { get; }

		public List<int> TargetChannels { get; }
	}
}
