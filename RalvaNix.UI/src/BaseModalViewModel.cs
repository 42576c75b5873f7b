/*
 * Dialog model base: OK or Cancel sets DialogResult, runs BeforeClose with the command parameter,
 * then asks ModalController to close this dialog.
 */
namespace RalvaNix.UI
{
    /// <summary>
    /// Модель диалога: OK и Cancel задают DialogResult и закрывают его через ModalController
    /// </summary>
    public class BaseModalViewModel : BaseViewModel
    {
        public BaseModalViewModel()
        {
            OkCommand = new RelayCommand(p => Close(true, p));
            CancelCommand = new RelayCommand(p => Close(false, p));
        }

        public bool DialogResult { get; set; }

        public RelayCommand OkCommand { get; }

        public RelayCommand CancelCommand { get; }

        protected virtual void BeforeClose(object commandParameter)
        {
        }

        private void Close(bool dialogResult, object commandParameter)
        {
            DialogResult = dialogResult;
            // DialogResult is already set here, so an override can branch on OK versus Cancel
            // before the dialog closes.
            BeforeClose(commandParameter);
            ModalController.Instance.Close(this);
        }
    }
}
