/*
 * Code-behind for the third SmartNanoRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class SmartNanoRemoteStep3Control
    {
        public SmartNanoRemoteStep3Control()
        {
            InitializeComponent();
        }
    }
}
