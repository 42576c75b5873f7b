/*
 * View code-behind; the constructor only loads the XAML-defined components.
 */
namespace RalvaNix.UI
{
    public partial class ApplicationSettingsView
    {
        public ApplicationSettingsView()
        {
            InitializeComponent();
        }
    }
}
