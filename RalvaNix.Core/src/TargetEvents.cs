namespace RalvaNix.Core
{
    /// <summary>
    /// Обработчик изменения состояния входной линии мишени
    /// </summary>
    public delegate void InputChangedEvent(IRadioFrequencyTarget target, int line, bool newValue);

    /// <summary>
    /// Обработчик поражения мишени
    /// </summary>
    public delegate void ShotReceivedEvent(IRadioFrequencyTarget target, TeamEnum team, int id);

    /// <summary>
    /// Обработчик получения новых параметров радиообмена мишени
    /// </summary>
    public delegate void TargetInfoChangedEvent(IRadioFrequencyTarget target, int batteryCharge, int averageRequestDurationMs, int radioQualityPercentage);

    /// <summary>
    /// Обработчик изменения состояния мишени
    /// </summary>
    public delegate void TargetStateChangedEvent(IRadioFrequencyTarget target, ITargetState state);
}
