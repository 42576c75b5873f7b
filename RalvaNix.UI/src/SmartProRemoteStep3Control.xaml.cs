/*
 * Code-behind for the third SmartProRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class SmartProRemoteStep3Control
    {
        public SmartProRemoteStep3Control()
        {
            InitializeComponent();
        }
    }
}
