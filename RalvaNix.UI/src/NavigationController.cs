using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Shows one screen at a time in the main panel: each screen is a view model that the main
    /// window's DataTemplates turn into its view. The screens are made once and reused.
    /// </summary>
    public class NavigationController
    {
        private readonly ContentControl _content = new ContentControl();
        private readonly UIElement _slidingPanel;
        private LobbyViewModel _lobby;
        private GameHistoryViewModel _gameHistory;
        private ApplicationSettingsViewModel _applicationSettings;

        public NavigationController(Panel mainPanel, MainContainerViewModel mainContainerViewModel, UIElement slidingPanel)
        {
            _slidingPanel = slidingPanel;
            mainPanel.Children.Clear();
            mainPanel.Children.Add(_content);
            MainViewModel = new MainViewModel(this);
        }

        public MainViewModel MainViewModel { get; }

        public NavigationViewModel Current { get; private set; }

        public void NavigateMainView() => Navigate(MainViewModel);

        public void NavigateApplicationSettings() => Navigate(_applicationSettings ??= new ApplicationSettingsViewModel(this));

        public void NavigateGameHistory() => Navigate(_gameHistory ??= new GameHistoryViewModel(this));

        /// <summary>
        /// The lobby plays MainViewModel's scenario with its players, set before this call
        /// </summary>
        public void NavigateLobby(GameScenario scenario, WpfObservableRangeCollection<Player> players) =>
            Navigate(_lobby ??= new LobbyViewModel(this, MainViewModel));

        public void ScrollToTopDevicePanel()
        {
            SyncNotifyExtension.InvokeInUIThread(() =>
                (_slidingPanel as FrameworkElement)?.FindVisualChildren<ScrollViewer>().FirstOrDefault()?.ScrollToTop());
        }

        private void Navigate(NavigationViewModel viewModel)
        {
            var previous = Current;
            Current = viewModel;
            _content.Content = viewModel;
            if (previous != null && previous != viewModel)
            {
                previous.NavigatedFrom();
            }
            viewModel.Navigated(null);
        }
    }
}
