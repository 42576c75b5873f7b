/*
 * Lists the saved games for the history screen and opens one of them. Each navigation to the
 * screen rebuilds the list from the files on disk through HistoryGameProvider. The command loads
 * the chosen entry's full record, shows its results and passes its game flow to the main window's
 * preview.
 */
using System;
using System.Collections.Generic;

using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class GameHistoryViewModel : NavigationViewModel
    {
        private List<HistoryGameItemViewModel> _historyGames;

        /// <summary>
        /// Chains to the controller constructor with null, so OpenGameHistoryCommand is still
        /// created. The fixed sample list set here is replaced on the first call to Navigated.
        /// </summary>
        public GameHistoryViewModel() : this(null)
        {
            var now = DateTime.Now;
            // Value to design mode
            this.HistoryGames = new List<HistoryGameItemViewModel>
            {
              new HistoryGameItemViewModel(now, "Arcade", new List<IPlayer> { new Player(TeamEnum.Red, 12), new Player(TeamEnum.Blue, 41), new Player(TeamEnum.Green , 3), new Player(TeamEnum.Yellow, 7) }),
              new HistoryGameItemViewModel(now, "ColorMixer", new List<IPlayer> { new Player(TeamEnum.Blue, 41), new Player(TeamEnum.Green , 3), }),
              new HistoryGameItemViewModel(now, "Confrontation", new List<IPlayer> { new Player(TeamEnum.Red, 12), new Player(TeamEnum.Yellow, 7) }),
              new HistoryGameItemViewModel(now, "LevelUp", new List<IPlayer> { new Player(TeamEnum.Red, 12) }),
              new HistoryGameItemViewModel(now, "MovingTarget", new List<IPlayer> { new Player(TeamEnum.Blue, 41) }),
              new HistoryGameItemViewModel(now, "Outpost", new List<IPlayer> { new Player(TeamEnum.Blue, 41), new Player(TeamEnum.Green , 3) }),
              new HistoryGameItemViewModel(now, "TrainingMode", new List<IPlayer> { new Player(TeamEnum.Green , 3) }),
            };
        }

        public RelayCommand OpenGameHistoryCommand { get; set; }

        public GameHistoryViewModel(NavigationController navigationController) : base(navigationController)
        {
            OpenGameHistoryCommand = new RelayCommand(o =>
           {
               // A parameter that is not a history item, null included, makes the command return
               // without doing anything.
               if (!(o is HistoryGameItemViewModel selectedHistoryGame))
               {
                   return;
               }

               // The file path is rebuilt from the item's start time, scenario and players, so the
               // item must describe a game that was saved under that name.
               var loaded = HistoryGameProvider.LoadGame(selectedHistoryGame);

               // The results dialog gets the loaded scenario name, statistics and flow before the
               // preview window is updated with the same flow.
               ModalController.Instance.ShowGameResultsMessage(loaded.Scenario, loaded.Statistic, loaded.GameFlow, this._navigationController.MainViewModel, true);
               this._navigationController.MainViewModel.UpdateGameFlowOnPreviewWindow(loaded.GameFlow);
           }, null);
        }

        public List<HistoryGameItemViewModel> HistoryGames
        {
            get => this._historyGames;
            set => this.SetField(ref this._historyGames, value);
        }

        public override void Navigated(INavigationArguments navigationArgs)
        {
            // Replaces the whole list with a fresh one sorted newest first, so files saved since
            // the last visit show up.
            HistoryGames = HistoryGameProvider.GetGameList();
        }

        public override void NavigatedFrom()
        {
        }
    }
}
