/*
 * Code-behind for the scenario parameters dialog; only loads its XAML markup.
 */
namespace RalvaNix.UI
{
    public partial class ScenarioParametersDialogView
    {
        public ScenarioParametersDialogView()
        {
            InitializeComponent();
        }
    }
}
