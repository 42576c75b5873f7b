/*
 * Drives the lobby screen: it starts and stops games through MainViewModel and shows a countdown
 * and a game clock. A handler on the engine's GameStateChanged event is the hub. Starting runs the
 * countdown and Started runs the game timer. Stopping suspends both timers. Stopped shows the
 * results and saves the game and settings if the scenario asks for it. Each timer tick works out
 * the new seconds on the timer thread and writes the value through
 * SyncNotifyExtension.InvokeInUIThread. Navigating to or from the lobby opens or closes the
 * devices panel.
 */
using System;
using System.Windows.Media;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    using System.Windows;

    public class LobbyViewModel : NavigationViewModel
    {
        /// <summary>
        /// Both timers are created again on each run and are only suspended, never disposed, when
        /// stopped.
        /// </summary>
        private Timer _countDownTimer;
        /// <summary>
        /// Replaced on each countdown run, so a stop cancels only the most recent run.
        /// </summary>
        private CancellationTokenSource _countDownCancellation;
        private Timer _gameTimer;
        private bool _isCountDownStarted;
        private bool _isGameStarted;
        private int _secondsToStart;
        private int _secondsToStop;

        public RelayCommand CloseDevicesPanel { get; set; }

        public RelayCommand SearchDevicesCommand { get; set; }

        public bool IsDevicesSearchingInProgress { get; set; }

        public MainViewModel MainViewModel { get; }
        public RelayCommand StartGameCommand { get; set; }
        public RelayCommand StopCommand { get; set; }
        public RelayCommand PreviewCommand { get; set; }

        public RelayCommand OpenScenarioParametersCommand { get; set; }

        /// <summary>
        /// Fills sample data: the first scenario from GameScenarioProvider and four players, one
        /// per team, with a game statistic over them.
        /// </summary>
        public LobbyViewModel() : base(null)
        {
            MainViewModel = new MainViewModel();

            CurrentCulture = LanguageManager.Instance.CurrentLanguage;

            MainViewModel.Scenario = new ArcadeScenario(GameScenarioProvider.Scenarios[0]);

            MainViewModel.Players = new System.Windows.Data.WpfObservableRangeCollection<Player>();
            MainViewModel.Players.Add(new Player(TeamEnum.Red, 1));
            MainViewModel.Players.Add(new Player(TeamEnum.Blue, 2));
            MainViewModel.Players.Add(new Player(TeamEnum.Yellow, 3));
            MainViewModel.Players.Add(new Player(TeamEnum.Green, 4));

            MainViewModel.Statistic = new GameStatistic(MainViewModel.Players);
        }

        public LobbyViewModel(NavigationController navigationController, MainViewModel mainViewModel) : base(navigationController)
        {
            MainViewModel = mainViewModel;

            CurrentCulture = LanguageManager.Instance.CurrentLanguage;

            // A language change refreshes the culture first, because ScenarioImageSource builds
            // its file name from CurrentCulture.
            LanguageManager.Instance.LocalizationChanged += (s,e)=>
            {
                CurrentCulture = LanguageManager.Instance.CurrentLanguage;
                OnPropertyChanged(nameof(ScenarioImageSource));
            };         

            PreviewCommand = new RelayCommand(o =>
            {
                mainViewModel.OpenCloseGameFlowWindow();
            });

            // A failed start shows the result message under a localized title, and game state does
            // not change here.
            StartGameCommand = new RelayCommand(o =>
            {
                var result = MainViewModel.StartGame();

                if (!result.Ok)
                {
                    var title = LocalizationHelper.GetTitleByKey("CannotStartGame");
                    ModalController.Instance.ShowOkMessage(title,result.Message);
                }
            });

            MainViewModel.GameEngine.GameStateChanged += (gameState,gameFlow) =>
            {
                switch (gameState)
                {
                    case GameState.Stopped:
                        MainViewModel.IsGameStarted = false;

                        // Only scenarios with ShowAndSaveStatistic set show results, save the game
                        // and record it as the last scenario. IsGameStarted is cleared in every
                        // case.
                        if (MainViewModel.Scenario?.GameScenarioDescription?.ShowAndSaveStatistic == true)
                        {
                            ModalController.Instance.ShowGameResultsMessage(MainViewModel.Scenario.GameScenarioDescription.Name, MainViewModel.Statistic, gameFlow, MainViewModel, false);
                            HistoryGameProvider.SaveGame(MainViewModel.Statistic, gameFlow, MainViewModel.Scenario.GameScenarioDescription);

                            SettingsModel.Instance.LastScenario = MainViewModel.Scenario.GameScenarioDescription.Name;
                            SettingsManager.SaveSettings();
                        }
                        break;

                    case GameState.Stopping:
                        StopAllTimers();
                        break;

                    case GameState.Started:
                        RunGameTimer();
                        break;

                    case GameState.Starting:
                        RunCountDown(gameFlow);
                        break;
                }
            };

            StopCommand = new RelayCommand(o =>
            {
                MainViewModel.GameEngine.StopGame();
            });

            OpenScenarioParametersCommand = new RelayCommand(o =>
            {
                if (MainViewModel.Scenario == null)
                {
                    DebugLog.Write("Cannot edit scenario parameters, select scenario");
                    return;
                }

                // The scenario parameters modal is opened from a worker task, not from the
                // command's own thread.
                Task.Run(() =>
                {
                    ModalController.Instance.ShowScenarioParameters(MainViewModel.Scenario.GameScenarioDescription);
                });
            });
        }

        private void StopCountDownTimer()
        {
            // Cancelled before the flag is cleared, so a countdown still waiting out its slippage
            // does not show itself after the stop.
            _countDownCancellation?.Cancel();
            SyncNotifyExtension.InvokeInUIThread(() => { IsCountDownStarted = false; }, System.Windows.Threading.DispatcherPriority.Send, false);
            // An infinite due time and period suspends the timer without disposing it. The null
            // check covers a timer that was never created.
            _countDownTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void StopGameTimer()
        {
            SyncNotifyExtension.InvokeInUIThread(() => { IsGameStarted = false; }, System.Windows.Threading.DispatcherPriority.Send, false);
            _gameTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Suspends the countdown first and then the game timer. Each one clears its own flag on
        /// the UI thread.
        /// </summary>
        private void StopAllTimers()
        {
            StopCountDownTimer();
            StopGameTimer();
        }

        /// <summary>
        /// Shows a countdown of TimeToStart seconds. Nothing happens without a scenario or with a
        /// zero or negative time.
        /// </summary>
        private void RunCountDown(IGameFlow gameFlow)
        {
            if (MainViewModel.Scenario == null)
            {
                return;
            }

            int countDownSeconds = MainViewModel.Scenario.TimeToStart.TotalSeconds.ToInt();
            if (countDownSeconds <= 0)
            {
                return;
            }

            SecondsToStart = countDownSeconds;
                      
            // Slippage is the time by which GameStartTime lies further ahead than the countdown
            // covers. With a start 7500 ms away and a 5 s countdown, slippage is 2500 ms. A start
            // that is closer or already past gives zero.
            int countDownSlippageMilliseconds = 0;
            if (gameFlow != null)
            {
                if (gameFlow.GameStartTime != null)
                {
                    var delta = (gameFlow.GameStartTime.Value - DateTime.Now).TotalMilliseconds.ToInt();
                    var rawMilliseconds = delta - (countDownSeconds * 1000);
                    if (rawMilliseconds > 0)
                    {
                        countDownSlippageMilliseconds = rawMilliseconds;
                    }
                }
            }

            // IsCountDownStarted is set true after the slippage delay, at once when there is none,
            // unless the game was stopped meanwhile.
            var countDownCancellation = _countDownCancellation = new CancellationTokenSource();
            Task.Run(() =>
            {
                // This waits on a pool thread, so the caller is not blocked while the slippage
                // runs out.
                Thread.Sleep(countDownSlippageMilliseconds);

                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    if (!countDownCancellation.IsCancellationRequested)
                    {
                        IsCountDownStarted = true;
                    }
                }, System.Windows.Threading.DispatcherPriority.Send, false);
            });

            // The first tick comes one second after the slippage, then every second. From 5 the
            // display goes 4, 3, 2, 1, 0, and the timer suspends itself at 0.
            _countDownTimer = new Timer(s =>
            {
                var newSecondsToStart = SecondsToStart - 1;

                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    SecondsToStart = newSecondsToStart;
                }, System.Windows.Threading.DispatcherPriority.Send, false);

                if (newSecondsToStart <= 0)
                {
                    StopCountDownTimer();
                }
            }, null, 1000 + countDownSlippageMilliseconds, 1000);
        }

        /// <summary>
        /// Runs the game clock for GameDuration seconds. Nothing happens without a scenario.
        /// </summary>
        private void RunGameTimer()
        {
            if (MainViewModel.Scenario == null)
            {
                return;
            }

            // One second is added because the timer ticks at once. For a 60 s game, SecondsToStop
            // starts at 61 and the first tick shows 60. A zero duration still gets a single tick
            // down to 0.
            int scenarioDurationSeconds = MainViewModel.Scenario.GameDuration.TotalSeconds.ToInt() + 1;
            if (scenarioDurationSeconds <= 0)
            {
                return;
            }

            SecondsToStop = scenarioDurationSeconds;

            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                IsGameStarted = true;
            }, System.Windows.Threading.DispatcherPriority.Send, false);

            // Due time zero fires the first tick right away, then once a second until the count
            // reaches 0.
            _gameTimer = new Timer(s =>
            {
                var newSecondsToStop = SecondsToStop - 1;

                SyncNotifyExtension.InvokeInUIThread(() =>
                {
                    SecondsToStop = newSecondsToStop;
                }, System.Windows.Threading.DispatcherPriority.Send, false);

                if (newSecondsToStop <= 0)
                {
                    StopGameTimer();
                }
            }, null, 0, 1000);
        }

        public bool IsCountDownStarted
        {
            get => _isCountDownStarted;
            set => SetField(ref _isCountDownStarted, value);
        }

        public bool IsGameStarted
        {
            get => _isGameStarted;
            set => SetField(ref _isGameStarted, value);
        }

        public int SecondsToStart
        {
            get => _secondsToStart;
            set => SetField(ref _secondsToStart, value);
        }

        public int SecondsToStop
        {
            get => _secondsToStop;
            set => SetField(ref _secondsToStop, value);
        }

        public CultureInfo CurrentCulture { get; set; }

        public System.Windows.Media.ImageSource ScenarioImageSource
        {
            get
            {
                return GetScenarioImageSource();
            }
        }

        /// <summary>
        /// Returns null for a missing scenario description or a test scenario. Otherwise it loads a
        /// packed resource image named from the scenario name and the lowercased two-letter
        /// language, for example the suffix "_en" for an English culture.
        /// </summary>
        private System.Windows.Media.ImageSource GetScenarioImageSource()
        {
            if (MainViewModel?.Scenario?.GameScenarioDescription == null || MainViewModel.Scenario.GameScenarioDescription.IsTestScenario)
            {
                return null;
            }

            var langName = CurrentCulture.TwoLetterISOLanguageName.ToLower();
            return new BitmapImage(new Uri($"pack://application:,,,/RalvaNix.UI;component/Resources/Images/{MainViewModel.Scenario.GameScenarioDescription.Name}_{langName}.jpg"));
        }

        /// <summary>
        /// Entering the lobby opens the devices panel and re-reads the image, because the scenario
        /// may have changed while the lobby was away. It then tells MainViewModel the lobby state.
        /// </summary>
        public override void Navigated(INavigationArguments navigationArgs)
        {
            _navigationController.MainViewModel.OpenDevicesPanel?.Execute(null);
            OnPropertyChanged(nameof(ScenarioImageSource));
            MainViewModel.NotifyIsLobbyOpen();
        }

        /// <summary>
        /// Leaving the lobby closes the devices panel and tells MainViewModel the lobby state
        /// again.
        /// </summary>
        public override void NavigatedFrom()
        {
            _navigationController.MainViewModel.CloseDevicesPanel?.Execute(null);
            MainViewModel.NotifyIsLobbyOpen();
        }
    }
}
