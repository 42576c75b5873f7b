/*
 * Lights one target at a time in the player's colour, moves the light to a random neighbour, and
 * scores a point when that player hits the lit target. StartNewRound runs the movement loop on a
 * background task, while HandleShot runs on the shot's thread. They share _targetModels, which
 * marks the lit target, and _nextShotReceived, which a hit sets to stop the loop. Each lit period
 * is logged to the game flow as a frame, opened when the target lights and closed with its
 * measured duration after the glow pause. The hit handler starts the next round after its feedback
 * pauses.
 */
using System;
using System.Collections.Generic;
using RalvaNix.Core;
using System.Linq;

namespace RalvaNix.UI
{
    public class MovingTargetScenario : GameScenario
    {
        /// <summary>
        /// Guards _unfinishedTargetFrames together with the frame add and update calls on the game
        /// flow.
        /// </summary>
        protected object _unfinishedTargetFramesLock = new object();

        protected object _shotLock = new object();

        private IPlayer _player;

        private readonly int _defaultGlowDuration = 500;

        private RoundParameters _movingTargetScenarioParameters;

        /// <summary>
        /// Maps each target to the player it is lit for, or null; at most the current target is
        /// non-null during a round.
        /// </summary>
        protected Dictionary<IRadioFrequencyTarget, IPlayer> _targetModels;

        /// <summary>
        /// Cleared at each round start; once true, the loop stops after its current pause and
        /// leaves the hit target lit for the hit handler.
        /// </summary>
        protected bool _nextShotReceived;

        protected Dictionary<IRadioFrequencyTarget, GameFrame> _unfinishedTargetFrames;

        public MovingTargetScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription) { }

        public override IGameFlow CreateGameFlow()
        {
            if (!CanCreateGameFlow())
            {
                return null;
            }

            // Created here for each new flow, so every game starts with no open frames.
            _unfinishedTargetFrames = new Dictionary<IRadioFrequencyTarget, GameFrame>();

            return base.CreateGameFlow();
        }

        protected override void StartWorker()
        {
            var initialDuration = GetGlowDuration(_defaultGlowDuration).TotalMilliseconds.ToInt();
            _movingTargetScenarioParameters = RoundParameters.GenerateForMovingTarget(initialDuration);

            _targetModels = _targets.ToDictionary(k => k.Target, v => (IPlayer) null);
            // Only the first player is used in this scenario.
            _player = _players.Values.First();

            StartWorkerInternal();
        }

        protected virtual void StartWorkerInternal()
        {
            System.Threading.Tasks.Task.Run(() => StartNewRound(_movingTargetScenarioParameters));
        }

