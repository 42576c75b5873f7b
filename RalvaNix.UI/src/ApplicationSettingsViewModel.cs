/*
 * Settings screen model whose properties read straight from SettingsModel.Instance and whose
 * setters write and save through SettingsManager.SaveSettings at once, with no separate apply
 * step. The four sound properties each build a new SoundPlayerParameters that copies the other
 * three current values, store it, hand it to the sound controller and then save. Commands forward
 * to MainViewModel for the colour test, test modes and adjustment fire, and to ModalController for
 * the firmware dialog.
 */
using System;
using System.Globalization;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Экран настроек приложения: каждое изменение сразу сохраняется
    /// </summary>
    public class ApplicationSettingsViewModel : NavigationViewModel
    {
        public ApplicationSettingsViewModel(NavigationController navigationController) : base(navigationController)
        {
            // The parameter must be a culture-name string: a non-string throws
            // InvalidCastException, and a name CultureInfo does not know throws
            // CultureNotFoundException.
            ChangeLanguageCommand = new RelayCommand(o => LanguageManager.Instance.ChangeLanguage(new CultureInfo((string)o)));
            BrowseMusicFolderCommand = new RelayCommand(o =>
            {
                // A null folder becomes an empty path, so the dialog opens with nothing
                // preselected.
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = MusicFolder ?? string.Empty })
                {
                    // On cancel the folder is left unchanged and nothing is saved.
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Goes through the MusicFolder setter, so the new folder is applied with
                        // sourceChanged true and saved.
                        MusicFolder = dialog.SelectedPath;
                    }
                }
            });
            // While another mode runs there is no colour test to recolour
            ColorTestCommand = new RelayCommand(o => MainViewModel.RunTargetsTesting(new BacklightRgbColor(TestRed, TestGreen, TestBlue)),
                c => !MainViewModel.IsGameStarted || MainViewModel.Scenario is ColorsTestingShootingRangeScenario);
            // Convert.ToInt32 accepts either the string a XAML CommandParameter gives or a boxed
            // number.
            RunTestCommand = new RelayCommand(o => MainViewModel.RunTargetsTesting(Convert.ToInt32(o)));
            StopTestCommand = new RelayCommand(o => MainViewModel.StopTargetsTesting());
            AdjustmentFireCommand = new RelayCommand(o => MainViewModel.RunAdjustmentFireMode());
            StopAdjustmentFireCommand = new RelayCommand(o => MainViewModel.StopAdjustmentFireMode());
            UpdateFirmwareCommand = new RelayCommand(o => ModalController.Instance.ShowUpdateFirmware());
        }

        /// <summary>
        /// Read on each access, so it follows whatever MainViewModel the navigation controller
        /// holds.
        /// </summary>
        public MainViewModel MainViewModel => _navigationController.MainViewModel;

        /// <summary>
        /// Parameter: the language code, "en" or "ru"
        /// </summary>
        public RelayCommand ChangeLanguageCommand { get; }

        public RelayCommand BrowseMusicFolderCommand { get; }

        public RelayCommand ColorTestCommand { get; }

        /// <summary>
        /// Parameter: 2 test, 3 ticker, 1 production tests
        /// </summary>
        public RelayCommand RunTestCommand { get; }

        public RelayCommand StopTestCommand { get; }

        public RelayCommand AdjustmentFireCommand { get; }

        public RelayCommand StopAdjustmentFireCommand { get; }

        public RelayCommand UpdateFirmwareCommand { get; }

        public Array Brightnesses { get; } = Enum.GetValues(typeof(BackLightBrightnessEnum));

        /// <summary>
        /// The test colour starts as high red with green and blue at the enum's default value;
        /// these are kept only in this model, not saved.
        /// </summary>
        public BackLightBrightnessEnum TestRed { get; set; } = BackLightBrightnessEnum.High;

        public BackLightBrightnessEnum TestGreen { get; set; }

        public BackLightBrightnessEnum TestBlue { get; set; }

        public BackLightBrightnessEnum TargetBrightness
        {
            get => SettingsModel.Instance.TargetBrightness;
            // Save sets the value first, then writes all settings.
            set => Save(() => SettingsModel.Instance.TargetBrightness = value);
        }

        public bool UseTargetSound
        {
            get => SettingsModel.Instance.UseTargetSound;
            set => Save(() => SettingsModel.Instance.UseTargetSound = value);
        }

        public int TargetSoundDuration
        {
            get => SettingsModel.Instance.TargetSoundDuration;
            set => Save(() => SettingsModel.Instance.TargetSoundDuration = value);
        }

        public bool UseBackgroundGlow
        {
            get => SettingsModel.Instance.UseBackgroundGlow;
            set => Save(() => SettingsModel.Instance.UseBackgroundGlow = value);
        }

        public string MusicFolder
        {
            get => Sound.SoundDirectory;
            set
            {
                // Only a folder change passes sourceChanged true; volume and playback-mode changes
                // pass false.
                ApplySound(new SoundPlayerParameters(value, Sound.PlayNextTrackAtRandom, Sound.StartAndStopWithScenario, Sound.VolumePercent), true);
                // Raised by hand because there is no backing field to compare;
                // PlayNextTrackAtRandom and StartAndStopWithScenario raise no notification.
                OnPropertyChanged(nameof(MusicFolder));
            }
        }

        public int VolumePercent
        {
            get => Sound.VolumePercent;
            set
            {
                ApplySound(new SoundPlayerParameters(Sound.SoundDirectory, Sound.PlayNextTrackAtRandom, Sound.StartAndStopWithScenario, value));
                OnPropertyChanged(nameof(VolumePercent));
            }
        }

        public bool PlayNextTrackAtRandom
        {
            get => Sound.PlayNextTrackAtRandom;
            set => ApplySound(new SoundPlayerParameters(Sound.SoundDirectory, value, Sound.StartAndStopWithScenario, Sound.VolumePercent));
        }

        public bool StartAndStopWithScenario
        {
            get => Sound.StartAndStopWithScenario;
            set => ApplySound(new SoundPlayerParameters(Sound.SoundDirectory, Sound.PlayNextTrackAtRandom, value, Sound.VolumePercent));
        }

        /// <summary>
        /// Read again on each access, so after ApplySound it returns the newly stored object.
        /// </summary>
        private static SoundPlayerParameters Sound => SettingsModel.Instance.SoundPlayerParameters;

        /// <summary>
        /// A new object each time: the stored one may be the shared SoundPlayerParameters.Default
        /// </summary>
        private void ApplySound(SoundPlayerParameters parameters, bool sourceChanged = false)
        {
            // Stored before the controller and the save run, so both work from the same object the
            // getters will now return.
            SettingsModel.Instance.SoundPlayerParameters = parameters;
            MainViewModel.SoundController.ApplyParameters(parameters, sourceChanged);
            SettingsManager.SaveSettings();
        }

        private static void Save(Action change)
        {
            change();
            SettingsManager.SaveSettings();
        }

        /// <summary>
        /// Nothing is loaded on arrival or released on leaving; every value is read live from the
        /// settings.
        /// </summary>
        public override void Navigated(INavigationArguments navigationArgs)
        {
        }

        public override void NavigatedFrom()
        {
        }
    }
}
