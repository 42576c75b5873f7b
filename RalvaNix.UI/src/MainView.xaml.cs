/*
 * Code-behind for the main view, which just loads its XAML markup.
 */
namespace RalvaNix.UI
{
    public partial class MainView
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
