/*
 * A single-player exercise for the first player in _players. Every target is lit at start and its
 * state for that player's team is reset. A shot on an active, unhit target marks it hit, switches
 * it off, beeps and scores a point. Once the hits reach the target count, a background task runs
 * the closing flashes and stops the game. Shots from other players are ignored entirely.
 */
using RalvaNix.Core;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public class PracticalShootingExerciseScenario : GameScenario
    {
        private IPlayer _player;
        private int _targetsHit;
        private int _totalTargets;

        public PracticalShootingExerciseScenario(GameScenarioDescription scenarioDescription)
            : base(scenarioDescription)
        {
        }

        protected override void StartWorker()
        {
            _player = _players.Values.First();
            _targetsHit = 0;
            _totalTargets = _targets.Count;

            foreach (var target in _targets)
            {
                _targetsStates[target.Target][_player.Team] = new ScenarioTargetState(true, false);
                SwitchOnTarget(target.Target, _player.Team);
            }
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            if (player != _player)
                return;

            DateTime time = DateTime.Now;

            if (_gameFlow != null)
            {
                if (_gameFlow.GameStartTime.HasValue)
                {
                    AddShot(target, player, time);
                }
            }

            _statistic.Statistics[player.PlayerId].Shots++;

            // A target already hit counts only as another shot.
            if (_targetsStates[target][player.Team].IsHit)
                return;

            if (_targetsStates[target][player.Team].IsActive)
            {
                _targetsStates[target][player.Team].IsHit = true;
                _targetsStates[target][player.Team].IsActive = false;
                _targetsHit++;
                _statistic.Statistics[player.PlayerId].Score++;

                SwitchOffTarget(target);

                DoBeepIfEnabled(target);

                // _totalTargets is taken at start, so the finale begins when every target counted
                // then has been hit.
                if (_targetsHit >= _totalTargets)
                {
                    Task.Run(() =>
                    {
                        ShowFinalSequence();
                    });
                }
            }
        }

        /// <summary>
        /// Five cycles of 500 ms on and 500 ms off take about five seconds. A true result from
        /// CancellablePause leaves without calling StopGame.
        /// </summary>
        private void ShowFinalSequence()
        {
            for (int i = 0; i < 5; i++)
            {
                foreach (var target in _targets)
                {
                    SwitchOnTargetWithWhiteColor(target.Target, BackLightBrightnessEnum.High);
                }

                if (CancellablePause(500)) return;

                foreach (var target in _targets)
                {
                    SwitchOffTarget(target.Target);
                }


                if (CancellablePause(500)) return;
            }

            StopGame();
        }
    }
}
