/*
 * Test scenario that runs a light chase across the targets while ignoring shots, starting at once
 * with a one-day duration. A background task lights targets one after another in list order and
 * switches off the previous one. Each full pass moves to the next of six colours, in which every
 * channel is either off or at the configured brightness. The loop runs until _isStarted turns
 * false.
 */
using RalvaNix.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace RalvaNix.UI
{
    public class TickerShootingRangeScenario : GameScenario
    {
        /// <summary>
        /// Returns a new all-zero colour on each read; it is used to switch targets off.
        /// </summary>
        public RadioFrequencyTargetColor SwitchedOffBackLight => new RadioFrequencyTargetColor(0, 0, 0);
        public TickerShootingRangeScenario(GameScenarioDescription scenarioDescription):base(scenarioDescription)
        {
            TimeToStart = TimeSpan.Zero;
            GameDuration = TimeSpan.FromDays(1);
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
        }

        protected override void StartWorker()
        {
            Task.Run(() =>
            {
                RunTicker();
            });
        }

        protected override void StopWorker()
        {
        }

        private void RunTicker()
        {
            // With fewer than three targets the task logs a message and ends without lighting
            // anything.
            if(_targets.Count < 3)
            {
                DebugLog.Write($"Cannot start with {_targets.Count} targets");
                return;
            }

            var maxColorValue = (int)SettingsModel.Instance.TargetBrightness;

            var backLights = new List<RadioFrequencyTargetColor>
            {
                new RadioFrequencyTargetColor(maxColorValue, 0, 0),
                new RadioFrequencyTargetColor(0, maxColorValue, 0),
                new RadioFrequencyTargetColor(0, 0, maxColorValue),
                new RadioFrequencyTargetColor(maxColorValue, maxColorValue, 0),
                new RadioFrequencyTargetColor(0, maxColorValue, maxColorValue),
                new RadioFrequencyTargetColor(maxColorValue, 0, maxColorValue)
            };

            int currentTargetIndex = 0;
            int currentBackLightIndex = 0;
            // Returns the colour at the cursor and advances it cyclically, so after the sixth
            // colour the next call gives the first again.
            RadioFrequencyTargetColor GetCurrentBackLight()
            {
                var currentBacklight = backLights[currentBackLightIndex];

                currentBackLightIndex++;
                if(currentBackLightIndex > (backLights.Count - 1))
                {
                    currentBackLightIndex = 0;
                }

                return currentBacklight;
            }

            RadioFrequencyTargetViewModel GetCurrentTarget ()
            {
                var currentTarget = _targets[currentTargetIndex];
                currentTargetIndex++;
                if(currentTargetIndex > _targets.Count - 1)
                {
                    currentTargetIndex = 0;
                }

                return currentTarget;
            }

            // Wraps an offset into range. With 5 targets, currentIndex 1 and moveTo -2 give 1 + 3
            // = 4, and 4 % 5 = 4.
            RadioFrequencyTargetViewModel GetTargetByIndex(int currentIndex, int moveTo)
            {
                moveTo += _targets.Count;
                var newIndex = currentIndex + moveTo;
                //Ограничение
                newIndex %= _targets.Count;
                if(newIndex < 0)
                {
                    newIndex += _targets.Count;
                }
                if(newIndex > _targets.Count)
                {
                    newIndex -= _targets.Count;
                }

                return _targets[newIndex];
            }

            var currentBacklight = SwitchedOffBackLight;
            while (_isStarted)
            {
                var startTargetIndex = currentTargetIndex;
                var currentTarget = GetCurrentTarget();
                // Called with the cursor that was already advanced, so -2 points one place behind
                // the target just lit. Lighting index 3 moves the cursor to 4 and later switches
                // off index 2, and lighting index 0 switches off the last target.
                var lastTarget = GetTargetByIndex(currentTargetIndex, -2);

                // The colour changes when a pass starts at index 0, including the very first step,
                // so the lit colour is never the switched-off one.
                if (startTargetIndex == 0)
                {
                    currentBacklight = GetCurrentBackLight();
                }

                var currentTargetState = currentTarget.Target.State;
                currentTargetState.BacklightMode = BlinkModeEnum.Permanent;
                currentTargetState.BacklightColor = currentBacklight;

                // Two neighbouring targets stay lit during this 100 ms pause, and a pass over ten
                // targets takes about one second per colour.
                Thread.Sleep(100);
                lastTarget.Target.State.BacklightColor = SwitchedOffBackLight;
            }
        }
    }
}
