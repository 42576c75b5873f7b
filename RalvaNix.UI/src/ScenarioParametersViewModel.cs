/*
 * Edits one scenario's parameters in a modal. The constructor takes the localized name, builds
 * lists of every value of the two mode enums and loads the stored parameters from SettingsModel.
 * Parameters is written back only when the dialog closes with a positive result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalvaNix.Core;

namespace RalvaNix.UI
{
	public class ScenarioParametersViewModel : BaseModalViewModel
	{
		private readonly GameScenarioDescription _scenarioDescription;
		private BaseScenarioParameters _parameters;
		private string _scenarioName = "Scenario name";

		public List<NextTargetModeEnum> NextTargetModeList { get; set; }

		public List<HitTargetModeEnum> HitTargetModeList { get; set; }

		public bool HasAvailableParameters { get; set; }

		/// <summary>
		/// Leaves the description, both lists and Parameters unset, with ScenarioName at its
		/// placeholder text.
		/// </summary>
		public ScenarioParametersViewModel()
		{
		}

		public ScenarioParametersViewModel(GameScenarioDescription scenarioDescription)
		{
			_scenarioDescription = scenarioDescription;
			ScenarioName = scenarioDescription.LocalizedName;
			NextTargetModeList = Enum.GetValues(typeof(NextTargetModeEnum)).Cast<NextTargetModeEnum>().ToList();
			HitTargetModeList = Enum.GetValues(typeof(HitTargetModeEnum)).Cast<HitTargetModeEnum>().ToList();
			LoadScenarioParameters();
		}

		#region Properties
		public string ScenarioName
		{
			get => _scenarioName;
			set => SetField(ref _scenarioName, value);
		}

		public BaseScenarioParameters Parameters
		{
			get => _parameters;
			set => SetField(ref _parameters, value);
		}
		#endregion

		protected override void BeforeClose(object commandParameter)
		{
			if (!DialogResult) { return; }

			SettingsModel.Instance.UpdateScenarioParameters(_scenarioDescription, Parameters);
		}

		private void LoadScenarioParameters()
		{
			// A null result or a result of another type fails the pattern, so Parameters stays
			// null and HasAvailableParameters stays false.
			if (!(SettingsModel.Instance.GetScenarioConfiguration(_scenarioDescription) is ScenarioConfiguration configuration)) { return; }

			Parameters = configuration.ScenarioParameters;
			// The value is copied once, with no change notification, so a later change to
			// Parameters does not update it.
			HasAvailableParameters = Parameters.HasAvailableParameters;
		}
	}
}
