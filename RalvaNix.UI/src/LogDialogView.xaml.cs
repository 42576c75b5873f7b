/*
 * Code-behind for the log dialog; the constructor only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class LogDialogView
    {
        public LogDialogView()
        {
            InitializeComponent();
        }
    }
}
