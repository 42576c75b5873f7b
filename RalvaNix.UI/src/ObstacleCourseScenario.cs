/*
 * A timed course run by players one after another, in the order of _players. Each run lights the
 * targets one at a time, sorted by channel and then by target number. When the current player hits
 * the lit target, it is marked according to HitTargetMode and the next target is lit. After the
 * last target, the run's length in whole seconds becomes the player's score, the player leaves the
 * queue, and the next run starts. An empty queue stops the game. Each lit target gets a frame
 * whose duration is the time until it was hit.
 */
using RalvaNix.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public class ObstacleCourseScenario : GameScenario
    {
        public ObstacleCourseScenario(GameScenarioDescription scenarioDescription)
            : base(scenarioDescription)
        {
        }

        private ObstacleCourseStatistic _currentPlayer;
        private List<ObstacleCourseStatistic> _playerStatistics;
        private GameFrame _currentFrame;
        private List<RadioFrequencyTargetViewModel> _targetList;

        protected bool _nextShotReceived;

        public BaseScenarioParameters _scenarioParameters;
        /// <summary>
        /// The target-marking mode maps Glows to a steady light and Blink to fast flashing. Any
        /// other value also gives a steady light.
        /// </summary>
        public BlinkModeEnum _backlightMode;

        protected override void StartWorker()
        {
            _playerStatistics = _players.Values.Select(p => new ObstacleCourseStatistic(p)).ToList();
            _scenarioParameters = SettingsModel.Instance.GetScenarioConfiguration(GameScenarioDescription).ScenarioParameters;

            switch(_scenarioParameters.NextTargetMode)
            {
                case NextTargetModeEnum.Glows:
                    _backlightMode = BlinkModeEnum.Permanent;
                    break;
                case NextTargetModeEnum.Blink:
                    _backlightMode = BlinkModeEnum.FastFlash;
                    break;
                default:
                    _backlightMode = BlinkModeEnum.Permanent;
                    break;
            }

            base.StartWorker();

            Task.Run(() =>
            {
                StartRound();
            });
        }

        /// <summary>
        /// The head of _playerStatistics is the current player. It is removed after each finished
        /// run, so an empty list ends the game. The start time is taken after the first target is
        /// lit.
        /// </summary>
        private void StartRound()
        {
            if (!_isStarted)
                return;

            _currentPlayer = _playerStatistics.FirstOrDefault();
            if (_currentPlayer == null)
            {
                StopGame();
                return;
            }

            // Targets are sorted by channel and then by target number. For example, (1,2), (2,1),
            // (1,1) become (1,1), (1,2), (2,1).
            _targetList = _targets.OrderBy(t => t.Target.TargetDeviceId.ChannelNumber).ThenBy(t => t.Target.TargetDeviceId.TargetNumber).ToList();
            _targetList.ForEach(t => SwitchOffTarget(t.Target)); //Погасили все цели

            var currentTarget = _targetList.FirstOrDefault();
            if (currentTarget == null)
                return;

            SwitchOnTargetAndAddFrame(currentTarget.Target, _currentPlayer.Player.Team);

            _currentPlayer.StartTime = DateTime.Now;
        }

        /// <summary>
        /// The frame starts at the milliseconds elapsed since game start and has a null duration
        /// until its target is hit.
        /// </summary>
        private void SwitchOnTargetAndAddFrame(IRadioFrequencyTarget target, TeamEnum team)
        {
            SwitchOnTarget(target, team, _backlightMode);

            int time = (DateTime.Now - _gameFlow.GameStartTime.Value).TotalMilliseconds.ToInt();
            _currentFrame = new GameFrame(_currentPlayer.Player.Team, target, time, null);
            _gameFlow.AddTargetFrame(_currentFrame);
        }

        /// <summary>
        /// The frame's duration is now minus the frame start, so it measures how long the target
        /// stayed lit.
        /// </summary>
        private void HandleHitTarget(RadioFrequencyTargetViewModel currentTarget)
        {
            switch (_scenarioParameters.HitTargetMode)
            {
                case HitTargetModeEnum.TurnsOff:
                    SwitchOffTarget(currentTarget.Target);
                    break;
                case HitTargetModeEnum.GlowsWhite:
                    SwitchOnTargetWithWhiteColor(currentTarget.Target, BackLightBrightnessEnum.Low);
                    break;
                default:
                    SwitchOffTarget(currentTarget.Target);
                    break;
            }

            int activityDurationMilliseconds = (DateTime.Now - _gameFlow.GameStartTime.Value.AddMilliseconds(_currentFrame.MillisecondsCountFromStart)).TotalMilliseconds.ToInt();
            _currentFrame.UpdateActivityDurationMilliseconds(activityDurationMilliseconds);
            _gameFlow.UpdateTargetFrame(_currentFrame);
        }

        protected object _shotLock = new object();

        /// <summary>
        /// Every shot is counted. Only the current player's shot on the head of _targetList moves
        /// the run forward.
        /// </summary>
        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            _statistic.Statistics[player.PlayerId].Shots++;

            if (_gameFlow != null)
            {
                if (_gameFlow.GameStartTime.HasValue)
                {
                    AddShot(target, player, DateTime.Now);
                }
            }

            if (!_isStarted || _currentPlayer == null || _targetList == null || _targetList.Count == 0)
                return;

            var currentTarget = _targetList.FirstOrDefault();

            if (currentTarget == null)
                return;

            if (currentTarget.Target.TargetDeviceId != target.TargetDeviceId || _currentPlayer.Player != player)
                return;

            // Removing the hit target first makes the next target the new head.
            _targetList.Remove(currentTarget);
            HandleHitTarget(currentTarget);

            var nextTarget = _targetList.FirstOrDefault();

            // The run is finished, so a lower score means a faster course.
            if (nextTarget == null)
            {
                if(_playerStatistics.Count > 0)
                {
                    _playerStatistics.RemoveAt(0);
                }
                _currentPlayer.EndTime = DateTime.Now;
                _statistic.Statistics[_currentPlayer.Player.PlayerId].Score = _currentPlayer.RoundTimeInSeconds;

                StartRound();
            }
            else
            {
                SwitchOnTargetAndAddFrame(nextTarget.Target, _currentPlayer.Player.Team);
            }
        }
    }
}
