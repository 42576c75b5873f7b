/*
 * A memory game in which players take turns in a cycle. Each round lights a random sequence of
 * score + 1 targets one after another in the current player's colour. A white blink then opens the
 * player phase, in which the same targets must be hit in order. A correct hit removes the head of
 * the sequence, and clearing the sequence scores a point. A wrong target flashes white. Either
 * outcome starts the next player's round. _currentScenarioState separates showing from answering,
 * and shots outside the player phase are only counted.
 */
using RalvaNix.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public class ExactlyTheSameScenario : GameScenario
    {
        public ExactlyTheSameScenario(GameScenarioDescription scenarioDescription)
            : base(scenarioDescription)
        {
        }

        private IPlayer _currentPlayer;
        private List<IPlayer> _playerList;

        protected bool _nextShotReceived;

        private int _glowDuration;
        private int _interval;
        private List<IGameFrame> _currentSequence;

        private enum ScenarioState
        {
            TargetPhase,
            PlayerPhase
        }
        /// <summary>
        /// Shots are judged only in PlayerPhase; TargetPhase covers the display of the sequence.
        /// </summary>
        private ScenarioState _currentScenarioState;

        /// <summary>
        /// Lower bounds in milliseconds, passed to the glow and interval getters.
        /// </summary>
        private readonly int _minGlowDuration = 200;
        private readonly int _minInterval = 200;

        protected override void StartWorker()
        {
            _currentScenarioState = ScenarioState.TargetPhase;

            _playerList = _players.Values.ToList();
            _currentPlayer = _playerList.Last(); // Стоит последним, чтобы во время старта же поменять на первого и пошла цепочка

            _glowDuration = GetGlowDuration(_minGlowDuration).TotalMilliseconds.ToInt();
            _interval = GetAverageInterval(_minInterval).TotalMilliseconds.ToInt();

            base.StartWorker();

            Task.Run(() =>
            {
                StartNewRound();
            });
        }

        /// <summary>
        /// The turn rotates cyclically, and the sequence length is the player's score + 1. A length
        /// of 0 means the sequence would not fit before the game's stop time, so the round is not
        /// played.
        /// </summary>
        private void StartNewRound()
        {
            if (!_isStarted)
                return;

            _currentPlayer = _playerList.GetNextUsingCycle(_currentPlayer);

            _currentScenarioState = ScenarioState.TargetPhase;

            var sequenceLength = CreateNextSequence(_statistic.Statistics[_currentPlayer.PlayerId].Score + 1);

            if (sequenceLength <= 0)
                return;

            ShowNumberOnAllTargets(_statistic.Statistics[_currentPlayer.PlayerId].Score + 1);

            var startTime = _gameFlow.GameStartTime.Value;

            // Frame starts are absolute milliseconds from game start, so the wait is the start
            // minus the time elapsed. For example, a frame at 12000 ms with 11400 ms elapsed waits
            // 600 ms. Frames whose time has already passed (delay < 1) are skipped.
            foreach (var frame in _currentSequence) {

                int delay = (frame.MillisecondsCountFromStart - (DateTime.Now - startTime).TotalMilliseconds).ToInt();

                if(delay >= 1)
                {
                    if (CancellablePause(delay)) return;

                    SwitchOnTarget(frame.Target, _currentPlayer.Team);
                    _gameFlow.AddTargetFrame(frame);

                    if (CancellablePause(frame.ActivityDurationMilliseconds.GetValueOrDefault())) return;

                    SwitchOffTarget(frame.Target);
                }
            }

            if (CancellablePause(200)) return;

            // One white blink tells the player it is their turn to answer.
            Blink(1, 200, BacklightRgbColor.White(SettingsModel.Instance.TargetBrightness));
            _currentScenarioState = ScenarioState.PlayerPhase;
        }

        /// <summary>
        /// Frames start 1000 ms after now and are spaced glow + interval apart. For example, now =
        /// 10000, glow 500, interval 300 and count 3 give starts of 11000, 11800 and 12600. The
        /// method returns 0 if the last glow plus a 1000 ms pause ends past the stop time.
        /// Otherwise it returns the total length, here 1000 + 3 × 800 = 3400.
        /// </summary>
        private int CreateNextSequence(int count)
        {
            _currentSequence = new List<IGameFrame>();

            var currentTime = DateTime.Now;

            int minimumPause = 1000;
            var startTime = _gameFlow.GameStartTime.Value;
            var stopTime = startTime + _gameFlow.GameDuration;
            var timeFromStart = (currentTime - startTime).TotalMilliseconds.ToInt();

            int delayBeforeSequence = timeFromStart + minimumPause;

            for (int i = 0; i < count; i++)
            {
                var nextTarget = _targets.GetRandomItemFromList();
                int frameStart = delayBeforeSequence + i * (_glowDuration + _interval);
                var newFrame = new GameFrame(_currentPlayer.Team, nextTarget.Target, frameStart, _glowDuration);
                _currentSequence.Add(newFrame);
            }
            var lastFrame = _currentSequence.Last();

            if (startTime.AddMilliseconds(lastFrame.MillisecondsCountFromStart + _glowDuration + minimumPause) > stopTime)
            {
                return 0;
            }

            return minimumPause + (_currentSequence.Count) * (_interval + _glowDuration);
        }

        protected object _shotLock = new object();

        /// <summary>
        /// Every shot is counted. A shot is judged only in the player phase, while no other hit is
        /// being handled, and when the shooter's team matches the sequence.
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

            if (_currentScenarioState != ScenarioState.PlayerPhase || _hasHit)
                return;

            var nextFrame = _currentSequence.FirstOrDefault();

            if (nextFrame == null)
                return;

            if (nextFrame.Team != player.Team)
                return;

            // _hasHit stays set through the glow pause, so shots arriving meanwhile are ignored.
            // The finally block resets it whatever the outcome.
            try
            {
                _hasHit = true;

                HandleShotInternal(target, nextFrame);
            }
            finally
            {
                _hasHit = false;
            }
        }

        private bool _hasHit;

        /// <summary>
        /// A correct target glows in the team colour, then the head of the sequence is removed. A
        /// wrong target flashes white at high brightness, and a new round starts with the score
        /// unchanged.
        /// </summary>
        private void HandleShotInternal(IRadioFrequencyTarget target, IGameFrame nextFrame)
        {
            if (nextFrame.Target.TargetDeviceId == target.TargetDeviceId)
            {
                SwitchOnTarget(target, _currentPlayer.Team);

                if (CancellablePause(_glowDuration)) return;

                SwitchOffTarget(target);
                _currentSequence.Remove(nextFrame);
            }
            else
            {
                SwitchOnTargetWithWhiteColor(target, BackLightBrightnessEnum.High);

                if (CancellablePause(_glowDuration)) return;

                SwitchOffTarget(target);
                StartNewRound();
            }

            // An empty sequence means every target was hit in order, which earns a point before
            // the next round.
            if (_currentSequence.Count == 0)
            {
                _statistic.Statistics[_currentPlayer.PlayerId].Score++;
                Blink(1, 200, BacklightRgbColor.White(SettingsModel.Instance.TargetBrightness));
                StartNewRound();
            }
        }
    }
}
