/*
 * Builds the tutorial's step sets, one for each of four remote control types. Each set holds steps
 * indexed 0 to 3, and each step is tied to a control type. Every set starts with the same
 * SelectRemoteControl step, whose control is created here as DefaultControl.
 */
using System.Collections.Generic;
using RalvaNix.Core;

namespace RalvaNix.UI
{
	public class TutorialProvider
	{
		public TutorialProvider()
		{
			Sets = new List<TutorialStepSet>();

			// This one step object is placed first in all four sets, so each set begins from the
			// same step instance.
			var defaultStep = new TutorialStep(0, typeof(SelectRemoteControl));
			DefaultControl = defaultStep.CreateOrGetControl();

			Sets.Add(new TutorialStepSet(RemoteControlType.UniversalRemote, new TutorialStep[]{
			defaultStep,
			new TutorialStep(1, typeof(UniversalRemoteStep1Control)),
			new TutorialStep(2, typeof(UniversalRemoteStep2Control)),
			new TutorialStep(3, typeof(UniversalRemoteStep3Control)),
			}));
			Sets.Add(new TutorialStepSet(RemoteControlType.SmartNanoRemote, new TutorialStep[]{
			defaultStep,
			new TutorialStep(1, typeof(SmartNanoRemoteStep1Control)),
			new TutorialStep(2, typeof(SmartNanoRemoteStep2Control)),
			new TutorialStep(3, typeof(SmartNanoRemoteStep3Control)),
			}));
			Sets.Add(new TutorialStepSet(RemoteControlType.SmartProRemote, new TutorialStep[]{
			defaultStep,
			new TutorialStep(1, typeof(SmartProRemoteStep1Control)),
			new TutorialStep(2, typeof(SmartProRemoteStep2Control)),
			new TutorialStep(3, typeof(SmartProRemoteStep3Control)),
			}));
			Sets.Add(new TutorialStepSet(RemoteControlType.ProRemote2014, new TutorialStep[]{
			defaultStep,
			new TutorialStep(1, typeof(ProRemote2014Step1Control)),
			new TutorialStep(2, typeof(ProRemote2014Step2Control)),
			new TutorialStep(3, typeof(ProRemote2014Step3Control)),
			}));
		}

		public System.Windows.Controls.Control DefaultControl { get; set; }

		public List<TutorialStepSet> Sets { get; set; }
	}
}
