/*
 * Runs an endless light and display demo on every entry in _targets while the scenario is started,
 * ignoring shots. A pool-thread loop repeats one cycle: backlight colours at several brightness
 * levels, then six blink modes, then segment indicator modes and animations. Every step checks the
 * inherited _isStarted flag, directly or through IsStarted. When the scenario is no longer
 * started, the current step ends early and the targets are switched off. StopWorker switches them
 * off as well.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RalvaNix.Core;

namespace RalvaNix.UI
{
	public class ProductionTestsShootingRangeScenario : GameScenario
	{
		public ProductionTestsShootingRangeScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription)
		{
			// No start delay. One cycle takes about 35 s (5.5 s of colours, 6 s of blink modes, a
			// 1 s pause and about 23 s of segment steps), far less than the one-day duration.
			TimeToStart = TimeSpan.Zero;
			GameDuration = TimeSpan.FromDays(1);
		}

		/// <summary>
		/// Hits have no effect on this scenario; the override does nothing.
		/// </summary>
		protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
		{

		}

		protected override void StartWorker()
		{
			// StartWorker returns at once. The loop waits 1 s before the first cycle and exits
			// when IsStarted returns false between cycles.
			Task.Run(()=>
			{
				Thread.Sleep(1000);
				while (IsStarted())
				{
					RunNextCycle();
				}
			});
		}

		private void RunNextCycle()
		{
			var backlightPause = 500;
			var color = new BacklightRgbColor();
			ChangeBlinkMode(BlinkModeEnum.Permanent);

			for (int i = 1; i < 3; i++)
			{
				// Casting 1 and 2 shows white at two brightness values, while the red, green and
				// blue loops use 1 to 3. That makes 11 steps of 500 ms, or 5.5 s. ChangeColor does
				// the stop check itself, so these loops have none.
				color.TurnWhite((BackLightBrightnessEnum)i);
				ChangeColor(color);
				Thread.Sleep(backlightPause);
			}

			for (int i = 1; i < 4; i++)
			{
				color.TurnRed((BackLightBrightnessEnum)i);
				ChangeColor(color);
				Thread.Sleep(backlightPause);
			}

			for (int i = 1; i < 4; i++)
			{
				color.TurnGreen((BackLightBrightnessEnum)i);
				ChangeColor(color);
				Thread.Sleep(backlightPause);
			}

			for (int i = 1; i < 4; i++)
			{
				color.TurnBlue((BackLightBrightnessEnum)i);
				ChangeColor(color);
				Thread.Sleep(backlightPause);
			}

			RunBlinkModeEnumeration();

			// Both the backlight and the segment indicator are blank for 1 s between the colour
			// part and the segment part.
			SwitchOffTargets();
			Thread.Sleep(1000);

			RunSegmentIndicatorEnumeration();
		}

		/// <summary>
		/// Shows four static modes for 1 s each, then runs five animations, each followed by 0.5 s.
		/// The check after every step ends the sequence as soon as the scenario stops, and that
		/// check also switches the targets off.
		/// </summary>
		private void RunSegmentIndicatorEnumeration()
		{
			var segmentPause = 500;
			ChangeSegmentIndicator(SegmentIndicatorModeEnum.Zeros);
			Thread.Sleep(segmentPause * 2);
			if (!IsStarted())
			{
				return;
			}

			ChangeSegmentIndicator(SegmentIndicatorModeEnum.Eights);
			Thread.Sleep(segmentPause * 2);
			if (!IsStarted())
			{
				return;
			}

			ChangeSegmentIndicator(SegmentIndicatorModeEnum.Underlining);
			Thread.Sleep(segmentPause * 2);
			if (!IsStarted())
			{
				return;
			}

			ChangeSegmentIndicator(SegmentIndicatorModeEnum.Dots);
			Thread.Sleep(segmentPause * 2);
			if (!IsStarted())
			{
				return;
			}

			RunRotationAnimation();
			Thread.Sleep(segmentPause);
			if (!IsStarted())
			{
				return;
			}

			RunCountdown();
			Thread.Sleep(segmentPause);
			if (!IsStarted())
			{
				return;
			}

			RunBrightnessAnimation();
			Thread.Sleep(segmentPause);
			if (!IsStarted())
			{
				return;
			}

			RunLevelAnimation();
			Thread.Sleep(segmentPause);
			if (!IsStarted())
			{
				return;
			}

			RunOrdinaryCounter();
			Thread.Sleep(segmentPause);
		}

		/// <summary>
		/// Counts 0 to 98 at 40 ms each (about 4 s), then shows 99 separately for 2 s before
		/// blanking.
		/// </summary>
		private void RunOrdinaryCounter()
		{
			for (int i = 0; i < 99; i++)
			{
				if (!IsStarted())
				{
					return;
				}

				ChangeSegmentIndicator(SegmentIndicatorModeEnum.OrdinaryCounter, i);
				Thread.Sleep(40);
			}
			ChangeSegmentIndicator(SegmentIndicatorModeEnum.OrdinaryCounter, 99);
			Thread.Sleep(2000);
			SwitchOffTargets();
		}

		/// <summary>
		/// Runs 13 ticks, i = 0 to 12, at 200 ms each. i % 4 gives 0 for Off, 1 for Level and 2 or
		/// 3 for advancing a frame. The pattern Off, Level, frame, frame repeats three times and
		/// ends on Off at i = 12.
		/// </summary>
		private void RunLevelAnimation()
		{
			for (int i = 0; i <= 12; i++)
			{
				if (!IsStarted())
				{
					return;
				}

				Thread.Sleep(200);
				var mod = i % 4;
				if (mod == 0)
				{
					ChangeSegmentIndicator(SegmentIndicatorModeEnum.Off);
				}
				else if (mod == 1)
				{
					ChangeSegmentIndicator(SegmentIndicatorModeEnum.Level);
				}
				else
				{
					NextAnimationFrame();
				}
			}
			SwitchOffTargets();
		}

		/// <summary>
		/// Same 13-tick Off, mode, frame, frame pattern as RunLevelAnimation, using Brightness
		/// mode.
		/// </summary>
		private void RunBrightnessAnimation()
		{
			for (int i = 0; i <= 12; i++)
			{
				if (!IsStarted())
				{
					return;
				}

				Thread.Sleep(200);
				var mod = i % 4;
				if (mod == 0)
				{
					ChangeSegmentIndicator(SegmentIndicatorModeEnum.Off);
				}
				else if (mod == 1)
				{
					ChangeSegmentIndicator(SegmentIndicatorModeEnum.Brightness);
				}
				else
				{
					NextAnimationFrame();
				}
			}
			SwitchOffTargets();
		}

		/// <summary>
		/// Shows 9 down to 0 at 200 ms each, which is 2 s in total.
		/// </summary>
		private void RunCountdown()
		{
			for (int i = 9; i >= 0; i--)
			{
				if (!IsStarted())
				{
					return;
				}

				ChangeSegmentIndicator(SegmentIndicatorModeEnum.Countdown, i);
				Thread.Sleep(200);
			}
			SwitchOffTargets();
		}

		/// <summary>
		/// Sets Rotation once and then advances 30 frames at 100 ms, about 3 s.
		/// </summary>
		private void RunRotationAnimation()
		{
			ChangeSegmentIndicator(SegmentIndicatorModeEnum.Rotation);
			var animationDuration = 30;
			while (animationDuration > 0)
			{
				if (!IsStarted())
				{
					return;
				}

				animationDuration--;
				Thread.Sleep(100);
				NextAnimationFrame();
			}
			SwitchOffTargets();
		}

		/// <summary>
		/// value defaults to 0 for modes that take no number.
		/// </summary>
		private void ChangeSegmentIndicator(SegmentIndicatorModeEnum mode, int value = 0)
		{
			foreach (var target in _targets)
			{
				target.Target.State.SegmentIndicator.Update(mode, value);
			}
		}

		private void NextAnimationFrame()
		{
			foreach (var target in _targets)
			{
				target.Target.State.SegmentIndicator.NextAnimationFrame();
			}
		}

		/// <summary>
		/// Sets white at the Low level first, then holds each of the six blink modes for 1 s.
		/// </summary>
		private void RunBlinkModeEnumeration()
		{
			int pause = 1000;
			var color = new BacklightRgbColor();
			color.TurnWhite(BackLightBrightnessEnum.Low);
			ChangeColor(color);

			ChangeBlinkMode(BlinkModeEnum.SlowWheel);
			Thread.Sleep(pause);
			if (!IsStarted())
			{
				return;
			}

			ChangeBlinkMode(BlinkModeEnum.FastWheel);
			Thread.Sleep(pause);
			if (!IsStarted())
			{
				return;
			}

			ChangeBlinkMode(BlinkModeEnum.SlowCross);
			Thread.Sleep(pause);
			if (!IsStarted())
			{
				return;
			}

			ChangeBlinkMode(BlinkModeEnum.FastCross);
			Thread.Sleep(pause);
			if (!IsStarted())
			{
				return;
			}

			ChangeBlinkMode(BlinkModeEnum.SlowFlash);
			Thread.Sleep(pause);
			if (!IsStarted())
			{
				return;
			}

			ChangeBlinkMode(BlinkModeEnum.FastFlash);
			Thread.Sleep(pause);
		}

		/// <summary>
		/// Reads the inherited _isStarted field directly. When the scenario is stopped, the targets
		/// are switched off instead of receiving the new mode.
		/// </summary>
		private void ChangeBlinkMode(BlinkModeEnum mode)
		{
			if (!_isStarted)
			{
				SwitchOffTargets();
				return;
			}

			foreach (var target in _targets)
			{
				target.Target.State.BacklightMode = mode;
			}
		}

		private void ChangeColor(BacklightRgbColor color)
		{
			if (!_isStarted)
			{
				SwitchOffTargets();
				return;
			}

			foreach (var target in _targets)
			{
				target.Target.State.BacklightColor.FromRGB(color);
			}
		}

		/// <summary>
		/// Clears the colour and sets the segment indicator to Off with value 0 on every target.
		/// This is the common end state for stops and for the end of each animation.
		/// </summary>
		private void SwitchOffTargets()
		{
			foreach (var target in _targets)
			{
				target.Target.State.BacklightColor.SwitchOff();
				target.Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.Off, 0);
			}
		}

		protected override void StopWorker()
		{
			SwitchOffTargets();
		}

		/// <summary>
		/// Every call that finds the scenario stopped switches the targets off again, so callers
		/// need no separate cleanup.
		/// </summary>
		private bool IsStarted()
		{
			if (!_isStarted)
			{
				SwitchOffTargets();
			}
			return _isStarted;
		}
	}
}
