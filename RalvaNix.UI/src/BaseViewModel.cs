using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalvaNix.UI
{
    /// <summary>
    /// Базовая модель представления
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and, when the value changed, raises the property and the other names given
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null, params string[] alsoNotify)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            foreach (var name in alsoNotify)
            {
                OnPropertyChanged(name);
            }
            return true;
        }
    }
}
