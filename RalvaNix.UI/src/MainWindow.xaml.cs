/*
 * Main window code-behind. It restores the saved size and position, then builds and initializes
 * the container view model over the main and sliding panels. It connects serial-port notifications
 * to the main view model, and saves its placement and state when closing.
 */
using System.Windows;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public partial class MainWindow
    {
        private readonly MainContainerViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();
            UpdatePosition();
            _viewModel = new MainContainerViewModel(MainPanel, SlidingPanel);
            DataContext = _viewModel;
            _viewModel.Initialize();

            // SourceInitialized comes once the window has its native handle; the notifications are
            // set up then, with the window passed in.
            SourceInitialized += (s, e) =>
            {
                // Port arrivals and removals reconnect or take offline the base on that port.
                SerialPortNotifications.Initialize(this);
                SerialPortNotifications.DeviceStateChanged += _viewModel.MainViewModel.ConnectDevice;
            };
            // The saved state is applied on Loaded, after the saved size and position.
            Loaded += (s, e) => WindowState = SettingsModel.Instance.MainWindowState;
            Closing += (s, e) => SavePosition();
        }

        private void UpdatePosition()
        {
            var settings = SettingsModel.Instance;

            // Each setting is nullable; a missing one leaves the size or position from the XAML.
            if (settings.MainWindowHeight != null)
            {
                Height = settings.MainWindowHeight.Value;
            }

            if (settings.MainWindowWidth != null)
            {
                Width = settings.MainWindowWidth.Value;
            }

            if (settings.MainWindowTop != null)
            {
                Top = settings.MainWindowTop.Value;
            }

            if (settings.MainWindowLeft != null)
            {
                Left = settings.MainWindowLeft.Value;
            }

            this.EnsureVisible();
        }

        private void SavePosition()
        {
            var settings = SettingsModel.Instance;

            // When the window is maximized or minimized, Left, Top, Width and Height do not
            // describe the normal window. RestoreBounds is saved instead, so a maximized window
            // reopens at its last normal size.
            var rect = WindowState != WindowState.Normal
            ? RestoreBounds
            : new Rect(Left, Top, Width, Height);

            settings.MainWindowHeight = rect.Height;
            settings.MainWindowWidth = rect.Width;
            settings.MainWindowTop = rect.Top;
            settings.MainWindowLeft = rect.Left;
            settings.MainWindowState = WindowState;

            SettingsManager.SaveSettings();
        }

        private void LogButton_Click(object sender, RoutedEventArgs e)
        {
            ModalController.Instance.ShowLog(_viewModel.MainViewModel.LogText);
        }
    }
}
