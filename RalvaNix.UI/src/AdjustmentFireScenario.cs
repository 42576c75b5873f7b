/*
 * Every shot on any target lights that target in the shooter's team colour, shows a per-target hit
 * count on its indicator, beeps, and switches the light off after DefaultGlowDuration. All of this
 * work is in HandleAnyShot; the shot is recorded only once the game flow has a start time.
 * _targetModels gives each target a token source and a counter, shared by the shot handler and the
 * background display tasks. A new shot on a target cancels the token of the previous display task,
 * so only the latest shot decides when the light goes off.
 */
using RalvaNix.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public class AdjustmentFireScenario : GameScenario
    {
        /// <summary>
        /// Milliseconds a hit target stays lit before it is switched off.
        /// </summary>
        private const int DefaultGlowDuration = 1000;

        /// <summary>
        /// Per-target state: the token source owned by the latest display task and the running hit
        /// count shown on the indicator.
        /// </summary>
        private class TargetInformationModel
        {
            public TargetInformationModel(CancellationTokenSource cancellationTokenSource, int counter)
            {
                CancellationTokenSource = cancellationTokenSource;
                Counter = counter;
            }

            public CancellationTokenSource CancellationTokenSource { get; set; }

            public int Counter { get; set; }
        }

        // Concurrent, as shots on different targets and the display tasks use it at once.
        private ConcurrentDictionary<IRadioFrequencyTarget, TargetInformationModel> _targetModels;

        /// <summary>
        /// No countdown and a one-day duration, so play begins at once.
        /// </summary>
        public AdjustmentFireScenario(GameScenarioDescription scenarioDescription)
            : base(scenarioDescription)
        {
            TimeToStart = TimeSpan.Zero;
            GameDuration = TimeSpan.FromDays(1);
            _targetModels = new ConcurrentDictionary<IRadioFrequencyTarget, TargetInformationModel>();
        }

        /// <summary>
        /// Left empty: this scenario reacts through HandleAnyShot instead.
        /// </summary>
        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
        }

        protected override void HandleAnyShot(IRadioFrequencyTarget target, IPlayer player)
        {
            DateTime time = DateTime.Now;

            if (_gameFlow != null)
            {
                if (_gameFlow.GameStartTime.HasValue)
                {
                    AddShot(target, player, time);
                }
            }

            // The first shot on a target creates its model with a count of 0.
            if(!_targetModels.ContainsKey(target))
            {
                _targetModels[target] = new TargetInformationModel(new CancellationTokenSource(), 0);
            }

            // Cancelling the old token stops an earlier display task from switching the target off
            // in the middle of this shot's glow. The fresh source belongs to the new task.
            _targetModels[target].CancellationTokenSource.Cancel();
            _targetModels[target].CancellationTokenSource = new CancellationTokenSource();

            // The count wraps to stay in the indicator's 1..99 range. For example, 99 + 1 = 100 is
            // over 99, so it becomes 1.
            var counter = _targetModels[target].Counter + 1;
            if (counter > 99)
            {
                counter = 1;
            }

            _targetModels[target].Counter = counter;

            ShowPlayerInfoOnTarget(target, player.Team, _targetModels[target].CancellationTokenSource.Token);
        }

        /// <summary>
        /// The counter is read from the model when the task runs, so a newer shot that has already
        /// incremented it shows the newer value.
        /// </summary>
        private void ShowPlayerInfoOnTarget(IRadioFrequencyTarget target, TeamEnum team, CancellationToken token)
        {
            Task.Run(() =>
            {
                TurnOnTarget(target, team);

                ShowNumberOnIndicator(target, _targetModels[target].Counter);

                DoBeepIfEnabled(target);

                // A cancelled token means a newer shot owns this target, so the light is left on
                // for that shot's task. The check is repeated after the pause, and a true result
                // from CancellablePause also ends the task.
                if (token.IsCancellationRequested)
                    return;

                if (CancellablePause(DefaultGlowDuration)) return;

                if (token.IsCancellationRequested)
                    return;

                TurnOffTarget(target);
            });
        }

        private void TurnOnTarget(IRadioFrequencyTarget target, TeamEnum team)
        {
            var brightness = SettingsModel.Instance.TargetBrightness;
            target.State.BacklightColor.FromTeam(team, brightness);
            target.State.BacklightMode = BlinkModeEnum.Permanent;
        }

        private void TurnOffTarget(IRadioFrequencyTarget target)
        {
            target.State.BacklightColor.SwitchOff();
        }

        /// <summary>
        /// Values outside 1..99 are ignored. This range matches the wrap applied to the counter.
        /// </summary>
        private void ShowNumberOnIndicator(IRadioFrequencyTarget target, int value)
        {
            if (value < 1 || value > 99)
                return;

            target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, value);
        }
    }
}
