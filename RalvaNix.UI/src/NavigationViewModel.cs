/*
 * Base for screens that the navigation controller shows: each keeps the controller to move on to
 * other screens and must handle being shown and being left.
 */
namespace RalvaNix.UI
{
    /// <summary>
    /// Экран, показываемый контроллером навигации
    /// </summary>
    public abstract class NavigationViewModel : BaseViewModel
    {
        protected NavigationController _navigationController;

        protected NavigationViewModel(NavigationController navigationController)
        {
            _navigationController = navigationController;
        }

        public bool IsLobbyView => this is LobbyViewModel;

        public abstract void Navigated(INavigationArguments navigationArgs);

        public abstract void NavigatedFrom();
    }
}
