/*
 * Keeps the application's user settings in one SettingsModel object that is loaded lazily from an
 * XML file in the data directory and written back whole on each save. The first read of Instance
 * deserializes the file, falling back to a fresh default object when the file is missing or cannot
 * be read. Code changes properties on Instance and then calls SettingsManager.SaveSettings or
 * SaveChanges, which serialize the entire object in memory and overwrite the file. Scenario
 * helpers look up a configuration by scenario name, create it from the scenario's defaults when
 * absent, and save after an update.
 */
using RalvaNix.Core;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace RalvaNix.UI
{
  /// <summary>
  /// Thin entry point over SettingsModel.Instance: both methods act on the shared instance, so they
  /// trigger loading on first use.
  /// </summary>
  public static class SettingsManager
  {
    public static void SaveLanguage(CultureInfo cultureInfo)
    {
      // Compares by culture name, so choosing the current language again skips the file write.
      if (SettingsModel.Instance.CultureName != cultureInfo.Name)
      {
        SettingsModel.Instance.CultureName = cultureInfo.Name;
        SaveSettings();
      }
    }

    public static void SaveSettings()
    {
      SettingsModel.Instance.SaveChanges();
    }
  }

  /// <summary>
  /// Public read/write properties become XML elements. A property missing from the file keeps its
  /// initializer value, because the serializer constructs the object first and sets only the
  /// elements it finds.
  /// </summary>
  [Serializable]
  public class SettingsModel
  {
    #region Public properties

    public string CultureName { get; set; }

    public System.Windows.WindowState MainWindowState { get; set; } = System.Windows.WindowState.Normal;

    /// <summary>
    /// The window size and position values are nullable; null means nothing has been stored yet.
    /// </summary>
    public double? MainWindowHeight { get; set; }

    public double? MainWindowWidth { get; set; }

    public double? MainWindowTop { get; set; }

    public double? MainWindowLeft { get; set; }

    public System.Windows.WindowState GameFlowWindowState { get; set; } = System.Windows.WindowState.Maximized;

    public double? GameFlowWindowHeight { get; set; }

    public double? GameFlowWindowWidth { get; set; }

    public double? GameFlowWindowTop { get; set; }

    public double? GameFlowWindowLeft { get; set; }

    /// <summary>
    /// Пересоздавать окно расстановки щитов
    /// </summary>
    public bool ReopenScreenScreamWindow { get; set; } = false;

    /// <summary>
    /// Обновлятся до бета-версий
    /// </summary>
    public bool UpdateToBetaVersions { get; set; }

    /// <summary>
    /// Initialized to 100 and overwritten only when the file carries a value.
    /// </summary>
    public int TargetSoundDuration { get; set; } = 100;

    public BackLightBrightnessEnum TargetBrightness { get; set; } = BackLightBrightnessEnum.High;

    public System.Collections.Generic.List<RadioBaseConfiguration> DevicesConfiguration { get; set; }

    public System.Collections.Generic.List<PlayerConfiguration> PlayersConfiguration { get; set; }

    /// <summary>
    /// Параметры воспроизведения звуков оружия
    /// </summary>
    public RalvaNix.UI.SoundPlayerParameters SoundPlayerParameters { get; set; }
      = RalvaNix.UI.SoundPlayerParameters.Default;
    public System.Collections.Generic.List<RalvaNix.Core.ScenarioConfiguration> ScenariosConfiguration { get; set; }

    public bool UseTargetSound { get; set; }

    public bool UseBackgroundGlow { get; set; }

    public string LastScenario { get; set; }

    /// <summary>
    /// Диск устройства установлен
    /// </summary>
    public bool DriverInstalled { get; set; }

    /// <summary>
    /// Второй диск устройства установлен
    /// </summary>
    public bool SecondDriverInstalled { get; set; }

    #endregion

    #region Instance

    /// <summary>
    /// The first access reads the file; later accesses return the same object until the process
    /// ends.
    /// </summary>
    public static SettingsModel Instance
    {
      get
      {
        // Ленивая инициализация экземпляра синглтона
        if (_instance == null)
        {
          _instance = Deserialize();
        }
        return _instance;
      }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Falls back to the default scenario in two cases: an empty or whitespace name, which is also
    /// replaced in LastScenario, and a stored name no longer found among the provider's scenarios,
    /// which is kept. Neither change is saved here.
    /// </summary>
    public GameScenarioDescription GetLastScenario()
    {
      if (string.IsNullOrWhiteSpace(LastScenario))
      {
        LastScenario = GameScenarioProvider.DefaultScenario.Name;
      }
      var scenario = GameScenarioProvider.Scenarios.FirstOrDefault(s => s.Name == LastScenario);
      if (scenario == null)
      {
        scenario = GameScenarioProvider.DefaultScenario;
      }
      return scenario;
    }

    /// <summary>
    /// Обновить параметры сценария
    /// </summary>
    public void UpdateScenarioParameters(GameScenarioDescription scenarioDescription,
      BaseScenarioParameters scenarioParameters)
    {
      // The lookup creates and adds a configuration when none exists, so the parameters are stored
      // even for a scenario never configured before.
      var scenario = GetScenarioConfiguration(scenarioDescription);
      if (scenario is null)
      {
        return;
      }
      scenario.ScenarioParameters = scenarioParameters;

      SettingsManager.SaveSettings();
    }

    /// <summary>
    /// Обновить настройки сценария
    /// </summary>
    public void UpdateScenarioConfiguration(GameScenarioDescription scenarioDescription,
      TimeSpan timeToStart,
      TimeSpan gameDuration)
    {
      var scenario = GetOrCreateScenarioConfiguration(scenarioDescription);

      // Times are stored as whole seconds; a TimeSpan of 1 minute 30 seconds is stored as 90.
      scenario.TimeToStartSeconds = timeToStart.TotalSeconds.ToInt();
      scenario.GameDurationSeconds = gameDuration.TotalSeconds.ToInt();

      SettingsManager.SaveSettings();
    }

    /// <summary>
    /// Получить конфигурацию
    /// </summary>
    public ScenarioConfiguration GetScenarioConfiguration(GameScenarioDescription scenarioDescription)
    {
      // Despite the name this may add a new entry to ScenariosConfiguration; that entry reaches
      // the file only on the next save.
      return GetOrCreateScenarioConfiguration(scenarioDescription);
    }

    /// <summary>
    /// Получить конфигурацию
    /// </summary>
    private RalvaNix.Core.ScenarioConfiguration GetOrCreateScenarioConfiguration(GameScenarioDescription scenarioDescription)
    {
      if (ScenariosConfiguration is null)
      {
        ScenariosConfiguration = new System.Collections.Generic.List<ScenarioConfiguration>();
      }
      // Matched by exact, case-sensitive scenario name; the first match wins if names repeat.
      var scenario = ScenariosConfiguration.FirstOrDefault(c => c.ScenarioName == scenarioDescription.Name);
      if (scenario is null)
      {
        scenario = new RalvaNix.Core.ScenarioConfiguration(scenarioDescription.Name,
          scenarioDescription.DefaultTimeToStart, scenarioDescription.DefaultGameDuration, scenarioDescription.DefaultScenarioParameters);
        ScenariosConfiguration.Add(scenario);
      }

      // Also repairs an entry loaded from a file without parameters, by filling in the scenario's
      // defaults.
      if (scenario.ScenarioParameters is null)
      {
        scenario.ScenarioParameters = scenarioDescription.DefaultScenarioParameters;
      }

      return scenario;
    }

    public CultureInfo GetCultureInfo()
    {
      // Both sides are lowercased, so a stored "EN-us" matches the culture "en-US". It returns
      // null when the name is empty or matches no culture.
      var cultureName = CultureName?.ToLower();
      if (string.IsNullOrEmpty(cultureName))
      {
        return null;
      }
      else
      {
        return CultureInfo.GetCultures(CultureTypes.AllCultures)
          .FirstOrDefault(c => c.Name.ToLower() == cultureName);
      }
    }

    public void SaveChanges()
    {
      Serialize();
    }

    #endregion

    #region Private members

    private const string SettingsFileName = "settings.xml";

    /// <summary>
    /// Resolved once when the type initializes. A later change to PathManager.RalvaNixDataDirectory
    /// does not move the file.
    /// </summary>
    private static readonly string _settingsAbsoluteFilePath
      = Path.Combine(PathManager.RalvaNixDataDirectory, SettingsFileName);

    private static SettingsModel _instance;

    private void Serialize()
    {
      try
      {
        // This constructor reuses the serializer it generated on the first save.
        var xmlSerializer = new XmlSerializer(typeof(SettingsModel));

        // Serialized in memory first, so a failure leaves the file as it was. The data directory
        // must already exist, or the write throws and the save is only logged.
        using var ms = new MemoryStream();
        xmlSerializer.Serialize(ms, this);
        // The whole file is overwritten with the new bytes; on failure the exception is only
        // logged and the caller is not told.
        File.WriteAllBytes(_settingsAbsoluteFilePath, ms.ToArray());
      }
      catch (Exception ex)
      {
        DebugLog.Write(ex.ToString());
      }
    }

    /// <summary>
    /// Any failure, such as a missing or malformed file, is logged and replaced by a default
    /// SettingsModel, so Instance never ends up null. A default object is not written to disk until
    /// something saves.
    /// </summary>
    private static SettingsModel Deserialize()
    {
      try
      {
        if (!File.Exists(_settingsAbsoluteFilePath))
        {
          return new SettingsModel();
        }

        // FromTypes returns one serializer per type passed in, so index 0 is the serializer for
        // SettingsModel.
        var xmlSerializer = XmlSerializer.FromTypes(new[] { typeof(SettingsModel) })[0];

        using var fs = new FileStream(_settingsAbsoluteFilePath, FileMode.Open);
        return (SettingsModel)xmlSerializer.Deserialize(fs);
      }
      catch (Exception ex)
      {
        DebugLog.Write(ex.ToString());
        return new SettingsModel();
      }
    }

    #endregion
  }
}
