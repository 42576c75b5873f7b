/*
 * Test scenario that ignores shots and starts with no delay and a one-day duration. StartWorker
 * runs a background loop that gives each target a random colour and shows its radio quality
 * percentage on the segment indicator.
 */
using RalvaNix.Core;
using System;
using System.Threading.Tasks;


namespace RalvaNix.UI
{
    public class TestShootingRangeScenario : GameScenario
    {
        public TestShootingRangeScenario(GameScenarioDescription scenarioDescription):base(scenarioDescription)
        {
            TimeToStart = TimeSpan.Zero;
            GameDuration = TimeSpan.FromDays(1);
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
        }

        protected override void StartWorker()
        {
            Task.Run(() =>
            {
                while (_isStarted)
                {
                    foreach (var target in _targets)
                    {
                        target.Target.State.BacklightColor.SetRandom(SettingsModel.Instance.TargetBrightness, true);
                        target.Target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter,  target.RadioQualityPercentage);
                    }

                    // Each pass waits 100 ms. The loop ends when cancellation is requested on the
                    // base class's worker token or when _isStarted turns false, since StopWorker
                    // itself does nothing.
                    ThreadExtensions.Sleep(100, _targetsWorkerCancellationToken.Token);
                    if (_targetsWorkerCancellationToken.IsCancellationRequested)
                        return;

                }
            });
        }

        protected override void StopWorker()
        {
        }
    }
}
