/*
 * View code-behind; the constructor only loads the XAML-defined components.
 */
namespace RalvaNix.UI
{
    public partial class DevicesPanelView
    {
        public DevicesPanelView()
        {
            InitializeComponent();
        }
    }
}
