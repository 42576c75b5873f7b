/*
 * Keeps the overlay's open dialogs in opening order: the last one shows as Current, and IsOpen
 * tells whether any remain. Add and Remove notify both properties. Remove then raises Closed,
 * which ModalController uses to release a caller waiting on that dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalvaNix.UI
{
    /// <summary>
    /// The main window's dialog overlay: the dialog on top and the loading indicator
    /// </summary>
    public class ModalBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Used as a stack; Remove drops the first matching entry, so a dialog added twice keeps
        /// IsOpen true after one removal.
        /// </summary>
        private readonly List<BaseModalViewModel> _dialogs = new List<BaseModalViewModel>();
        private bool _isLoadingIndicatorVisible;

        public event Action<BaseModalViewModel> Closed;

        /// <summary>
        /// Диалог, показываемый сейчас (последний открытый)
        /// </summary>
        public BaseModalViewModel Current => _dialogs.LastOrDefault();

        public bool IsOpen => _dialogs.Count > 0;

        public bool IsLoadingIndicatorVisible
        {
            get => _isLoadingIndicatorVisible;
            set => SetField(ref _isLoadingIndicatorVisible, value);
        }

        public void Add(BaseModalViewModel viewModel)
        {
            _dialogs.Add(viewModel);
            OnPropertyChanged(nameof(Current));
            OnPropertyChanged(nameof(IsOpen));
        }

        public void Remove(BaseModalViewModel viewModel)
        {
            _dialogs.Remove(viewModel);
            OnPropertyChanged(nameof(Current));
            OnPropertyChanged(nameof(IsOpen));
            // Raised even when the dialog was not in the list.
            Closed?.Invoke(viewModel);
        }
    }

    /// <summary>
    /// Сообщение с кнопкой OK
    /// </summary>
    public class OkMessageViewModel : BaseModalViewModel
    {
        public OkMessageViewModel(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }

        public string Message { get; }
    }
}
