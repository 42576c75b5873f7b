/*
 * Code-behind for the first SmartNanoRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class SmartNanoRemoteStep1Control
    {
        public SmartNanoRemoteStep1Control()
        {
            InitializeComponent();
        }
    }
}
