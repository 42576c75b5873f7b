/*
 * Code-behind for the first UniversalRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class UniversalRemoteStep1Control
    {
        public UniversalRemoteStep1Control()
        {
            InitializeComponent();
        }
    }
}
