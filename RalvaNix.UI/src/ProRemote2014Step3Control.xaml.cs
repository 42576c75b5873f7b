/*
 * Code-behind for the third ProRemote2014 tutorial step; only loads its XAML.
 */
namespace RalvaNix.UI
{
    public partial class ProRemote2014Step3Control
    {
        public ProRemote2014Step3Control()
        {
            InitializeComponent();
        }
    }
}
