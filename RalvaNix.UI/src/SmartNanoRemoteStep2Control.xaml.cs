/*
 * Code-behind for the second SmartNanoRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class SmartNanoRemoteStep2Control
    {
        public SmartNanoRemoteStep2Control()
        {
            InitializeComponent();
        }
    }
}
