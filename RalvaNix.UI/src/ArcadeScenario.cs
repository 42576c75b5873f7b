/*
 * Runs the arcade game by building an ArcadeGameFlow from the scenario's players and targets, then
 * scoring each shot against per-target, per-team state kept by the base class. CreateGameFlow has
 * to succeed first, because HandleShot records shot timing only once the stored flow has a start
 * time. A scoring shot flashes the target white for 300 ms. During that flash the team's entry in
 * _teamEvents is reset, and it is set again afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using RalvaNix.Core;


namespace RalvaNix.UI
{
    /// <summary>
    /// Arcade scenario
    /// </summary>
    public class ArcadeScenario : GameScenario
    {
        public ArcadeScenario(GameScenarioDescription scenarioDescription)
            :base(scenarioDescription)
        {
        }

        /// <summary>
        /// Whether the idle targets glow in the colours of the teams without players
        /// </summary>
        protected virtual bool UseBackgroundColorsMode => false;

        /// <summary>
        /// Returns null in two cases: when the base class refuses to build a flow, and when Create
        /// reports failure. In the second case the message goes to the debug log and _gameFlow
        /// still refers to the failed flow.
        /// </summary>
        public override IGameFlow CreateGameFlow()
        {
            if (!CanCreateGameFlow())
                return null;
            var interval = GetAverageInterval();
            var glow = GetGlowDuration(100);
            _gameFlow = new ArcadeGameFlow(_players.Values.ToList(),
                _targets.Select(t => t.Target).ToList(), GameDuration,
                interval, glow, _targetsWorkerCancellationToken, UseBackgroundColorsMode);

            var createResult = _gameFlow.Create();
            if (!createResult.Ok)
            {
                DebugLog.Write(createResult.Message);
                return null;
            }

            return _gameFlow;
        }

        /// <summary>
        /// Подсветка цели белым светом
        /// </summary>
        private void IndicateHitWithWhiteColor(IRadioFrequencyTarget target, IPlayer player)
        {
            _teamEvents[player.Team].Reset();
            SwitchOnTargetWithWhiteColor(target, BackLightBrightnessEnum.High);
            DoBeepIfEnabled(target);
            // The sleep blocks the calling thread, so the shot handler returns only after the
            // target is switched off.
            Thread.Sleep(300);
            SwitchOffTarget(target, false);
            _teamEvents[player.Team].Set();

        }

        /// <summary>
        /// Подсветка цели представившейся командой
        /// </summary>
        private void IndicatePlayerTeam(IRadioFrequencyTarget target, Player player)
        {
            _teamEvents[player.Team].Reset();
            target.State.BacklightColor.FromTeam(player.Team, SettingsModel.Instance.TargetBrightness);
            Thread.Sleep(300);
            SwitchOffTarget(target, false);
            _teamEvents[player.Team].Set();
        }

        /// <summary>
        /// Подсветка цели цветом промаха
        /// </summary>
        private void IndicateMiss(IRadioFrequencyTarget target, TeamEnum team)
        {
            _teamEvents[team].Reset();
            var missColor = new BacklightRgbColor();
            missColor.TurnWhite(SettingsModel.Instance.TargetBrightness);
            target.State.BacklightColor.FromRGB(missColor);
            Thread.Sleep(100);

            SwitchOffTarget(target, false);
            _teamEvents[team].Set();
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
            // Shots reach the flow only after the game has a start time, but they still count
            // toward the player's statistics below.
            if (_gameFlow != null && _gameFlow.GameStartTime.HasValue)
                AddShot(target, player, DateTime.Now);

            _statistic.Statistics[player.PlayerId].Shots++;

            // A team scores a target once while it stays marked hit, and shots on a target that is
            // not active for the team also give no score. For example, two shots by one team's
            // player on an active target give Shots 2 and Score 1.
            if (_targetsStates[target][player.Team].IsHit)
                return;

            if (_targetsStates[target][player.Team].IsActive)
            {
                _targetsStates[target][player.Team].IsHit = true;
                _statistic.Statistics[player.PlayerId].Score++;

                IndicateHitWithWhiteColor(target, player);
            }
        }
    }
}
