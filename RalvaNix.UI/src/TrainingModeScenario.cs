using System;
using System.Linq;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Single-player training. One random target glows in the player's colour until it is hit; a
    /// hit scores, flashes white and lights another target.
    /// </summary>
    public class TrainingModeScenario : GameScenario
    {
        private const int HitIndicationDuration = 300;

        private readonly object _frameLock = new object();
        private IPlayer _player;
        private GameFrame _currentFrame;

        public TrainingModeScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription)
        {
        }

        protected override void StartWorker()
        {
            _player = _players.Values.First();
            LightNextTarget(null);
        }

        protected override void StopWorker()
        {
            base.StopWorker();
            CloseCurrentFrame();
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            if (_gameFlow != null && _gameFlow.GameStartTime.HasValue)
            {
                AddShot(target, player, DateTime.Now);
            }

            _statistic.Statistics[player.PlayerId].Shots++;

            // Only a shot at the lit target scores, and only once.
            if (!CloseCurrentFrame(target))
            {
                return;
            }

            _statistic.Statistics[player.PlayerId].Score++;

            SwitchOnTargetWithWhiteColor(target, BackLightBrightnessEnum.High);
            DoBeepIfEnabled(target);

            if (CancellablePause(HitIndicationDuration))
            {
                return;
            }

            SwitchOffTarget(target);
            LightNextTarget(target);
        }

        /// <summary>
        /// Lights a random target other than the previous one (the same one when it is the only one).
        /// </summary>
        private void LightNextTarget(IRadioFrequencyTarget previous)
        {
            var targets = _targets.Select(t => t.Target).ToList();
            var target = (targets.Count > 1 ? targets.Where(t => t != previous) : targets).GetRandomItemFromList();

            SwitchOnTarget(target, _player.Team);

            // The frame stays open (no duration) until the target is hit or the game stops.
            var frame = new GameFrame(_player.Team, target, GetMillisecondsFromStart());
            lock (_frameLock)
            {
                _currentFrame = frame;
            }

            _gameFlow.AddTargetFrame(frame);
        }

        /// <summary>
        /// Ends the open frame now, when there is one and it is on the given target (any without
        /// one). False otherwise, e.g. when a second shot comes after the first has closed it.
        /// </summary>
        private bool CloseCurrentFrame(IRadioFrequencyTarget target = null)
        {
            GameFrame frame;
            lock (_frameLock)
            {
                frame = _currentFrame;
                if (frame == null || (target != null && frame.Target != target))
                {
                    return false;
                }

                _currentFrame = null;
            }

            frame.UpdateActivityDurationMilliseconds(GetMillisecondsFromStart() - frame.MillisecondsCountFromStart);
            _gameFlow.UpdateTargetFrame(frame);

            return true;
        }

        private int GetMillisecondsFromStart()
        {
            return (DateTime.Now - _gameFlow.GameStartTime.Value).TotalMilliseconds.ToInt();
        }
    }
}
