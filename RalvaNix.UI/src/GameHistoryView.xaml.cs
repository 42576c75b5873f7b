/*
 * Code-behind for the game history view; its constructor only loads the XAML.
 */
namespace RalvaNix.UI
{
    public partial class GameHistoryView
    {
        public GameHistoryView()
        {
            InitializeComponent();
        }
    }
}
