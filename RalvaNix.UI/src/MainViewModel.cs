/*
 * Runs the main screen of a radio-controlled shooting range. It holds the radio cores and their
 * targets, the player list and the chosen scenario, and turns UI commands into calls on
 * ShootingRangeEngine, GameEngine and the settings store. Saved devices and players are loaded in
 * the navigation constructor, and each later change to cores or players is written back through
 * SettingsManager.SaveSettings. While the add-player dialog listens for identification shots,
 * _playersIdentificationInProgress disables the start, stop and test commands and makes searches
 * and test runs return early. Game starts go through GameEngine.StartGame and set IsGameStarted,
 * which pauses the periodic target refresh and blocks opening application settings.
 */
using RalvaNix.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RalvaNix.UI
{
    /// <summary>
    /// Each core view model it creates receives this instance as its navigator and core provider.
    /// </summary>
    public class MainViewModel : NavigationViewModel, IGameFlowNavigator, IRadioFrequencyCoreProvider
    {
        /// <summary>
        /// Finds radio cores during a search and on reconnect. It is assigned only in the
        /// navigation constructor, so the design-time instance has none.
        /// </summary>
        private readonly ShootingRangeEngine _shootingRangeEngine;
        /// <summary>
        /// Serializes IdentificationShotReceived so that one shot at a time updates the dialog's
        /// player and the per-target token dictionary.
        /// </summary>
        private readonly object _playersIdentificationLock = new object();
        /// <summary>
        /// True between a successful RunPlayersIdentification and StopPlayersIdentification.
        /// Command CanExecute predicates and several public methods read it to refuse work during
        /// identification.
        /// </summary>
        private bool _playersIdentificationInProgress;
        /// <summary>
        /// Holds one token source per target. A new shot on a target cancels that target's previous
        /// display task, so its delayed turn-off cannot blank the newer number.
        /// </summary>
        private Dictionary<IRadioFrequencyTarget, CancellationTokenSource> _identificationShotCancellationTokenSource = new Dictionary<IRadioFrequencyTarget, CancellationTokenSource>();

        /// <summary>
        /// Holds the game flow last returned by GameEngine.StartGame or passed to SetGameFlow. The
        /// preview window plots it.
        /// </summary>
        private IGameFlow _gameFlow;
        /// <summary>
        /// Holds the add-player dialog's view model. Identification shots write the shot's team and
        /// id into it.
        /// </summary>
        private EditPlayerViewModel _editPlayerViewModel;

        /// <summary>
        /// Given to every core view model. It rebuilds the player statistics when a target is
        /// removed.
        /// </summary>
        private readonly Action _targetRemovedCallback;

        public SoundControllerViewModel SoundController { get; }

        /// <summary>
        /// Makes sure RunUpdateTargetsInformationTask starts its loop only once per instance.
        /// </summary>
        private bool _isUpdateTargetsInformationTaskStarted;

        private bool _isUpdateAvailable;

        /// <summary>
        /// Backs IsGameStarted, which the refresh loop, the test modes and the settings command all
        /// read.
        /// </summary>
        private bool _isGameStarted;
        private GameScenario _scenario;

        public ScenarioPreviewWindow ScenarioPreviewWindow { get; set; }

        /// <summary>
        /// Starts as the default scenario's name. Navigated replaces it with the last scenario
        /// stored in settings.
        /// </summary>
        private string _lastScenario = GameScenarioProvider.DefaultScenario.Name;

        private CultureInfo _currentCulture;

        private WpfObservableRangeCollection<RadioFrequencyCoreViewModel> _radioFrequencyCores;

        private List<GameScenarioDescription> _scenarios;

        private GameScenarioDescription _selectedScenario;

        private WpfObservableRangeCollection<Player> _players;

        private WpfObservableRangeCollection<Player> _playersUsedInGame;

        private GameStatistic _statistic;

        private SlidingPanelVisibility _devicesSlidingPanelVisible = SlidingPanelVisibility.Hidden;

        private bool _isDevicesSearchingInProgress;

        private string _logText = string.Empty;

        public ModalBaseViewModel ModalBaseViewModel { get; }

        public RelayCommand SearchDevicesCommand { get; set; }

        public RelayCommand StartCommand { get; set; }

        public RelayCommand StopCommand { get; set; }

        public RelayCommand TestCommand { get; set; }
        public RelayCommand PreviewCommand { get; set; }

        public RelayCommand StartPlayersSearchCommand { get; set; }
        public RelayCommand StopPlayersSearchCommand { get; set; }
        public RelayCommand DeletePlayerCommand { get; set; }

        public GameEngine GameEngine { get; }

        public RelayCommand NavigateApplicationSettingsCommand { get; set; }

        public RelayCommand NavigateScenarioCommand { get; set; }

        public RelayCommand OpenDevicesPanel { get; set; }

        public RelayCommand CloseDevicesPanel { get; set; }

        public RelayCommand DeleteCoreCommand { get; set; }

        public RelayCommand AddPlayerCommand { get; set; }

        public RelayCommand OpenLobbyCommand { get; set; }

        public RelayCommand ChangeUsePlayerInGameCommand { get; set; }
        public RelayCommand NavigateGameHistoryCommand { get; set; }
        public RelayCommand OpenSocialMediaCommand { get; set; }
        public RelayCommand OpenShopCommand { get; set; }

        public RelayCommand NavigateTutorialCommand { get; set; }

        /// <summary>
        /// This design-time constructor creates no engine, commands or navigation controller, only
        /// two mock cores with three and five targets. _targetRemovedCallback is still null when
        /// the cores receive it.
        /// </summary>
        public MainViewModel() : base(null)
        {
            SoundController = new SoundControllerViewModel();
            _radioFrequencyCores = new WpfObservableRangeCollection<RadioFrequencyCoreViewModel>();
            CurrentCulture = LanguageManager.Instance.CurrentLanguage;
            //design time only

            RadioFrequencyCoreViewModel core1 = new RadioFrequencyCoreViewModel(this, new MockRadioFrequencyCore(7), 1, _targetRemovedCallback);

            core1.Targets = new WpfObservableRangeCollection<RadioFrequencyTargetViewModel>
            {
                new RadioFrequencyTargetViewModel(new MockRadioFrequencyTarget(1, 1),core1),
                new RadioFrequencyTargetViewModel(new MockRadioFrequencyTarget(1, 2),core1),
                new RadioFrequencyTargetViewModel(new MockRadioFrequencyTarget(1, 3),core1)
            };

            RadioFrequencyCoreViewModel core2 = new RadioFrequencyCoreViewModel(this, new MockRadioFrequencyCore(8), 2, _targetRemovedCallback);

            core2.Targets = new WpfObservableRangeCollection<RadioFrequencyTargetViewModel>
            {
                new RadioFrequencyTargetViewModel(new MockRadioFrequencyTarget(2, 1),core2),
                new RadioFrequencyTargetViewModel(new MockRadioFrequencyTarget(2, 2),core2),
                new RadioFrequencyTargetViewModel(new MockRadioFrequencyTarget(2, 3),core2),
                new RadioFrequencyTargetViewModel(new MockRadioFrequencyTarget(2, 4),core2),
                new RadioFrequencyTargetViewModel(new MockRadioFrequencyTarget(2, 5),core2)
            };

            _radioFrequencyCores.Add(core1);
            _radioFrequencyCores.Add(core2);
        }

        /// <summary>
        /// The order of steps matters here: the modal host is registered before any dialog command
        /// exists, the core list is created before devices load, and the removal callback is
        /// assigned before LoadDevicesFromConfiguration hands it to the cores.
        /// </summary>
        public MainViewModel(NavigationController navigationController) : base(navigationController)
        {
            SoundController = new SoundControllerViewModel();
            _shootingRangeEngine = new ShootingRangeEngine();
            _players = new WpfObservableRangeCollection<Player>();
            ModalBaseViewModel = new ModalBaseViewModel();
            // The shared ModalController needs this host before any dialog can be shown, including
            // the add-player dialog, messages and the tutorial.
            ModalController.Instance.Initialize(ModalBaseViewModel);

            SearchDevicesCommand = new RelayCommand(SearchForDevices);

            // The second lambda is the CanExecute predicate. Start, stop and test stay disabled
            // while identification shots are being collected.
            StartCommand = new RelayCommand(Start, c => !_playersIdentificationInProgress);
            StopCommand = new RelayCommand(Stop, c => !_playersIdentificationInProgress);
            TestCommand = new RelayCommand(Test, c => !_playersIdentificationInProgress);

            // Application settings can be opened only while no game is running.
            NavigateApplicationSettingsCommand = new RelayCommand(o =>
            {
                _navigationController.NavigateApplicationSettings();
            }, c => !IsGameStarted);

            NavigateScenarioCommand = new RelayCommand(o =>
            {
                _navigationController.NavigateMainView();
            });

            NavigateGameHistoryCommand = new RelayCommand(o =>
            {
                _navigationController.NavigateGameHistory();
            });

            // Toggles the device panel. While the lobby is open, a visible panel stays visible, so
            // in the lobby this command can only open it.
            OpenDevicesPanel = new RelayCommand(o =>
            {
                if (IsLobbyOpen && DevicesSlidingPanelVisible == SlidingPanelVisibility.Visible)
                {
                    return;
                }
                DevicesSlidingPanelVisible =
                    DevicesSlidingPanelVisible == SlidingPanelVisibility.Hidden ?
                    SlidingPanelVisibility.Visible :
                    SlidingPanelVisibility.Hidden;

                // Each time the panel opens, it is scrolled back to the top.
                if (DevicesSlidingPanelVisible == SlidingPanelVisibility.Visible)
                {
                    _navigationController.ScrollToTopDevicePanel();
                }
            });

            CloseDevicesPanel = new RelayCommand(o =>
            {
                DevicesSlidingPanelVisible = SlidingPanelVisibility.Hidden;
            });

            CurrentCulture = LanguageManager.Instance.CurrentLanguage;
            // Raises a change for Scenario as well as CurrentCulture, so bindings on the scenario
            // are re-evaluated for the new language.
            LanguageManager.Instance.LocalizationChanged += (s, e) =>
            {
                CurrentCulture = LanguageManager.Instance.CurrentLanguage;
                OnPropertyChanged(nameof(Scenario));
            };

            // Opens or closes the preview window for the current _gameFlow.
            PreviewCommand = new RelayCommand(o =>
            {
                OpenCloseGameFlowWindow();
            });

            // Starts empty. LoadDevicesFromConfiguration later replaces the whole collection from
            // a background task.
            _radioFrequencyCores = new WpfObservableRangeCollection<RadioFrequencyCoreViewModel>();

            _scenarios = GameScenarioProvider.Scenarios;
            // Indexing requires the provider to return at least one scenario; the first one is the
            // initial selection.
            _selectedScenario = _scenarios[0];

            // Log messages can arrive on any thread, so they are moved to the UI thread before
            // being appended to LogText.
            DebugLog.NewMessage += (message) => SyncNotifyExtension.InvokeInUIThread(() => AppendText(message));
            GameEngine = new GameEngine(SoundController);

            // Set before the devices load, so their cores get it.
            _targetRemovedCallback = () =>
            {
                UpdatePlayersInformation();
            };
            // Devices load on a worker task, while players load synchronously before the
            // constructor continues.
            LoadDevicesFromConfiguration();
            LoadPlayersFromConfiguration();
            // Ignores any parameter that is not a core view model. Otherwise it removes the core,
            // disposes its connection, saves the remaining device list and rebuilds the
            // statistics.
            DeleteCoreCommand = new RelayCommand(o =>
            {
                if (!(o is RadioFrequencyCoreViewModel core))
                {
                    return;
                }
                RadioFrequencyCores.Remove(core);
                core.Core.Dispose();
                UpdateDevicesConfiguration();
                UpdatePlayersInformation();
            });

            AddPlayerCommand = new RelayCommand(o =>
            {
                // Runs on a worker thread because the dialog call returns only after the dialog
                // closes, and identification shots fill the dialog in the meantime.
                Task.Run(() =>
                {
                    // Proposes the first team, in enum order, that no player uses yet. When every
                    // team is taken it falls back to Red.
                    var availableTeams = Enum.GetValues(typeof(TeamEnum))
                        .Cast<TeamEnum>()
                        .ToList()
                        .Except(Players.Select(p => p.Team))
                        .ToList();

                    var team = availableTeams.Count == 0 ? TeamEnum.Red : availableTeams.First();
                    var ids = Players.Select(p => p.PlayerId).ToList();
                    // Picks the smallest positive id not in use: ids {1, 2, 4} give 3, and an
                    // empty list gives 1. Except yields lazily, so the scan stops at the first
                    // free number rather than walking to int.MaxValue.
                    var id = Enumerable.Range(1, int.MaxValue).Except(ids).FirstOrDefault();
                    _editPlayerViewModel = new EditPlayerViewModel(team, id);
                    // Starts listening on online cores that have targets, so a shot at a target
                    // fills the dialog with the shooter's team and id. It does nothing if no such
                    // core exists.
                    RunPlayersIdentification();
                    // The finally block stops identification and refreshes statistics whether the
                    // dialog is confirmed, cancelled or throws.
                    try
                    {
                        var result = ShowAddPlayerDialog(_editPlayerViewModel);
                        if (!result.DialogResult)
                        {
                            return;
                        }
                        // Only a confirmed dialog gets here. ShowAddPlayerDialog has already
                        // rejected duplicate ids and filled in a blank name.
                        Players.Add(result.Player);
                        UpdatePlayersConfiguration();
                    }
                    finally
                    {
                        StopPlayersIdentification();
                        UpdatePlayersInformation();
                    }
                });
            });

            // Ignores any parameter that is not a Player. Otherwise it removes the player, saves
            // the list and rebuilds the statistics.
            DeletePlayerCommand = new RelayCommand(p =>
            {
                if (p is Player player)
                {
                    Players.Remove(player);
                    UpdatePlayersConfiguration();
                    UpdatePlayersInformation();
                }
            });

            // Does not change UseInGame itself. It saves the players' current flags and rebuilds
            // PlayersUsedInGame and the statistics from them.
            ChangeUsePlayerInGameCommand = new RelayCommand(p =>
            {
                if (p is Player player)
                {
                    UpdatePlayersConfiguration();
                    UpdatePlayersInformation();
                }
            });

            OpenLobbyCommand = new RelayCommand(o =>
            {
                // Scenario is cleared first, so a missing name, an unknown name or a failed
                // construction leaves no scenario selected.
                Scenario = null;
                if (!(o is string scenarioName))
                {
                    return;
                }

                // Looks up the scenario description by the name passed as the command parameter.
                GameScenarioDescription description = GameScenarioProvider.Scenarios.FirstOrDefault(s => s.Name == scenarioName);
                if (description == null)
                {
                    return;
                }
                // The scenario type is built by reflection with its description as the only
                // constructor argument. Activator.CreateInstance throws when no such constructor
                // exists; the pattern check only filters out results that are not a GameScenario.
                if (!(Activator.CreateInstance(description.ScenarioType, description) is GameScenario scenario))
                {
                    return;
                }

                Scenario = scenario;
                // Gives the scenario the game engine as its stop executor before the lobby opens
                // with it.
                Scenario.SetGameStopExecutor(GameEngine);
                _navigationController.NavigateLobby(scenario, Players);
                UpdatePlayersInformation();
            });

            // A non-null update marks an update as available, and null clears the mark.
            ApplicationUpdater.UpdateReceived += u => IsUpdateAvailable = u != null;

            OpenSocialMediaCommand = new RelayCommand(p =>
            {
                // The page is chosen by the prefix of the current culture's name. Cultures
                // starting with neither prefix open nothing.
                if (LanguageManager.Instance.CurrentLanguage.Name.StartsWith("en"))
                {
                    System.Diagnostics.Process.Start("https://social-en.example/shootingrange");
                    return;
                }

                if (LanguageManager.Instance.CurrentLanguage.Name.StartsWith("ru"))
                {
                    System.Diagnostics.Process.Start("https://social-ru.example/shootingrange");
                }
            });

            OpenShopCommand = new RelayCommand(p =>
            {
                // Uses the same culture-prefix choice as the social media command, with its own
                // pair of pages.
                if (LanguageManager.Instance.CurrentLanguage.Name.StartsWith("en"))
                {
                    System.Diagnostics.Process.Start("https://shop.example/equipments");
                    return;
                }

                if (LanguageManager.Instance.CurrentLanguage.Name.StartsWith("ru"))
                {
                    System.Diagnostics.Process.Start("https://shop-ru.example/shop/");
                }
            });

            // Shows the tutorial through the shared modal controller.
            NavigateTutorialCommand = new RelayCommand(o => ModalController.Instance.ShowTutorial());
        }

        /// <summary>
        /// Unlike the toggle command, this opens the panel and scrolls it to the top even when the
        /// lobby is open.
        /// </summary>
        public void ShowDevicesPanel()
        {
            DevicesSlidingPanelVisible = SlidingPanelVisibility.Visible;
            _navigationController.ScrollToTopDevicePanel();
        }

        public void HideDevicesPanel()
        {
            DevicesSlidingPanelVisible = SlidingPanelVisibility.Hidden;
        }

        /// <summary>
        /// Starts a single background loop that refreshes target information once a minute. The
        /// first pass runs at once, and passes are skipped while a game is running.
        /// </summary>
        private void RunUpdateTargetsInformationTask()
        {
            if (_isUpdateTargetsInformationTaskStarted)
            {
                return;
            }
            _isUpdateTargetsInformationTaskStarted = true;
            // The loop runs for as long as the process does. During a game only the update is
            // skipped; the one-minute sleep still happens.
            Task.Run(async () =>
            {
                while (true)
                {                    
                    if (!IsGameStarted)
                    {
                        UpdateTargetsInformation();
                    }
                    Thread.Sleep(60000);//one minute
                }
            });
        }

        /// <summary>
        /// For each core, asks the core to refresh its targets' information and then notifies each
        /// target view model. An exception stops the pass for the remaining cores and is logged;
        /// the next pass comes a minute later.
        /// </summary>
        private void UpdateTargetsInformation()
        {
            try
            {
                // Reads RadioFrequencyCores on a worker thread, so it sees whichever collection
                // the property holds at that moment.
                foreach (var core in RadioFrequencyCores)
                {
                    core.Core.UpdateTargetsInfo(core.Targets.Select(t => t.Target).ToList());
                    core.Targets.ForEach(t => t.NotifyTargetUpdated());
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write(ex.ToString());
            }
        }

        public void OpenCloseGameFlowWindow()
        {
            OpenCloseGameFlowWindow(_gameFlow);
        }

        /// <summary>
        /// Acts as a toggle: a loaded window is closed, otherwise a new window is created, plotted
        /// for the given flow and shown.
        /// </summary>
        public void OpenCloseGameFlowWindow(IGameFlow gameFlow)
        {
            if (ScenarioPreviewWindow?.IsLoaded == true)
            {
                ScenarioPreviewWindow.Close();
                return;
            }
            ScenarioPreviewWindow = new ScenarioPreviewWindow();
            ScenarioPreviewWindow.CreateScenarioPlot(gameFlow);
            ScenarioPreviewWindow.Show();
        }

        public void SetGameFlow(IGameFlow gameFlow)
        {
            _gameFlow = gameFlow;
        }

        /// <summary>
        /// Reads false when there is no navigation controller, as in design time, or no current
        /// view.
        /// </summary>
        public bool IsLobbyOpen => _navigationController?.Current?.IsLobbyView ?? false;

        /// <summary>
        /// Repeats by recursion until the user cancels or enters an id not already in Players. The
        /// same view model is shown again, so the values already entered stay in the dialog.
        /// </summary>
        private EditPlayerViewModel ShowAddPlayerDialog(EditPlayerViewModel viewModel)
        {
            var result = ModalController.Instance.ShowEditPlayerDialog(viewModel);

            if (!result.DialogResult)
            {
                return result;
            }

            // A blank name is replaced with the default before the duplicate check, so it is kept
            // even when the dialog is shown again.
            if (String.IsNullOrWhiteSpace(viewModel.Player.Name))
            {
                viewModel.Player.Name = Player.DefaultPlayerName;
            }

            if (Players.Any(p => p.PlayerId == result.Player.PlayerId))
            {
                // Shows the duplicate-id message synchronously before the dialog reopens.
                ModalController.Instance.ShowLocalizedOkMessageSync("AddPlayerTitle", "CannotAddTheSamePlayerId");
                return ShowAddPlayerDialog(viewModel);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the whole saved device list from the current view models: each core's port and
        /// channel plus every target's channel and target number. It then saves, replacing whatever
        /// list was stored before.
        /// </summary>
        private void UpdateDevicesConfiguration()
        {
            var configuration = new List<RadioBaseConfiguration>();
            foreach (var core in RadioFrequencyCores)
            {
                var targets = new List<RadioTargetConfiguration>();
                foreach (var target in core.Targets)
                {
                    var targetConfiguration = new RadioTargetConfiguration(target.Target.TargetDeviceId.ChannelNumber,
                        target.Target.TargetDeviceId.TargetNumber);
                    targets.Add(targetConfiguration);
                }
                configuration.Add(new RadioBaseConfiguration(core.Core.Information.PortNumber,
                    core.ChannelNumber, targets));
            }
            SettingsModel.Instance.DevicesConfiguration = configuration;
            SettingsManager.SaveSettings();
        }

        private void UpdatePlayersConfiguration()
        {
            // Replaces the saved player list with the current players' id, team, UseInGame flag
            // and name, then saves.
            SettingsModel.Instance.PlayersConfiguration = Players.Select(p => new PlayerConfiguration(p.PlayerId, p.Team, p.UseInGame, p.Name)).ToList();
            SettingsManager.SaveSettings();
        }

        /// <summary>
        /// Sets the in-progress flag only after finding at least one online core with targets, so
        /// with nothing to listen on the commands stay enabled.
        /// </summary>
        private void RunPlayersIdentification()
        {
            if (_playersIdentificationInProgress)
            {
                return;
            }

            var radioFrequencyCores = RadioFrequencyCores.Where(c => c.IsOnline && c.Targets?.Count > 0).ToList();
            if (radioFrequencyCores.Count == 0)
            {
                return;
            }

            _playersIdentificationInProgress = true;

            foreach (var core in radioFrequencyCores)
            {
                var targets = core.Targets.Select(t => t.Target).ToList();
                // The handler is attached before the core runs, so the first shot after starting
                // already reaches it.
                targets.ForEach(t => t.ShotReceived += IdentificationShotReceived);
                core.Core.Run(targets);
            }
        }

        /// <summary>
        /// Does nothing unless identification is running.
        /// </summary>
        private void StopPlayersIdentification()
        {
            if (!_playersIdentificationInProgress)
            {
                return;
            }

            // Cleared first, so the commands come back even when the targets were removed meanwhile.
            _playersIdentificationInProgress = false;

            // Unlike the start, this does not filter on IsOnline: every core with targets is
            // unsubscribed and stopped.
            var radioFrequencyCores = RadioFrequencyCores.Where(c => c.Targets?.Count > 0).ToList();
            if (radioFrequencyCores.Count == 0)
            {
                return;
            }

            foreach (var core in radioFrequencyCores)
            {
                core.Targets.Select(t => t.Target).ToList().ForEach(t => t.ShotReceived -= IdentificationShotReceived);
                core.Core.Stop();
            }
        }

        /// <summary>
        /// Turns each shot into a player built from the shot's team and id, pushes it into the open
        /// dialog, then restarts that target's display. For example, two shots at one target one
        /// second apart cancel the first display, and the target goes dark two seconds after the
        /// second shot.
        /// </summary>
        private void IdentificationShotReceived(IRadioFrequencyTarget target, TeamEnum team, int playerId)
        {
            lock (_playersIdentificationLock)
            {
                var player = new Player(team, playerId);
                if (_editPlayerViewModel != null)
                {
                    _editPlayerViewModel.Player = player;
                }

                // Creates the entry on first use, so the cancel below always has a source to act
                // on.
                if (!_identificationShotCancellationTokenSource.ContainsKey(target))
                {
                    _identificationShotCancellationTokenSource[target] = new CancellationTokenSource();
                }

                _identificationShotCancellationTokenSource[target].Cancel();
                _identificationShotCancellationTokenSource[target] = new CancellationTokenSource();
                ShowPlayerInfoOnTarget(target, team, playerId, _identificationShotCancellationTokenSource[target].Token);
            }
        }

        /// <summary>
        /// Lights the target in the team colour, shows the id, waits 2000 ms and turns the target
        /// off. The turn-off is skipped if a newer shot cancelled the token before or during the
        /// wait.
        /// </summary>
        private void ShowPlayerInfoOnTarget(IRadioFrequencyTarget target, TeamEnum team, int playerId, CancellationToken token)
        {
            Task.Run(() =>
            {
                TurnOnTarget(target, team);
                ShowNumberOnIndicator(target, playerId);
                if (token.IsCancellationRequested)
                {
                    return;
                }
                Thread.Sleep(2000);
                if (token.IsCancellationRequested)
                {
                    return;
                }
                TurnOffTarget(target);
            });
        }

        /// <summary>
        /// Only values from 1 to 99 are shown. For an id of 100 the indicator is left unchanged,
        /// although the backlight is still switched on.
        /// </summary>
        private void ShowNumberOnIndicator(IRadioFrequencyTarget target, int value)
        {
            if (value < 1 || value > 99)
            {
                return;
            }
            target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.OrdinaryCounter, value);
        }

        private void TurnOnTarget(IRadioFrequencyTarget target, TeamEnum team)
        {
            // Uses the brightness stored in settings for the team colour.
            var brightness = SettingsModel.Instance.TargetBrightness;
            target.State.BacklightColor.FromTeam(team, brightness);
            target.State.BacklightMode = BlinkModeEnum.Permanent;
        }

        /// <summary>
        /// Switches the backlight off and clears the indicator with mode Off and value 0.
        /// </summary>
        private void TurnOffTarget(IRadioFrequencyTarget target)
        {
            target.State.BacklightColor.SwitchOff();
            target.State.SegmentIndicator.Update(SegmentIndicatorModeEnum.Off, 0);
        }

        /// <summary>
        /// Only rebuilds PlayersUsedInGame and Statistic.
        /// </summary>
        private void UpdatePlayersInformation()
        {
            CreateStatistic();
        }

        /// <summary>
        /// Returns a new collection on every call, holding players with UseInGame set. When Players
        /// is null or empty the collection is empty.
        /// </summary>
        public WpfObservableRangeCollection<Player> GetPlayersUsedInGame()
        {
            if (Players == null || Players.Count == 0)
            {
                return new WpfObservableRangeCollection<Player>();
            }
            return new WpfObservableRangeCollection<Player>(Players.Where(p => p.UseInGame == true));
        }

        /// <summary>
        /// IsLobbyOpen is computed from the navigation state, so a change notification has to be
        /// raised by hand when the view changes.
        /// </summary>
        public void NotifyIsLobbyOpen()
        {
            OnPropertyChanged(nameof(IsLobbyOpen));
        }

        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set { SetField(ref _isUpdateAvailable, value, nameof(IsUpdateAvailable)); }
        }

        public string LastScenario
        {
            get { return _lastScenario; }
            set { SetField(ref _lastScenario, value); }
        }

        public bool IsGameStarted
        {
            get { return _isGameStarted; }
            set { SetField(ref _isGameStarted, value); }
        }

        public GameScenario Scenario
        {
            get { return _scenario; }
            set { SetField(ref _scenario, value); }
        }

        public CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
            set { SetField(ref _currentCulture, value); }
        }

        public SlidingPanelVisibility DevicesSlidingPanelVisible
        {
            get { return _devicesSlidingPanelVisible; }
            set { SetField(ref _devicesSlidingPanelVisible, value); }
        }

        public WpfObservableRangeCollection<RadioFrequencyCoreViewModel> RadioFrequencyCores
        {
            get { return _radioFrequencyCores; }
            set { SetField(ref _radioFrequencyCores, value); }
        }

        public List<GameScenarioDescription> Scenarios
        {
            get { return _scenarios; }
            set { SetField(ref _scenarios, value); }
        }

        public GameScenarioDescription SelectedScenario
        {
            get { return _selectedScenario; }
            set { SetField(ref _selectedScenario, value); }
        }

        public string LogText
        {
            get { return _logText; }
            set { SetField(ref _logText, value); }
        }

        public WpfObservableRangeCollection<Player> Players
        {
            get { return _players; }
            set { SetField(ref _players, value); }
        }

        public WpfObservableRangeCollection<Player> PlayersUsedInGame
        {
            get { return _playersUsedInGame; }
            set { SetField(ref _playersUsedInGame, value); }
        }

        public GameStatistic Statistic
        {
            get { return _statistic; }
            set { SetField(ref _statistic, value); }
        }

        public bool IsDevicesSearchingInProgress
        {
            get { return _isDevicesSearchingInProgress; }
            set { SetField(ref _isDevicesSearchingInProgress, value); }
        }

        /// <summary>
        /// Runs a single action on the first core only, and does nothing when there are no cores.
        /// </summary>
        private void Test(object obj)
        {
            RadioFrequencyCores.FirstOrDefault()?.Core.RunSingleAction();
        }

        /// <summary>
        /// Refuses to search during identification. Otherwise a worker disposes every current core,
        /// empties the list, scans for devices, wraps each found core as online, searches each
        /// core's targets, saves the result as the new device configuration and rebuilds the
        /// statistics.
        /// </summary>
        private void SearchForDevices(object obj)
        {
            if (_playersIdentificationInProgress)
            {
                return;
            }

            DebugLog.Write("Searching for radio frequency devices...");
            Task.Run(() =>
            {
                // The searching flag is reset in finally, so a failed scan does not leave the busy
                // state set.
                IsDevicesSearchingInProgress = true;
                try
                {
                    RadioFrequencyCores.ForEach(c => { c.Core.Dispose(); });
                    RadioFrequencyCores = new WpfObservableRangeCollection<RadioFrequencyCoreViewModel>();
                    Thread.Sleep(500);
                    var cores = _shootingRangeEngine.SearchForRadioFrequencyDevices();
                    DebugLog.Write($"Found radio frequency devices: {cores.Count}");
                    foreach (var core in cores)
                    {
                        DebugLog.Write(core.Information.ToString());
                    }

                    var coreViewModels = new List<RadioFrequencyCoreViewModel>();
                    // Channel numbers follow discovery order starting at 1. Three found cores get
                    // channels 1, 2 and 3, whatever channels were saved before.
                    for (int i = 0; i < cores.Count; i++)
                    {
                        var core = new RadioFrequencyCoreViewModel(this, cores[i], i + 1, _targetRemovedCallback)
                        { IsOnline = true };
                        coreViewModels.Add(core);
                    }
                    RadioFrequencyCores = new WpfObservableRangeCollection<RadioFrequencyCoreViewModel>(coreViewModels);
                    RadioFrequencyCores.ForEach(c =>
                    {
                        // Targets are searched one core at a time on this worker thread before the
                        // configuration is saved, so the saved list includes the targets found.
                        c.SearchForTargetsSync();
                    });
                    UpdateDevicesConfiguration();
                    UpdatePlayersInformation();
                }
                finally
                {
                    IsDevicesSearchingInProgress = false;
                }
            });
        }

        /// <summary>
        /// Handles a device connecting or disconnecting on a port. An unknown port only refreshes
        /// the statistics. The old core is disposed in every other case. A disconnect, or a
        /// reconnect where no device answers, marks the entry offline and keeps its targets.
        /// </summary>
        public void ConnectDevice(int portNumber, bool isConnected)
        {
            try
            {
                var deviceViewModel = RadioFrequencyCores.FirstOrDefault(c => c.Core.Information.PortNumber == portNumber);
                if (deviceViewModel == null)
                {
                    return;
                }

                deviceViewModel.Core.Dispose();

                if (!isConnected)
                {
                    deviceViewModel.IsOnline = false;
                    return;
                }

                var core = _shootingRangeEngine.SearchForRadioFrequencyDevices(portNumber).FirstOrDefault();
                if (core == null)
                {
                    deviceViewModel.IsOnline = false;
                    return;
                }

                // The new view model starts with no targets, so the old list is kept. The
                // underlying target objects are reused and only their view models are recreated
                // for the new parent.
                var targetModels = deviceViewModel.Targets;

                var index = RadioFrequencyCores.IndexOf(deviceViewModel);
                // Keeps the old channel number, unlike a full search, which renumbers cores.
                deviceViewModel = new RadioFrequencyCoreViewModel(this, core, deviceViewModel.ChannelNumber, _targetRemovedCallback)
                { IsOnline = true };

                foreach (var targetModel in targetModels)
                {
                    deviceViewModel.Targets.Add(new RadioFrequencyTargetViewModel(targetModel.Target, deviceViewModel));
                }

                // Replaces the entry at the same index, so the order of the core list does not
                // change.
                RadioFrequencyCores.RemoveAt(index);
                RadioFrequencyCores.Insert(index, deviceViewModel);
            }
            finally
            {
                UpdatePlayersInformation();
            }
        }

        /// <summary>
        /// When no devices are saved, the method returns before the background task. The periodic
        /// target refresh is started only from that task, so it does not start in that case.
        /// </summary>
        public void LoadDevicesFromConfiguration()
        {
            var configuration = SettingsModel.Instance.DevicesConfiguration;
            if (configuration == null || configuration.Count == 0)
            {
                return;
            }
            DebugLog.Write("Loading radio frequency devices...");
            Task.Run(() =>
            {
                IsDevicesSearchingInProgress = true;
                try
                {
                    // The engine builds cores from the saved entries and checks each connection.
                    // Saved channels and online states are carried into the view models.
                    var cores = _shootingRangeEngine.LoadDevicesFromConfigurationAndCheckConnection(configuration);
                    DebugLog.Write($"Connected radio frequency devices: {cores.Count}");
                    foreach (var core in cores)
                    {
                        DebugLog.Write(core.Core.Information.ToString());
                    }
                    var coreViewModels = new List<RadioFrequencyCoreViewModel>();
                    for (int i = 0; i < cores.Count; i++)
                    {
                        var core = new RadioFrequencyCoreViewModel(this, cores[i].Core, cores[i].ChannelNumber, _targetRemovedCallback)
                        { IsOnline = cores[i].IsOnline };
                        foreach (var target in cores[i].Targets)
                        {
                            core.Targets.Add(new RadioFrequencyTargetViewModel(target, core));
                        }
                        coreViewModels.Add(core);
                    }
                    RadioFrequencyCores = new WpfObservableRangeCollection<RadioFrequencyCoreViewModel>(coreViewModels);
                }
                finally
                {
                    IsDevicesSearchingInProgress = false;
                    SettingsManager.SaveSettings();
                    UpdatePlayersInformation();
                    RunUpdateTargetsInformationTask();
                }
            });
        }

        private void CreateStatistic()
        {
            // Both properties are replaced, and the statistic is built over the freshly filtered
            // players.
            PlayersUsedInGame = GetPlayersUsedInGame();
            Statistic = new GameStatistic(PlayersUsedInGame);
        }

        /// <summary>
        /// Starts a game for the lobby's Scenario. The checks run in order, and the first failure
        /// returns its localized message. For example, with 3 players and 5 online targets, a
        /// scenario needing 2 to 4 players, at least 4 targets and an even target count passes the
        /// player and minimum checks but fails on evenness.
        /// </summary>
        public IResult StartGame()
        {
            if (Scenario == null)
            {
                DebugLog.Write("Cannot start game, select scenario");
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("CannotStartGame.ScenarioNotDefined"));
            }

            if (IsGameStarted)
            {
                DebugLog.Write("Game is already started");
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("CannotStartGame.GameIsAlreadyStarted"));
            }

            CreateStatistic();

            // Counts targets only on cores that are online.
            var numberOfAvailableTargets = RadioFrequencyCores.Where(c => c.IsOnline)
                .SelectMany(c => c.Targets).Count();

            GameScenarioDescription scenarioDescription = Scenario.GameScenarioDescription;

            if (PlayersUsedInGame.Count < scenarioDescription.PlayersCountMin)
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("CannotStartGame.MinimumNumberOfPlayers", scenarioDescription.PlayersCountMin));
            }

            if (PlayersUsedInGame.Count > scenarioDescription.PlayersCountMax)
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("CannotStartGame.MaximumNumberOfPlayers", scenarioDescription.PlayersCountMax));
            }

            if (numberOfAvailableTargets < scenarioDescription.TargetsCountMin)
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("CannotStartGame.MinimumNumberOfTargets", scenarioDescription.TargetsCountMin));
            }

            if (numberOfAvailableTargets > scenarioDescription.TargetsCountMax)
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("CannotStartGame.MaximumNumberOfTargets", scenarioDescription.TargetsCountMax));
            }

            if (scenarioDescription.TargetsNumberMustBeEven && !numberOfAvailableTargets.IsEven())
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("TheNumberOfTargetsMustBeEven"));
            }

            // Each team may appear at most once: two Red players fail this check.
            if (PlayersUsedInGame.GroupBy(p => p.Team).Any(g => g.Count() > 1))
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("CannotStartGame.PlayersMustBeFromDifferentTeams"));
            }

            // Hands the engine every core that has targets.
            var availableCores = RadioFrequencyCores.Where(c => c.Targets.Count > 0).ToList();
            var game = GameEngine.StartGame(availableCores, Scenario, PlayersUsedInGame.ToList(), Statistic);
            // Without a game flow from the engine no game started.
            if (game == null)
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("CannotCreateGameTitle"));
            }
            IsGameStarted = true;

            // The preview is replotted only while the window still has a live presentation source,
            // that is, while it is open.
            if (ScenarioPreviewWindow != null)
            {
                var presentationSource = PresentationSource.FromVisual(ScenarioPreviewWindow);
                if (presentationSource != null && !presentationSource.IsDisposed)
                {
                    ScenarioPreviewWindow.CreateScenarioPlot(game);
                }
            }
            // Stores the flow so the preview command shows the running game.
            SetGameFlow(game);
            return Result.GenerateSuccess();
        }

        /// <summary>
        /// With no saved players, Players keeps the empty collection made by the constructor. Saved
        /// entries without a name get the default name.
        /// </summary>
        private void LoadPlayersFromConfiguration()
        {
            var configuration = SettingsModel.Instance.PlayersConfiguration;
            if (configuration == null || configuration.Count == 0)
            {
                return;
            }
            DebugLog.Write("Loading players...");
            Players = new WpfObservableRangeCollection<Player>(configuration.Select(p =>
                new Player(p.Team, p.PlayerId, p.UseInGame, p.PlayerName ?? Player.DefaultPlayerName)));
        }

        /// <summary>
        /// Runs behind StartCommand. It builds its scenario from SelectedScenario rather than
        /// Scenario, and the only player check it makes is that at least one player is in use.
        /// </summary>
        private void Start(object obj)
        {
            if (_playersIdentificationInProgress)
            {
                return;
            }

            if (SelectedScenario == null)
            {
                DebugLog.Write("Cannot start game, select scenario");
                return;
            }

            // Refreshes PlayersUsedInGame and the Statistic the game is given.
            CreateStatistic();

            if (PlayersUsedInGame.Count == 0)
            {
                DebugLog.Write("Cannot start game, add or select players");
                return;
            }

            var availableCores = RadioFrequencyCores.Where(c => c.Targets.Count > 0).ToList();
            // Every scenario constructor takes its description, as on the lobby path.
            var scenario = Activator.CreateInstance(SelectedScenario.ScenarioType, SelectedScenario) as GameScenario;

            scenario.SetGameStopExecutor(GameEngine);

            _gameFlow = GameEngine.StartGame(availableCores, scenario, PlayersUsedInGame.ToList(), Statistic);
            // IsGameStarted is set only when the engine returned a flow.
            if (_gameFlow != null)
            {
                IsGameStarted = true;
            }
            // The preview is updated even when no flow was returned.
            UpdateGameFlowOnPreviewWindow(_gameFlow);
        }

        /// <summary>
        /// Replots the preview for the given flow only while its window still has a live
        /// presentation source.
        /// </summary>
        public void UpdateGameFlowOnPreviewWindow(IGameFlow gameFlow)
        {
            if (ScenarioPreviewWindow != null)
            {
                var presentationSource = PresentationSource.FromVisual(ScenarioPreviewWindow);
                if (presentationSource != null && !presentationSource.IsDisposed)
                {
                    ScenarioPreviewWindow.CreateScenarioPlot(gameFlow);
                }
            }
        }

        /// <summary>
        /// Refuses to run during identification. With no game running, it starts a colour-testing
        /// game with one placeholder Red player with id 1, waits 500 ms and then applies the
        /// colour. With a game running, it only changes the colour of the test scenario.
        /// </summary>
        public void RunTargetsTesting(BacklightRgbColor color)
        {
            if (_playersIdentificationInProgress)
            {
                return;
            }

            var availableCores = RadioFrequencyCores.Where(c => c.Targets.Count > 0).ToList();

            if (!IsGameStarted)
            {
                //it is a test game
                _colorsTestingScenario = new ColorsTestingShootingRangeScenario(GameScenarioProvider.Scenarios.FirstOrDefault(s => s.ScenarioType.Equals(typeof(ColorsTestingShootingRangeScenario))));
                Scenario = _colorsTestingScenario;
                // Passes the last statistic built by CreateStatistic, not one built for the
                // placeholder player.
                _gameFlow = GameEngine.StartGame(availableCores, _colorsTestingScenario, new List<Player>() { new Player(TeamEnum.Red, 1) }, Statistic);
                IsGameStarted = true;
                Thread.Sleep(500);
                _colorsTestingScenario.ChangeColor(color);
                return;
            }
            _colorsTestingScenario.ChangeColor(color);
        }

        /// <summary>
        /// Holds the colour-testing scenario created by the first call without a game, so later
        /// calls can change its colour.
        /// </summary>
        private ColorsTestingShootingRangeScenario _colorsTestingScenario;

        /// <summary>
        /// Does nothing during identification or while a game runs. The number picks the scenario:
        /// 2 gives the test scenario, 3 the ticker, and any other value, such as 0 or 1, the
        /// production tests.
        /// </summary>
        public void RunTargetsTesting(int scenarioNumber)
        {
            if (_playersIdentificationInProgress || IsGameStarted)
            {
                return;
            }

            var availableCores = RadioFrequencyCores.Where(c => c.Targets.Count > 0).ToList();

            GameScenario scenario;
            switch (scenarioNumber)
            {
                case 2:
                    scenario = new TestShootingRangeScenario(GameScenarioProvider.Scenarios.FirstOrDefault(s => s.ScenarioType.Equals(typeof(TestShootingRangeScenario))));
                    break;
                case 3:
                    scenario = new TickerShootingRangeScenario(GameScenarioProvider.Scenarios.FirstOrDefault(s => s.ScenarioType.Equals(typeof(TickerShootingRangeScenario))));
                    break;
                default:
                    scenario = new ProductionTestsShootingRangeScenario(GameScenarioProvider.Scenarios.FirstOrDefault(s => s.ScenarioType.Equals(typeof(ProductionTestsShootingRangeScenario))));
                    break;
            }
            // Each scenario is given its own description from the provider and plays with one
            // placeholder Red player with id 1.
            Scenario = scenario;
            _gameFlow = GameEngine.StartGame(availableCores, scenario,
                new List<Player>() { new Player(TeamEnum.Red, 1) }, Statistic);
            IsGameStarted = true;
        }


        /// <summary>
        /// Ends a test or adjustment game. The flag is cleared before the blocking stop call.
        /// </summary>
        public void StopTargetsTesting()
        {
            if (_playersIdentificationInProgress || !IsGameStarted)
            {
                return;
            }
            IsGameStarted = false;
            GameEngine.StopGameSync();
        }

        /// <summary>
        /// Starts adjustment fire on every core with targets, with one placeholder Red player with
        /// id 1. It does nothing during identification or while a game runs.
        /// </summary>
        public void RunAdjustmentFireMode()
        {
            if (_playersIdentificationInProgress || IsGameStarted)
            {
                return;
            }

            var availableCores = RadioFrequencyCores.Where(c => c.Targets.Count > 0).ToList();
            Scenario = new AdjustmentFireScenario(GameScenarioProvider.Scenarios.FirstOrDefault(s => s.ScenarioType.Equals(typeof(AdjustmentFireScenario))));
            _gameFlow = GameEngine.StartGame(availableCores, Scenario, new List<Player>() { new Player(TeamEnum.Red, 1) }, Statistic);
            IsGameStarted = true;
        }

        /// <summary>
        /// Shares the stop path, and its guards, with the test modes.
        /// </summary>
        public void StopAdjustmentFireMode()
        {
            StopTargetsTesting();
        }

        /// <summary>
        /// Unlike StopTargetsTesting, this calls the engine even when no game is running and clears
        /// IsGameStarted after the call.
        /// </summary>
        private void Stop(object obj)
        {
            if (_playersIdentificationInProgress)
            {
                return;
            }

            GameEngine.StopGame();
            IsGameStarted = false;
        }

        private void AppendText(string text)
        {
            // Each line is the local time as year.month.day hours:minutes:seconds, then " - " and
            // the text. LogText keeps growing with every message.
            LogText += $"{DateTime.Now:yyyy.MM.dd HH:mm:ss} - {text}{Environment.NewLine}";
        }

        /// <summary>
        /// Refreshes the last scenario name from settings each time this view is navigated to.
        /// </summary>
        public override void Navigated(INavigationArguments navigationArgs)
        {
            LastScenario = SettingsModel.Instance.GetLastScenario().Name;
        }

        /// <summary>
        /// Leaving this view needs no cleanup.
        /// </summary>
        public override void NavigatedFrom()
        {
            
        }
    }
}
