/*
 * Code-behind for the second SmartProRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class SmartProRemoteStep2Control
    {
        public SmartProRemoteStep2Control()
        {
            InitializeComponent();
        }
    }
}
