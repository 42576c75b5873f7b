/*
 * Picks the leading player statistic and a draw flag for the game results modal. The pick depends
 * on the scenario's score calculation mode: the default is the highest score, and Descending takes
 * the lowest positive score. The constructor runs the whole calculation once, and the bound
 * properties raise change notifications through SetField. PreviewCommand passes the given game
 * flow to the navigator.
 */
using System.Collections.Generic;
using System.Linq;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class GameResultsViewModel : BaseModalViewModel
    {
        /// <summary>
        /// Starts as a statistic for Red player 1, and it stays that way when the constructor
        /// returns early on empty statistics.
        /// </summary>
        private IPlayerStatistic _playerStatistic = new PlayerStatistic(new Player(TeamEnum.Red, 1));
        private IGameStatistic _statistic;
        private bool _isDraw;

        public RelayCommand PreviewCommand { get; set; }

        /// <summary>
        /// Fills sample values: a leading statistic with score 9 and a game statistic for four
        /// players, one per team.
        /// </summary>
        public GameResultsViewModel()
        {
            PlayerStatistic = new PlayerStatistic(new Player(TeamEnum.Red, 1))
            {
                Score = 9
            };
            Statistic = new GameStatistic(new List<Player>
            {
                new Player(TeamEnum.Red, 1),
                new Player(TeamEnum.Blue, 2),
                new Player(TeamEnum.Yellow, 3),
                new Player(TeamEnum.Green, 4)
            });
        }

        public GameResultsViewModel(string scenarioName, IGameStatistic statistic, IGameFlow gameFlow, IGameFlowNavigator gameFlowNavigator, bool isHistoryGameResults = false)
        {
            // With no statistics the constructor stops here, so Statistic stays null,
            // PreviewCommand is never created and IsHistoryGameResults stays false.
            if (statistic.Statistics == null || statistic.Statistics.Count == 0)
            {
                return;
            }

            Statistic = statistic;
            var playerStatistics = statistic.Statistics.Select(s => s.Value).ToList();

            var scenarioDescription = GameScenarioProvider.GetScenarioDescription(scenarioName);

            // An unknown scenario name falls back to the highest score, as the default mode does.
            if (scenarioDescription != null)
            {
                switch (scenarioDescription.ScoreCalculationMode)
                {
                    case ScenarioScoreCalculationModeEnum.Ascending:
                    {                        
                        // Ascending mode takes the highest score. Among equal scores,
                        // OrderByDescending keeps the first one met.
                        PlayerStatistic = playerStatistics.OrderByDescending(s => s.Score).First();
                        break;
                    }

                    case ScenarioScoreCalculationModeEnum.Descending:
                    {
                        // Descending mode takes the lowest score above zero. For scores 0, 3 and 5
                        // it picks 3. If every score is zero or negative, it takes the first
                        // statistic in enumeration order.
                        var withPositiveScore = playerStatistics.Where(s=>s.Score > 0);
                        if (withPositiveScore.Count() > 0)
                        {
                            PlayerStatistic = withPositiveScore.OrderBy(s => s.Score).First();
                        }
                        else
                        {
                            PlayerStatistic = playerStatistics.First();
                        }
                        break;
                    }

                    default:
                        PlayerStatistic = playerStatistics.OrderByDescending(s => s.Score).First();
                        break;
                }
            }
            else
            {
                PlayerStatistic = playerStatistics.OrderByDescending(s => s.Score).First();
            }

            // The draw is judged on the two best scores by the mode: the highest, or in Descending
            // mode the lowest positive (zeros last). A single player is never a draw.
            var topTwo = (scenarioDescription?.ScoreCalculationMode == ScenarioScoreCalculationModeEnum.Descending
                ? playerStatistics.OrderBy(s => s.Score > 0 ? s.Score : int.MaxValue)
                : playerStatistics.OrderByDescending(s => s.Score)).Take(2).ToList();
            IsDraw = topTwo.Count == 2 && topTwo[0].Score == topTwo[1].Score;

            // The null check lets a missing navigator make the command do nothing.
            PreviewCommand = new RelayCommand(o =>
            {
                gameFlowNavigator?.OpenCloseGameFlowWindow(gameFlow);
            });

            IsHistoryGameResults = isHistoryGameResults;
        }

        public bool IsHistoryGameResults { get; set; }

        public IPlayerStatistic PlayerStatistic
        {
            get => _playerStatistic;
            set => SetField(ref _playerStatistic, value);
        }

        public IGameStatistic Statistic
        {
            get => _statistic;
            set => SetField(ref _statistic, value);
        }

        public bool IsDraw
        {
            get => _isDraw;
            set => SetField(ref _isDraw, value);
        }
    }
}
