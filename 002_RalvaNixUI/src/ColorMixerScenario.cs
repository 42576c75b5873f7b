using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class ColorMixerScenario : GameScenario
    {
        public ColorMixerScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription)
        {
        }

        protected override void HandleShot(IRadioFrequencyTarget target, IPlayer player)
        {
        }
    }
}
