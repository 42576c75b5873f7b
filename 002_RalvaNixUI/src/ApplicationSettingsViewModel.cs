namespace RalvaNix.UI
{
    /// <summary>
    /// Экран настроек приложения
    /// </summary>
    public class ApplicationSettingsViewModel : NavigationViewModel
    {
        public ApplicationSettingsViewModel(NavigationController navigationController) : base(navigationController)
        {
        }

        public MainViewModel MainViewModel => _navigationController.MainViewModel;

        public override void Navigated(INavigationArguments navigationArgs)
        {
        }

        public override void NavigatedFrom()
        {
        }
    }
}
