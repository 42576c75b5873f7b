namespace RalvaNix.Core
{
    /// <summary>
    /// Яркость подсветки мишени
    /// </summary>
    public enum BackLightBrightnessEnum
    {
        /// <summary>
        /// Выключена
        /// </summary>
        Off = 0,

        /// <summary>
        /// Низкая
        /// </summary>
        Low = 1,

        /// <summary>
        /// Средняя
        /// </summary>
        Medium = 2,

        /// <summary>
        /// Высокая
        /// </summary>
        High = 3,
    }

    /// <summary>
    /// Режим мигания подсветки мишени
    /// </summary>
    public enum BlinkModeEnum
    {
        /// <summary>
        /// Постоянное свечение
        /// </summary>
        Permanent = 0,

        /// <summary>
        /// Быстрое мигание
        /// </summary>
        FastFlash = 1,

        /// <summary>
        /// Медленное мигание
        /// </summary>
        SlowFlash = 2,

        /// <summary>
        /// Медленный крест
        /// </summary>
        SlowCross = 3,

        /// <summary>
        /// Быстрый крест
        /// </summary>
        FastCross = 4,

        /// <summary>
        /// Медленное вращение
        /// </summary>
        SlowWheel = 5,

        /// <summary>
        /// Быстрое вращение
        /// </summary>
        FastWheel = 6,
    }

    /// <summary>
    /// Режим сегментного индикатора мишени
    /// </summary>
    public enum SegmentIndicatorModeEnum
    {
        /// <summary>
        /// Выключен
        /// </summary>
        Off = 0,

        /// <summary>
        /// Обычный счетчик
        /// </summary>
        OrdinaryCounter = 1,

        /// <summary>
        /// Обратный отсчет
        /// </summary>
        Countdown = 2,

        /// <summary>
        /// Вращение
        /// </summary>
        Rotation = 3,

        /// <summary>
        /// Автоматическое вращение
        /// </summary>
        AutoRotation = 4,

        /// <summary>
        /// Уровень
        /// </summary>
        Level = 5,

        /// <summary>
        /// Яркость
        /// </summary>
        Brightness = 6,

        /// <summary>
        /// Нули
        /// </summary>
        Zeros = 7,

        /// <summary>
        /// Восьмерки
        /// </summary>
        Eights = 8,

        /// <summary>
        /// Подчеркивание
        /// </summary>
        Underlining = 9,

        /// <summary>
        /// Точки
        /// </summary>
        Dots = 10,
    }
}
