/*
 * Opens dialogs in the host given to Initialize, which has to come first because every dialog,
 * indicator and Close call uses that host. Each dialog method builds a view model and passes it to
 * Show. Show either adds it and returns, or adds it and waits for the host's Closed event for that
 * view model. Waiting runs a nested dispatcher frame on a thread with a dispatcher and blocks on
 * an event elsewhere. Close removes a dialog on the UI thread, which ends such a wait.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace RalvaNix.UI
{
    /// <summary>
    /// Shows dialogs in the main window's overlay (ModalBaseViewModel). The ...Dialog and ...Sync
    /// calls block until the dialog closes; the others return at once.
    /// </summary>
    public class ModalController
    {
        private ModalBaseViewModel _host;
        /// <summary>
        /// One timer for the loading indicator, replaced each time the indicator is shown.
        /// </summary>
        private DispatcherTimer _loadingTimer;

        public static ModalController Instance { get; } = new ModalController();

        public void Initialize(ModalBaseViewModel host)
        {
            _host = host;
        }

        public void ShowOkMessage(string title, string message) => Show(new OkMessageViewModel(title, message), false);

        public void ShowOkMessageSync(string title, string message) => Show(new OkMessageViewModel(title, message), true);

        public void ShowLocalizedOkMessageSync(string titleKey, string messageKey) =>
            ShowOkMessageSync(LocalizationHelper.GetTitleByKey(titleKey), LocalizationHelper.GetTitleByKey(messageKey));

        public void ShowLocalizedOkMessageUsingTitles(string titleKey, string messageKey) =>
            ShowOkMessage(LocalizationHelper.GetTitleByKey(titleKey), LocalizationHelper.GetTitleByKey(messageKey));

        /// <summary>
        /// Blocks and returns the same view model, so the caller can read its state once the dialog
        /// has closed.
        /// </summary>
        public AddTargetViewModel ShowAddTargetDialog(AddTargetViewModel viewModel) => Show(viewModel, true);

        public EditPlayerViewModel ShowEditPlayerDialog(EditPlayerViewModel viewModel) => Show(viewModel, true);

        public void ShowScenarioParameters(GameScenarioDescription scenarioDescription) =>
            Show(new ScenarioParametersViewModel(scenarioDescription), false);

        public void ShowGameResultsMessage(string scenarioName, IGameStatistic statistic, IGameFlow gameFlow, IGameFlowNavigator navigator, bool isHistoryGameResults) =>
            Show(new GameResultsViewModel(scenarioName, statistic, gameFlow, navigator, isHistoryGameResults), false);

        public void ShowTutorial() => Show(new TutorialViewModel(), false);

        public void ShowUpdateFirmware() => Show(new UpdateFirmwareViewModel(), false);

        public void ShowLog(string log) => Show(new LogPanelViewModel { Text = log }, false);

        /// <summary>
        /// Shows the indicator; it hides itself when the timeout runs out
        /// </summary>
        public void ShowLoadingIndicator(TimeSpan timeout)
        {
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                _host.IsLoadingIndicatorVisible = true;
                // Stopping the old timer keeps an earlier timeout from hiding a newer indicator.
                // Example: shown for 5 s, then again after 1 s for 10 s, it hides 10 s after the
                // second call.
                _loadingTimer?.Stop();
                _loadingTimer = new DispatcherTimer { Interval = timeout };
                // The tick calls HideLoadingIndicator, which stops this timer, so it fires once.
                _loadingTimer.Tick += (s, e) => HideLoadingIndicator();
                _loadingTimer.Start();
            });
        }

        public void HideLoadingIndicator()
        {
            SyncNotifyExtension.InvokeInUIThread(() =>
            {
                _loadingTimer?.Stop();
                _host.IsLoadingIndicatorVisible = false;
            });
        }

        /// <summary>
        /// Closes the dialog and frees the caller waiting for it
        /// </summary>
        public void Close(BaseModalViewModel viewModel)
        {
            SyncNotifyExtension.InvokeInUIThread(() => _host.Remove(viewModel));
        }

        private T Show<T>(T viewModel, bool wait) where T : BaseModalViewModel
        {
            if (!wait)
            {
                SyncNotifyExtension.InvokeInUIThread(() => _host.Add(viewModel));
                return viewModel;
            }
            using (var closed = new ManualResetEventSlim())
            {
                var frame = new DispatcherFrame();
                void OnClosed(BaseModalViewModel vm)
                {
                    // Compared by reference, so other dialogs closing do not release this wait.
                    if (vm == viewModel)
                    {
                        closed.Set();
                        frame.Continue = false;
                    }
                }
                // Subscribing before Add means a close right after adding is not missed.
                _host.Closed += OnClosed;
                SyncNotifyExtension.InvokeInUIThread(() => _host.Add(viewModel));
                if (Dispatcher.FromThread(Thread.CurrentThread) != null)
                {
                    // On the UI thread: keep the window alive until the dialog closes
                    if (!closed.IsSet)
                    {
                        // Runs a nested message loop until OnClosed clears Continue; skipped when
                        // the dialog has already closed.
                        Dispatcher.PushFrame(frame);
                    }
                }
                else
                {
                    // Blocks until Close, run on the UI thread, raises Closed for this view model.
                    closed.Wait();
                }
                _host.Closed -= OnClosed;
            }
            return viewModel;
        }
    }
}
