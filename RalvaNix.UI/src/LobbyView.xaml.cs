/*
 * Code-behind for the lobby view, which only loads its XAML markup.
 */
namespace RalvaNix.UI
{
    public partial class LobbyView
    {
        public LobbyView()
        {
            InitializeComponent();
        }
    }
}
