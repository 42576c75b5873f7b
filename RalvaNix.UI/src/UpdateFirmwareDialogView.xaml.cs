/*
 * XAML code-behind whose constructor only builds the view defined in markup.
 */
namespace RalvaNix.UI
{
    public partial class UpdateFirmwareDialogView
    {
        public UpdateFirmwareDialogView()
        {
            InitializeComponent();
        }
    }
}
