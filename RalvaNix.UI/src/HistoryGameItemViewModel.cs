/*
 * Represents one row of the game history list. The item's file name encodes the start time, the
 * scenario and each player's team and id, so the list can be built from file names without opening
 * the files. ToFileName and FromFileName convert between an item and that name in both directions.
 * FromHistoryGame builds the item for a game that is about to be saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class HistoryGameItemViewModel : BaseViewModel
    {
        private const string FileExtension = ".bin";

        private CultureInfo _currentCulture;
        private DateTime _gameStartDateTime;
        private string _scenario;
        private List<IPlayer> _players;

        /// <summary>
        /// This constructor sets the culture once and does not follow later language changes. Only
        /// the constructor below subscribes to them.
        /// </summary>
        public HistoryGameItemViewModel()
        {
            CurrentCulture = LanguageManager.Instance.CurrentLanguage;
        }

        public HistoryGameItemViewModel(DateTime gameStartDateTime, string scenario, List<IPlayer> players)
        {
            _gameStartDateTime = gameStartDateTime;
            _scenario = scenario;
            _players = players;

            CurrentCulture = LanguageManager.Instance.CurrentLanguage;
            // Keeps CurrentCulture in step when the language changes. The handler holds the item
            // weakly, so the items of each reload of the list are not kept alive by the singleton;
            // one that is gone has its handler taken off at the next change.
            var item = new WeakReference<HistoryGameItemViewModel>(this);
            // The handler is declared first and assigned on the next line, so the lambda can refer
            // to itself when it unsubscribes.
            EventHandler localizationChanged = null;
            localizationChanged = (s, e) =>
            {
                if (item.TryGetTarget(out var target))
                {
                    target.CurrentCulture = LanguageManager.Instance.CurrentLanguage;
                }
                else
                {
                    LanguageManager.Instance.LocalizationChanged -= localizationChanged;
                }
            };
            LanguageManager.Instance.LocalizationChanged += localizationChanged;
        }

        public GameScenarioDescription GetScenarioDescription()
        {
            return GameScenarioProvider.GetScenarioDescription(this.Scenario);
        }

        public CultureInfo CurrentCulture
        {
            get => this._currentCulture;
            set => this.SetField(ref this._currentCulture, value);
        }

        public DateTime GameStartDateTime
        {
            get => this._gameStartDateTime;
            set => this.SetField(ref this._gameStartDateTime, value);
        }

        public string Scenario
        {
            get => this._scenario;
            set => this.SetField(ref this._scenario, value);
        }

        public List<IPlayer> Players
        {
            get => this._players;
            set => this.SetField(ref this._players, value);
        }

        public string ToFileName()
        {
            string join = string.Join(".", Players.Select(p => GetPlayerNumber(p)));
            return $"{this.GameStartDateTime:yyyy.MM.dd.HH.mm.ss}_{Scenario}_{join}{FileExtension}";
        }

        public static HistoryGameItemViewModel FromFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !fileName.Contains(FileExtension))
            {
                return null;
            }

            // GetFileNameWithoutExtension drops the folder and the final ".bin" only, so the dots
            // inside the timestamp survive. A scenario name that contains '_' produces more than
            // three parts and is rejected.
            string[] fileNameArray = Path.GetFileNameWithoutExtension(fileName).Split('_');
            if (fileNameArray.Length != 3 || fileNameArray.Any(p => string.IsNullOrEmpty(p)))
            {
                return null;
            }

            // ParseExact uses the invariant culture, so the timestamp parses the same way whatever
            // the UI language. A part that does not match the format throws FormatException.
            DateTime gameStartDateTime = DateTime.ParseExact(fileNameArray[0], "yyyy.MM.dd.HH.mm.ss", CultureInfo.InvariantCulture);
            string scenario = fileNameArray[1];
            List<IPlayer> players = new List<IPlayer>();

            string[] playersArray = fileNameArray[2].Split('.');
            if (playersArray.Length.IsOdd())
            {
                return null;
            }

            for (int i = 0; i < playersArray.Length; i += 2)
            {
                int teamNumber = playersArray[i].ToInt();
                int playerNumber = playersArray[i + 1].ToInt();
                players.Add(GetPlayer(teamNumber, playerNumber));
            }

            return new HistoryGameItemViewModel(gameStartDateTime, scenario, players);
        }

        public static HistoryGameItemViewModel FromHistoryGame(HistoryGame game)
        {
            // GameStartTime.Value throws InvalidOperationException when the flow has no start
            // time. Players come from the statistics in the order they are listed, with Distinct
            // removing repeats.
            return new HistoryGameItemViewModel(game.GameFlow.GameStartTime.Value, game.Scenario, game.Statistic.Statistics.Select(s => s.Value.Player).Distinct().ToList());
        }

        private static string GetPlayerNumber(IPlayer player)
        {
            switch (player.Team)
            {
                case TeamEnum.Red:
                    return $"1.{player.PlayerId}";
                case TeamEnum.Blue:
                    return $"2.{player.PlayerId}";
                case TeamEnum.Yellow:
                    return $"3.{player.PlayerId}";
                case TeamEnum.Green:
                    return $"4.{player.PlayerId}";
                default:
                    return "";
            }
        }

        private static IPlayer GetPlayer(int teamNumber, int playerId)
        {
            switch (teamNumber)
            {

                case 1:
                    return new Player(TeamEnum.Red, playerId);
                case 2:
                    return new Player(TeamEnum.Blue, playerId);
                case 3:
                    return new Player(TeamEnum.Yellow, playerId);
                case 4:
                    return new Player(TeamEnum.Green, playerId);
                default:
                    return null;
            }
        }
    }
}
