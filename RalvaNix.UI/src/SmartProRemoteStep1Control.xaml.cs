/*
 * Code-behind for the first SmartProRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class SmartProRemoteStep1Control
    {
        public SmartProRemoteStep1Control()
        {
            InitializeComponent();
        }
    }
}
