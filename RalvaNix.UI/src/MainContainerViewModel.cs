/*
 * Owns the NavigationController for the main window's panels and exposes its MainViewModel.
 * Initialize shows the main view.
 */
using System.Windows;
using System.Windows.Controls;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class MainContainerViewModel : BaseViewModel
    {
        private readonly NavigationController _navigationController;

        /// <summary>
        /// Without a controller, each read builds a fresh MainViewModel, so two reads never return
        /// the same instance.
        /// </summary>
        public MainViewModel MainViewModel => _navigationController?.MainViewModel ?? new MainViewModel(null);

        public MainContainerViewModel()
        {
        }

        public MainContainerViewModel(Panel mainPanel, UIElement slidingPanel)
        {
            _navigationController = new NavigationController(mainPanel, this, slidingPanel);
        }

        /// <summary>
        /// Needs the panel constructor. With the parameterless one, the controller is null.
        /// </summary>
        public void Initialize()
        {
            _navigationController.NavigateMainView();
        }
    }
}
