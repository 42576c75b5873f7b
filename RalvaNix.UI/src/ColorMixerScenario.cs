namespace RalvaNix.UI
{
    /// <summary>
    /// The arcade game with the idle targets lit in the colours of the teams without players;
    /// only a target lit in the shooter's own team colour scores.
    /// </summary>
    public class ColorMixerScenario : ArcadeScenario
    {
        public ColorMixerScenario(GameScenarioDescription scenarioDescription) : base(scenarioDescription)
        {
        }

        protected override bool UseBackgroundColorsMode => true;
    }
}
