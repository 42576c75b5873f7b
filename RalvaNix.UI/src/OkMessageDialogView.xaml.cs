/*
 * Code-behind for the OK message dialog; it only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class OkMessageDialogView
    {
        public OkMessageDialogView()
        {
            InitializeComponent();
        }
    }
}
