/*
 * Code-behind for the third UniversalRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class UniversalRemoteStep3Control
    {
        public UniversalRemoteStep3Control()
        {
            InitializeComponent();
        }
    }
}
