/*
 * Code-behind for the second UniversalRemote tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class UniversalRemoteStep2Control
    {
        public UniversalRemoteStep2Control()
        {
            InitializeComponent();
        }
    }
}
