/*
 * Stores and finds saved games under the history directory, with one subfolder per month named
 * "yyyy.MM". SaveGame writes a snapshot whose file name comes from HistoryGameItemViewModel.
 * GetGameList and GetLastScenario read only file names, and LoadGame rebuilds a file's path from
 * an item and deserializes it. A file is found again only if its month folder and name are rebuilt
 * to match what SaveGame wrote.
 */
using RalvaNix.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalvaNix.UI
{
    public class HistoryGameProvider
    {
        public static List<HistoryGameItemViewModel> GetGameList()
        {
            List<HistoryGameItemViewModel> games = new List<HistoryGameItemViewModel>();

            string historyPath = PathManager.RalvaNixGameHistoryDirectory;
            if (!Directory.Exists(historyPath))
            {
                Directory.CreateDirectory(historyPath);
            }
            
            // AllDirectories makes the search cover the month subfolders. Files whose names do not
            // parse are left out.
            string[] files = Directory.GetFiles(historyPath, "*.bin", SearchOption.AllDirectories);

            if (files.Length > 0)
            {
                foreach (var file in files)
                {
                    HistoryGameItemViewModel game = HistoryGameItemViewModel.FromFileName(file);
                    if (game != null)
                    {
                        games.Add(game);
                    }
                }
            }

            return games.OrderByDescending(g => g.GameStartDateTime).ToList();

        }

        public static void SaveGame(GameStatistic statistic, IGameFlow gameFlow, GameScenarioDescription scenario)
        {
            var historyGame = new HistoryGame(statistic, gameFlow, scenario.Name);
            string gameFileName = HistoryGameItemViewModel.FromHistoryGame(historyGame).ToFileName();
            // A flow without a start time is filed under the current month.
            string gameDirectory = GetGameHistoryDirectory(gameFlow.GameStartTime ?? DateTime.Now);
            string historyGameFilePath = Path.Combine(gameDirectory, gameFileName);

            historyGame.Serialize(historyGameFilePath);
        }

        public static HistoryGame LoadGame(HistoryGameItemViewModel historyGame)
        {
            // Uses the same month folder rule as SaveGame. Items parsed from file names keep their
            // player order, so ToFileName rebuilds the name that is on disk.
            string gameDirectory = GetGameHistoryDirectory(historyGame.GameStartDateTime);
            string gameFileName = historyGame.ToFileName();
            string historyGameFilePath = Path.Combine(gameDirectory, gameFileName);

            return LoadGame(historyGameFilePath);
        }

        public static HistoryGame LoadGame(string fileName)
        {
            return HistoryGame.Deserialize(fileName);
        }

        /// <summary>
        /// Получить название последнего сценария
        /// </summary>
        /// <returns>Название сценария</returns>
        public static string GetLastScenario()
        {
            string defaultScenarioName = GameScenarioProvider.DefaultScenario.Name;
            string historyPath = PathManager.RalvaNixGameHistoryDirectory;
            if (!Directory.Exists(historyPath))
            {
                Directory.CreateDirectory(historyPath);
                return defaultScenarioName;
            }

            DirectoryInfo[] monthDirectories = new DirectoryInfo(historyPath).GetDirectories("*", SearchOption.TopDirectoryOnly);
            if (monthDirectories.Length == 0)
            {
                return defaultScenarioName;
            }
            // Takes the most recently written month folder and then the newest file in it by
            // creation time. An empty folder or a name that does not parse falls back to the
            // default scenario.
            DirectoryInfo dir = monthDirectories.OrderByDescending(d => d.LastWriteTime).First();
            FileInfo[] files = dir.GetFiles("*.bin", SearchOption.AllDirectories);
            if (files.Length == 0)
            {
                return defaultScenarioName;
            }

            return HistoryGameItemViewModel.FromFileName(files.OrderByDescending(f => f.CreationTime).First().Name)?.Scenario ?? defaultScenarioName;
        }

        /// <summary>
        /// Получить путь для сохранения файла истории
        /// </summary>
        /// <param name="datetime">Время проведения игры</param>
        /// <returns>Путь</returns>
        private static string GetGameHistoryDirectory(DateTime datetime)
        {
            string historyPath = PathManager.RalvaNixGameHistoryDirectory;
            if (!Directory.Exists(historyPath))
            {
                Directory.CreateDirectory(historyPath);
            }

            // For example, a game started in March of a year goes to the "<yyyy>.03" subfolder.
            // Both folders are created if missing, so the returned path always exists.
            string subfolder = Path.Combine(historyPath, datetime.ToString("yyyy.MM"));
            if (!Directory.Exists(subfolder))
            {
                Directory.CreateDirectory(subfolder);
            }

            return subfolder;
        }
    }
}
