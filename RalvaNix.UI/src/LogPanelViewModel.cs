/*
 * Holds one text value for a log panel, set through the base SetField helper.
 */
namespace RalvaNix.UI
{
    public class LogPanelViewModel : BaseModalViewModel
    {
        private string _text;

        public string Text
        {
            get => _text;
            set => SetField(ref _text, value);
        }
    }
}
