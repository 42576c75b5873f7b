namespace RalvaNix.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Радиоканал управления
    /// </summary>
    public interface IRadioFrequencyCore : IDisposable
    {
        /// <summary>
        /// Информация о ядре радиоканала
        /// </summary>
        RFCoreInformation Information { get;  }

        /// <summary>
        /// Обновление прошивки
        /// </summary>       
        IResult UpdateFirmware(String path);

        /// <summary>
        /// Выполнить одиночное действие
        /// </summary>
        string RunSingleAction();

        /// <summary>
        /// Поиск мишеней
        /// </summary>
        /// <param name="channelNumber">Канал поиска</param>
        List<IRadioFrequencyTarget> SearchForTargets(int channelNumber);

        /// <summary>
        /// Обновить выборку опрашиваемых мишеней
        /// </summary>
        void UpdateTargetsInfo(List<IRadioFrequencyTarget> targets);

        /// <summary>
        /// Запустить сценарий
        /// </summary>        
        IResult Run(List<IRadioFrequencyTarget> targets);

        /// <summary>
        /// Остановить исполнения
        /// </summary>        
        IResult Stop();

        /// <summary>
        /// Создает цель (с правильем выбором версии)
        /// </summary>
        /// <param name="id">Id мишени</param>       
        IRadioFrequencyTarget CreateTarget(TargetDeviceId id);
    }

    /// <summary>
    /// Опрашиваемый объект
    /// </summary>
    public interface IRadioFrequencyTarget
    {
        /// <summary>
        /// Событие на поражении мишени
        /// </summary>
        event ShotReceivedEvent ShotReceived;

        /// <summary>
        /// Событие изменения состояния входной линии
        /// </summary>
        event InputChangedEvent InputChanged;

        /// <summary>
        /// Событие возникает после получения новых параметров радиорезания (заряд, скорость радиообмена и т.д.)
        /// </summary>
        event TargetInfoChangedEvent TargetInfoChanged;

        /// <summary>
        /// Событие начала свечения или прекращения мишени
        /// </summary>
        event TargetStateChangedEvent TargetStateChanged;

        /// <summary>
        /// Состояние мишени
        /// </summary>
        ITargetState State { get; }

        /// <summary>
        /// ИД объекта
        /// </summary>
        TargetDeviceId TargetDeviceId { get; }

        /// <summary>
        /// Канал (радиофаза)
        /// </summary>
        int ChannelNumber { get; }

        /// <summary>
        /// Группа
        /// </summary>
        int GroupIndex { get; }

        /// <summary>
        /// Номер цели в группе
        /// </summary>
        int TargetIndexInGroup { get; }

        /// <summary>
        /// Мишень не подключена
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Данные с мишени получены корректно (некорректный ответ или tiemout - флаг сбрасывается)
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Заряд батареи
        /// </summary>
        int BatteryCharge { get; }

        /// <summary>
        /// Упаковывает данные для передачи команды мишени
        /// </summary>
        void Pack(byte[] buffer, int offset);

        /// <summary>
        /// Индекс фрейма
        /// </summary>
        int FrameIndex { get; set; }

        /// <summary>
        /// Обработать ответ от мишени
        /// </summary>
        bool HandleResponse(byte[] buffer, int offset, long requestDurationMs, bool ignoreShots);

        /// <summary>
        /// Сбрасывает состояние мишени
        /// </summary>
        void ResetState();
    }

    /// <summary>
    /// Состояние уттройства
    /// </summary>
    public enum RadioFrequencyCoreState
    {
        /// <summary>
        /// Остановлено
        /// </summary>
        Stopped,

        /// <summary>
        /// Выполняется остановка
        /// </summary>
        Stopping,

        /// <summary>
        /// Запущено
        /// </summary>
        Started
    }

    /// <summary>
    /// Результат операции
    /// </summary>
    public interface IResult
    {
        /// <summary>
        /// Операция выполнена успешно
        /// </summary>
        bool Ok { get; }

        /// <summary>
        /// Сообщение
        /// </summary>
        string Message { get; }
    }    
}
