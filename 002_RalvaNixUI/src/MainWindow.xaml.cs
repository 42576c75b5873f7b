namespace RalvaNix.UI
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            var viewModel = new MainContainerViewModel(MainPanel, SlidingPanel);
            DataContext = viewModel;
            viewModel.Initialize();
        }
    }
}
