/*
 * Code-behind for the game results dialog; it only loads its XAML markup.
 */
namespace RalvaNix.UI
{
    public partial class GameResultsDialogView
    {
        public GameResultsDialogView()
        {
            InitializeComponent();
        }
    }
}
