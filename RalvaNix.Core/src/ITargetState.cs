namespace RalvaNix.Core
{
    /// <summary>
    /// Состояние мишени
    /// </summary>
    public interface ITargetState
    {
        /// <summary>
        /// Цвет подсветки
        /// </summary>
        RadioFrequencyTargetColor BacklightColor { get; set; }

        /// <summary>
        /// Режим подсветки
        /// </summary>
        BlinkModeEnum BacklightMode { get; set; }

        /// <summary>
        /// Состояние выходной линии 1
        /// </summary>
        bool OutputLine1 { get; set; }

        /// <summary>
        /// Состояние выходной линии 2
        /// </summary>
        bool OutputLine2 { get; set; }

        /// <summary>
        /// Сегментный индикатор
        /// </summary>
        SegmentIndicator SegmentIndicator { get; set; }

        /// <summary>
        /// Звук включен
        /// </summary>
        bool SoundActive { get; set; }
    }
}
