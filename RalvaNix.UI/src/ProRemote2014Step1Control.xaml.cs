/*
 * Code-behind for the first ProRemote2014 tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class ProRemote2014Step1Control
    {
        public ProRemote2014Step1Control()
        {
            InitializeComponent();
        }
    }
}
