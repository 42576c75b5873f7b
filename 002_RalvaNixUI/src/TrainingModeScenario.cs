using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class TrainingModeScenario : GameScenario
    {
        public TrainingModeScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription)
        {
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
        }
    }
}