        protected void StartNewRound(RoundParameters parameters)
        {
            _nextShotReceived = false;

            foreach (var target in _targets)
            {
                _targetModels[target.Target] = null;
            }

            var current = RandomProvider.GetRandomItemFromList(_targets);

            while (_isStarted && !_nextShotReceived)
            {
                // A random pause between PauseFrom and PauseTo happens only when the draw from 0
                // to PauseAfterCyclesCount returns 0, which makes it occasional.
                if (RandomProvider.GetInt(0, parameters.PauseAfterCyclesCount) == 0)
                {
                    if (CancellablePause(RandomProvider.GetInt(parameters.PauseFrom, parameters.PauseTo)))
                    {
                        return;
                    }
                }

                int sign = RandomProvider.GetBoolean() ? 1 : -1;
            
                var index = _targets.IndexOf(current);

                var newIndex = index + sign;

                // Edges bounce back: with five targets, stepping left from index 0 goes to 1 and
                // stepping right from index 4 goes to 3.
                if (newIndex < 0)
                {
                    newIndex = 1;
                }

                if (newIndex >= _targets.Count)
                {
                    newIndex = _targets.Count - 2;
                }

                current = _targets[newIndex];

                _targetModels[current.Target] = _player;

                SwitchOnTarget(current.Target, _player.Team, BlinkModeEnum.Permanent);

                var frameStartDate = System.DateTime.Now;
                // Frame start is stored as an offset from GameStartTime; the duration below is now
                // minus GameStartTime plus that offset.
                var millisecondsCountFromStart = (frameStartDate - _gameFlow.GameStartTime.Value).TotalMilliseconds.ToInt();

                lock (_unfinishedTargetFramesLock)
                {
                    _unfinishedTargetFrames[current.Target] = new GameFrame(
                        _player.Team,
                        current.Target,
                        millisecondsCountFromStart);

                    _gameFlow.AddTargetFrame(_unfinishedTargetFrames[current.Target]);
                }

                if (CancellablePause(RandomProvider.GetInt(parameters.TargetActivityFrom, parameters.TargetActivityTo)))
                {
                    return;
                }

                lock (_unfinishedTargetFramesLock)
                {
                    // The frame is closed only if it is still open in the dictionary.
                    if (_unfinishedTargetFrames.ContainsKey(current.Target))
                    {
                        var frame = _unfinishedTargetFrames[current.Target];

                        var frameFinishDate = System.DateTime.Now;

                        var activityDurationMilliseconds = (frameFinishDate - _gameFlow.GameStartTime.Value.AddMilliseconds(frame.MillisecondsCountFromStart)).TotalMilliseconds.ToInt();
                        frame.UpdateActivityDurationMilliseconds(activityDurationMilliseconds);

                        _gameFlow.UpdateTargetFrame(frame);
                        _unfinishedTargetFrames.Remove(current.Target);
                    }
                }

                _targetModels[current.Target] = null;

                // After a hit the target stays lit, since the hit handler switches it off itself.
                if (!_nextShotReceived)
                {
                    SwitchOffTarget(current.Target);
                }
            }
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            HandleShotInternal(target, player);
            // Shots is incremented only after HandleShotInternal returns, which on a hit includes
            // two one-second pauses.
            _statistic.Statistics[player.PlayerId].Shots++;
        }

        private void HandleShotInternal(IRadioFrequencyTarget target, IPlayer player)
        {
            var shotDate = System.DateTime.Now;

            bool isCorrect;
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

                // A shot on any target not lit for this player counts as a miss, so the round
                // keeps moving and only the shot log changes.
                isCorrect = _targetModels[target] == player;
                // Set inside the lock, so of two hits arriving together only one scores. It ends
                // the round loop once its current glow pause is over.
                _nextShotReceived = isCorrect;
            }

            if (isCorrect)
            {
                SwitchOnTargetWithWhiteColor(target, BackLightBrightnessEnum.High);
                DoBeepIfEnabled(target);
                _statistic.Statistics[player.PlayerId].Score++;

                if (CancellablePause(1000))
                {
                    return;
                }

                SwitchOffTarget(target);

                if (CancellablePause(1000))
                {
                    return;
                }

                // The next round runs on its own task with the same parameters, letting this shot
                // thread return.
                System.Threading.Tasks.Task.Run(() => StartNewRound(_movingTargetScenarioParameters));
            }
        }

        protected class RoundParameters
        {
            public RoundParameters(int pauseFrom, int pauseTo, int pauseAfterCyclesCount, int targetActivityFrom, int targetActivityTo)
            {
                PauseFrom = pauseFrom;
                PauseTo = pauseTo;
                PauseAfterCyclesCount = pauseAfterCyclesCount;
                TargetActivityFrom = targetActivityFrom;
                TargetActivityTo = targetActivityTo;
            }

            public int PauseFrom { get; }
            public int PauseTo { get; }
            public int PauseAfterCyclesCount { get; }
            public int TargetActivityFrom { get; }
            public int TargetActivityTo { get; }

            public static RoundParameters GenerateForMovingTarget(int minimumGlowDuration)
            {
                // Pauses last 1 to 2 seconds, and glows last from the minimum up to 500 ms longer.
                return new RoundParameters(1000, 2000, 20, minimumGlowDuration, minimumGlowDuration + 500);
            }
        }
    }
}
