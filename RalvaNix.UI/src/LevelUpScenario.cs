/*
 * Builds a level game on the moving-target loop. A hit on the lit target raises the level by one,
 * and any other shot lowers it to no less than 1. The level is shown on every target's indicator
 * and recorded as the shooter's score. Each level yields new round parameters whose glow time
 * shrinks as the level rises, and every decision starts the next round on a new task.
 */
using System;
using System.Threading.Tasks;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class LevelUpScenario : MovingTargetScenario
    {
        private readonly int _defaultGlowDuration = 500;
        /// <summary>
        /// Base glow time in milliseconds; replaced at each start from GetGlowDuration and used by
        /// GenerateFromLevel.
        /// </summary>
        private double _targetActivityFromInitialValue = 1000;
        private int _currentLevel = 1;

        private BacklightRgbColor _white = new BacklightRgbColor(SettingsModel.Instance.TargetBrightness, SettingsModel.Instance.TargetBrightness, SettingsModel.Instance.TargetBrightness);

        public LevelUpScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription) 
        {
        }

        /// <summary>
        /// Called by the base StartWorker after the target map and player are set, so the level
        /// resets to 1 on every game start.
        /// </summary>
        protected override void StartWorkerInternal()
        {
            _targetActivityFromInitialValue = GetGlowDuration(_defaultGlowDuration).TotalMilliseconds;
            _currentLevel = 1;
            UpdateLevelOnTargets();

            var parameters = GenerateFromLevel(_currentLevel);

            Task.Run(() => StartNewRound(parameters));
        }

        private void UpdateLevelOnTargets()
        {
            foreach (var target in _targets)
            {
                target.Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, _currentLevel);
            }
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            _statistic.Statistics[player.PlayerId].Shots++;
            var shotDate = System.DateTime.Now;

            bool isCurrentlyTarget;
            lock (_shotLock)
            {
                if (_gameFlow != null && _gameFlow.GameStartTime.HasValue)
                {
                    AddShot(target, player, shotDate);   
                }

                if (_nextShotReceived)
                {
                    return;
                }

                // Unlike the base class, any shot sets _nextShotReceived here, so a miss also ends
                // the current round.
                isCurrentlyTarget = _targetModels[target] == player;
                // Set inside the lock, so of two shots arriving together only one decides.
                _nextShotReceived = true;
            }

            HandleHit(target, player, isCurrentlyTarget);
        }

        private void HandleHit(IRadioFrequencyTarget target, IPlayer player, bool isCorrect)
        {
            // Example: level 3 becomes 4 on a hit and 2 on a miss; level 1 stays 1 on a miss.
            _currentLevel = isCorrect ? _currentLevel + 1 : (_currentLevel > 1 ? _currentLevel - 1 : 1);
            UpdateLevelOnTargets();

            if (isCorrect)
            {
                SwitchOnTargetWithWhiteColor(target, BackLightBrightnessEnum.High);
                DoBeepIfEnabled(target);
                _statistic.Statistics[player.PlayerId].Score = _currentLevel;

                // A true result from CancellablePause ends here without starting another round.
                if (CancellablePause(1000))
                {
                    return;
                }    
            }
            else
            {
                Blink(3, 50, _white);
                
                if (CancellablePause(1000))
                {
                    return;
                }
            }

            SwitchOffTarget(target);

            if (CancellablePause(1000))
            {
                return;
            }

            var parameters = GenerateFromLevel(_currentLevel);

            Task.Run(() => StartNewRound(parameters));
        }

        private RoundParameters GenerateFromLevel(int level)
        {
            // Example with a base of 1000: activityFrom is about 333 and activityTo about 667. So
            // level 1 gives about 667 to 1333 ms, level 2 gives 500 to 1000 ms, and higher levels
            // approach 333 to 667 ms.
            var activityFrom = _targetActivityFromInitialValue / 3;
            var activityTo = (_targetActivityFromInitialValue + 1000) / 3;

            var fromInt = (activityFrom / level  + activityFrom).ToInt();
            var toInt = (activityTo / level  + activityTo).ToInt();

            return new RoundParameters(1000, 2000, 20, fromInt, toInt);
        }
    }
}
