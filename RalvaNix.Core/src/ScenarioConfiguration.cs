/*
 * Saved scenario choice: its name, the countdown and the game length as whole seconds, and its
 * parameter object.
 */
using System;

namespace RalvaNix.Core
{
    /// <summary>
    /// Сохраненная конфигурация сценария
    /// </summary>
    public class ScenarioConfiguration
    {
        public ScenarioConfiguration()
        {
        }

        public ScenarioConfiguration(string scenarioName, TimeSpan timeToStart, TimeSpan gameDuration, BaseScenarioParameters scenarioParameters)
        {
            ScenarioName = scenarioName;
            // Rounds to the nearest second with Math.Round, so 90.6 s gives 91 and 2.5 s gives 2.
            TimeToStartSeconds = timeToStart.TotalSeconds.ToInt();
            GameDurationSeconds = gameDuration.TotalSeconds.ToInt();
            ScenarioParameters = scenarioParameters;
        }

        public string ScenarioName { get; set; }

        public int TimeToStartSeconds { get; set; }

        public int GameDurationSeconds { get; set; }

        /// <summary>
        /// Holds a concrete subclass, which BaseScenarioParameters lists for XmlSerializer.
        /// </summary>
        public BaseScenarioParameters ScenarioParameters { get; set; }
    }
}
