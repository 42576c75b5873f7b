/*
 * Code-behind for the tutorial dialog; its constructor only loads the XAML.
 */
namespace RalvaNix.UI
{
    public partial class TutorialDialogView
    {
        public TutorialDialogView()
        {
            InitializeComponent();
        }
    }
}
