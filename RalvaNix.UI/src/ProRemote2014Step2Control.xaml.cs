/*
 * Code-behind for the second ProRemote2014 tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class ProRemote2014Step2Control
    {
        public ProRemote2014Step2Control()
        {
            InitializeComponent();
        }
    }
}
