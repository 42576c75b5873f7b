/*
 * Holds the fixed catalogue of game scenarios, built once by the static constructor, and looks
 * entries up by name. Each entry pairs a name with the scenario class to use, its player and
 * target limits, the even-target rule, the statistics flag, default parameters and score
 * direction. The first entry, Arcade, becomes DefaultScenario, so list order matters. The last
 * five entries are the only ones marked as test scenarios, and they have statistics switched off.
 */
using RalvaNix.Core;
using System.Collections.Generic;
using System.Linq;

namespace RalvaNix.UI
{
    /// <summary>
    /// Provider of game scenarios
    /// </summary>
    public static class GameScenarioProvider
    {
        /// <summary>
        /// The property cannot be reassigned, but the list itself can still be changed, and
        /// GetScenarioDescription searches whatever it holds at call time.
        /// </summary>
        public static List<GameScenarioDescription> Scenarios { get; }
        static GameScenarioProvider()
        {
            // Positional arguments are, in order: minimum players, maximum players, minimum
            // targets, maximum targets, even-target rule and show-and-save statistics. For
            // example, Confrontation needs exactly two players and at least four targets, in an
            // even number. Entries without parameters get BaseScenarioParameters.Default, and
            // unspecified timings default to a 3 second start delay and a 60 second game. Duel
            // alone uses 5 and 300 seconds, ObstacleCourse alone scores Descending, and LevelUp
            // and ColorMixer reuse the MovingTarget and Arcade parameter classes.
            Scenarios = new List<GameScenarioDescription>
            {
                new  GameScenarioDescription(
                    "Arcade",
                    typeof(ArcadeScenario),
                    1, 4, 1, 250, false, true,
                    new ArcadeScenarioParameters(),
                    ScenarioScoreCalculationModeEnum.Ascending),

                new  GameScenarioDescription(
                    "TrainingMode",
                    typeof(TrainingModeScenario),
                    1, 1, 1, 250, false, true),

                new GameScenarioDescription(
                    "Confrontation",
                    typeof(ConfrontationScenario),
                    2, 2, 4, 250, true, true),

                 new GameScenarioDescription(
                    "Outpost",
                    typeof(OutpostScenario),
                    2, 2, 4, 250, true, true),

                new  GameScenarioDescription(
                    "MovingTarget",
                    typeof(MovingTargetScenario),
                    1, 1, 2, 250, false, true,
                    new MovingTargetScenarioParameters()),

                 new GameScenarioDescription(
                    "LevelUp",
                    typeof(LevelUpScenario),
                    1, 1, 2, 250, false, true,
                    new MovingTargetScenarioParameters()),

                 new  GameScenarioDescription(
                    "ColorMixer",
                    typeof(ColorMixerScenario),
                    1, 3, 4, 250, false, true,
                    new ArcadeScenarioParameters()),

                 new  GameScenarioDescription(
                    "ExactlyTheSame",
                    typeof(ExactlyTheSameScenario),
                    1, 4, 2, 250, false, true,
                    new ExactlyTheSameScenarioParameters()),

                 new  GameScenarioDescription(
                    "ObstacleCourse",
                    typeof(ObstacleCourseScenario),
                    1, 4, 2, 250, false, true,
                    new ObstacleCourseScenarioParameters(),
                    ScenarioScoreCalculationModeEnum.Descending),

                 new  GameScenarioDescription(
                    "Duel",
                    typeof(DuelScenario),
                    2, 2, 4, 250, true, true,
                    new DuelScenarioParameters(),
                    ScenarioScoreCalculationModeEnum.Ascending, 5, 300),

                 new GameScenarioDescription(
                    "PracticalShootingExercise",
                    typeof(PracticalShootingExerciseScenario),
                    1, 1, 1, 250, false, true),

                new  GameScenarioDescription(
                    "ProductionTests",
                    typeof(ProductionTestsShootingRangeScenario),
                     1, 4, 1, 250, false, false,
                    null,
                    ScenarioScoreCalculationModeEnum.Ascending, 3, 60, true),

                new   GameScenarioDescription(
                    "Ticker",
                    typeof(TickerShootingRangeScenario),
                     1, 4, 3, 250, false, false,
                    null,
                    ScenarioScoreCalculationModeEnum.Ascending, 3, 60, true),

                new GameScenarioDescription(
                    "Testing",
                    typeof(TestShootingRangeScenario),
                     1, 4, 1, 250, false, false,
                    null,
                    ScenarioScoreCalculationModeEnum.Ascending, 3, 60, true),

                new   GameScenarioDescription(
                    "ColorsTesting",
                    typeof(ColorsTestingShootingRangeScenario),
                     1, 4, 1, 250, false, false,
                    null,
                    ScenarioScoreCalculationModeEnum.Ascending, 3, 60, true),

                new  GameScenarioDescription(
                    "AdjustmentFire",
                    typeof(AdjustmentFireScenario),
                     1, 4, 1, 250, false, false,
                    null, ScenarioScoreCalculationModeEnum.Ascending, 3, 60, true),
            };

            // Runs after the list is filled, so the default is Arcade; reordering the list changes
            // it.
            DefaultScenario = Scenarios.First();
        }


        /// <summary>
        /// Assigned once in the static constructor and not updated if the list later changes.
        /// </summary>
        public static GameScenarioDescription DefaultScenario { get; }

        /// <summary>
        /// Compares names exactly and case-sensitively, and returns the first match, or null when
        /// nothing matches.
        /// </summary>
        public static GameScenarioDescription GetScenarioDescription(string scenarioName)
        {
            return Scenarios.FirstOrDefault(s => s.Name == scenarioName);
        }
    }

}
