using System;
using System.Globalization;
using System.Threading;

namespace RalvaNix.UI
{
    /// <summary>
    /// Язык интерфейса: сохраненный в настройках или системный
    /// </summary>
    public class LanguageManager
    {
        private static LanguageManager _instance;

        private LanguageManager()
        {
            CurrentLanguage = SettingsModel.Instance.GetCultureInfo() ?? CultureInfo.CurrentUICulture;
            Apply();
        }

        public static LanguageManager Instance => _instance ??= new LanguageManager();

        public CultureInfo CurrentLanguage { get; private set; }

        public event EventHandler LocalizationChanged;

        /// <summary>
        /// Switches the language, saves it and tells the views
        /// </summary>
        public void ChangeLanguage(CultureInfo language)
        {
            CurrentLanguage = language;
            Apply();
            SettingsManager.SaveLanguage(language);
            LocalizationChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Apply()
        {
            Properties.Resources.Culture = CurrentLanguage;
            Thread.CurrentThread.CurrentUICulture = CurrentLanguage;
        }
    }

    /// <summary>
    /// Строки интерфейса из ресурсов на текущем языке
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// The string of the key in the current language, formatted with the arguments; the key
        /// itself when missing
        /// </summary>
        public static string GetTitleByKey(string key, params object[] args)
        {
            var text = Properties.Resources.ResourceManager.GetString(key, LanguageManager.Instance.CurrentLanguage) ?? key;
            return args.Length > 0 ? string.Format(text, args) : text;
        }
    }
}
