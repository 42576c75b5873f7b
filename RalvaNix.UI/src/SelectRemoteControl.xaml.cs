/*
 * Code-behind for the remote control selection; it only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class SelectRemoteControl
    {
        public SelectRemoteControl()
        {
            InitializeComponent();
        }
    }
}
