using System;
using RalvaNix.Core;


namespace RalvaNix.UI
{
    /// <summary>
    /// Описание сценария
    /// </summary>
    public class GameScenarioDescription
    {
        /// <summary>
        /// All counts are stored as given and never cross-checked, for example that min does not
        /// exceed max.
        /// </summary>
        public GameScenarioDescription(
            string name,
            Type scenarioType,
            int minPlayers,
            int maxPlayers,
            int minTargets,
            int maxTargets,
            bool evenTargetsNumber,
            bool showAndSaveStatistic,
            BaseScenarioParameters defaultScenarioParameters = null,
            ScenarioScoreCalculationModeEnum scoreCalculationMode = ScenarioScoreCalculationModeEnum.Ascending,
            int defaultTimeToStartSeconds = 3,
            int defaultGameDurationSeconds = 60,
            bool isTestScenario = false)
        {
            Name = name;
            ScenarioType = scenarioType;
            // A null argument is replaced with BaseScenarioParameters.Default, so scenarios
            // without their own parameters share that one object.
            DefaultScenarioParameters = defaultScenarioParameters ?? BaseScenarioParameters.Default;

            PlayersCountMin = minPlayers;
            PlayersCountMax = maxPlayers;

            TargetsCountMin = minTargets;
            TargetsCountMax = maxTargets;

            TargetsNumberMustBeEven = evenTargetsNumber;
            ShowAndSaveStatistic = showAndSaveStatistic;
            ScoreCalculationMode = scoreCalculationMode;

            // Whole seconds become TimeSpans, so 300 becomes five minutes.
            DefaultTimeToStart = TimeSpan.FromSeconds(defaultTimeToStartSeconds);
            DefaultGameDuration = TimeSpan.FromSeconds(defaultGameDurationSeconds);

            IsTestScenario = isTestScenario;
        }

        /// <summary>
        /// Score calculation mode. Ascending means that the best score has the highest score.
        /// Descending means that the best score has the smallest score.
        /// </summary>
        public ScenarioScoreCalculationModeEnum ScoreCalculationMode { get; }

        public string Name { get; }

        public Type ScenarioType { get; }

        public bool ShowAndSaveStatistic { get; }

        public BaseScenarioParameters DefaultScenarioParameters { get; }

        /// <summary>
        /// Минимальное количество стрелков
        /// </summary>
        public int PlayersCountMin { get; }

        /// <summary>
        /// Максимальное количество стрелков
        /// </summary>
        public int PlayersCountMax { get; }

        /// <summary>
        /// Минимальное количество мишеней
        /// </summary>
        public int TargetsCountMin { get; }

        /// <summary>
        /// Максимальное количество мишеней
        /// </summary>
        public int TargetsCountMax { get; }

        /// <summary>
        /// Метка - команда должна состоять из четного числа мишеней
        /// </summary>
        public bool TargetsNumberMustBeEven { get; }

        /// <summary>
        /// Default time before game start
        /// </summary>
        public TimeSpan DefaultTimeToStart { get; set; }

        /// <summary>
        /// Default game duration
        /// </summary>
        public TimeSpan DefaultGameDuration { get; set; }

        /// <summary>
        /// True if this scenario is designed for testing only
        /// </summary>
        public bool IsTestScenario { get; set; }

        /// <summary>
        /// Локализованное название сценария
        /// </summary>
        public string LocalizedName
        {
            get
            {
                // A blank Name returns an empty string instead of looking up the bare key
                // "Scenario.".
                if (!string.IsNullOrWhiteSpace(Name))
                    return LocalizationHelper.GetTitleByKey($"Scenario.{Name}");

                return string.Empty;
            }
        }

        /// <summary>
        /// Локализованный текст цели сценария
        /// </summary>
        public string LocalizedGoalDescription => LocalizationHelper.GetTitleByKey($"ScenarioDescriptionGoal.{Name}");

        /// <summary>
        /// Локализованный текст формирования очков
        /// </summary>
        public string LocalizedPointsDescription => LocalizationHelper.GetTitleByKey($"ScenarioDescriptionPoints.{Name}");
    }
}
