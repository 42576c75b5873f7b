/*
 * A test scenario that paints every target in a single RGB colour on demand; it handles no shots
 * and runs no worker. ChangeColor applies the colour only while the scenario is started.
 * Otherwise, and on stop, it switches every target's light and indicator off.
 */
using RalvaNix.Core;
using System;

namespace RalvaNix.UI
{
    public class ColorsTestingShootingRangeScenario : GameScenario
    {
        public ColorsTestingShootingRangeScenario(GameScenarioDescription scenarioDescription)
            : base(scenarioDescription)
        {
            TimeToStart = TimeSpan.Zero;
            GameDuration = TimeSpan.FromDays(1);
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
        }

        protected override void StartWorker()
        {
        }

        /// <summary>
        /// Called with the game not started, this blanks the targets instead of colouring them.
        /// </summary>
        public void ChangeColor(BacklightRgbColor color)
        {
            if (!_isStarted)
            {
                SwitchOffTargets();
                return;
            }

            foreach (var target in _targets)
            {
                target.Target.State.BacklightColor.FromRGB(color);
            }
        }

        private void SwitchOffTargets()
        {
            foreach (var target in _targets)
            {
                target.Target.State.BacklightColor.SwitchOff();
                target.Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.Off, 0);
            }
        }

        protected override void StopWorker()
        {
            SwitchOffTargets();
        }
    }
}
