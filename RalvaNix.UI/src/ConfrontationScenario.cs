/*
 * Runs a two-player colour contest. Each round splits the targets at random between the first two
 * players' team colours, and every shot repaints the hit target in the shooter's colour. The round
 * ends once all tracked targets share one colour. HandleShot updates the shared colour map under
 * _shotLock. On a win it hands off to ShowRoundFinishedInfo on a background task, which scores the
 * winner, plays the finish display and starts the next round. _isRoundFinished makes shots ignored
 * from the win until that task ends.
 */
using RalvaNix.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public class ConfrontationScenario : GameScenario
    {
        private object _shotLock = new object();

        /// <summary>
        /// Colour of each tracked target, rebuilt every round and read by every shot.
        /// </summary>
        private Dictionary<IRadioFrequencyTarget, TeamEnum> _targetColors;

        /// <summary>
        /// Only the first two entries of _players take part, at index 0 and 1.
        /// </summary>
        private List<IPlayer> _twoPlayers;

        private bool _isRoundFinished;

        public ConfrontationScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription) { }

        public override IGameFlow CreateGameFlow()
        {
            if (!CanCreateGameFlow())
            {
                return null;
            }

            return base.CreateGameFlow();
        }

        protected override void StartWorker()
        {
            Thread.Sleep(200);
            StartNewRound();
        }

        private void StartNewRound()
        {
            _targetColors = new Dictionary<IRadioFrequencyTarget, TeamEnum>();

            _twoPlayers = _players.Values.Take(2).ToList();
            var all = _targets.ToList();
            all.Shuffle();

            // Both halves take halfCount items, so with five targets only four are lit and
            // tracked.
            var halfCount = _targets.Count / 2;
            var firstHalf = all.Take(halfCount);
            var secondHalf = all.Skip(halfCount).Take(halfCount);

            foreach (var target in firstHalf)
            {
                SwitchOnTarget(target.Target, _twoPlayers[0].Team, BlinkModeEnum.Permanent);
                _targetColors[target.Target] = _twoPlayers[0].Team;
            }

            foreach (var target in secondHalf)
            {
                SwitchOnTarget(target.Target, _twoPlayers[1].Team, BlinkModeEnum.Permanent);
                _targetColors[target.Target] = _twoPlayers[1].Team;
            }
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            var shotDate = System.DateTime.Now;
            if (_gameFlow != null && _gameFlow.GameStartTime.HasValue)
            {
                AddShot(target, player, shotDate);
            }

            lock (_shotLock)
            {
                if (_isRoundFinished)
                {
                    return;
                }

                // Computed before the overwrite so the beep sounds only when a target changes
                // side; hitting your own colour just relights it.
                var changesColor = _targetColors[target] != player.Team;

                _targetColors[target] = player.Team;
                SwitchOnTarget(target, player.Team, BlinkModeEnum.Permanent);

                if (changesColor)
                {
                    DoBeepIfEnabled(target);
                }

                // _isRoundFinished is set under the lock before the task starts, so later shots
                // return early until ShowRoundFinishedInfo clears it.
                if (_targetColors.All(t => t.Value == _twoPlayers[0].Team))
                {
                    _isRoundFinished = true;
                    Task.Run(() => ShowRoundFinishedInfo(_twoPlayers[0]));
                }

                if (_targetColors.All(t => t.Value == _twoPlayers[1].Team))
                {
                    _isRoundFinished = true;
                    Task.Run(() => ShowRoundFinishedInfo(_twoPlayers[1]));
                }
            }
        }
        
        private void ShowRoundFinishedInfo(IPlayer player)
        {
            // Runs outside _shotLock on its own task; when cancellation has been requested after a
            // sleep, it returns without starting a new round.
            try
            {
                _statistic.Statistics[player.PlayerId].Score++;
                ShowNumberOnAllTargets(_statistic.Statistics[player.PlayerId].Score);
                ThreadExtensions.Sleep(1000, _targetsWorkerCancellationToken.Token);

                if (_targetsWorkerCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                ResetSegmentIndicatorOnAllTargets();
                Blink(4, 50, BacklightRgbColor.FromTeam(player.Team, SettingsModel.Instance.TargetBrightness), true);
                // Wait before new round start
                ThreadExtensions.Sleep(1000, _targetsWorkerCancellationToken.Token);

                if (_targetsWorkerCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                StartNewRound();
            }
            finally
            {
                // Clears the flag on every exit path, cancellation included, so shots are accepted
                // again.
                _isRoundFinished = false;
            }
        }
    }
}
