namespace RalvaNix.Core
{
    /// <summary>
    /// Ответ мишени
    /// </summary>
    internal enum RFCoreResponseEnum
    {
        /// <summary>
        /// Numeric values must match the codes the target returns, so never renumber or reorder
        /// these.
        /// </summary>
        OK = 0,
        BadChecksum = 1,
        InvalidLength = 2,
        BadParams = 3,
        UnknownCmd = 4,
        HardwareError = 5,
        Busy = 6,
        Ready = 7,
        OnAir = 8,
        None = 9,
        Block = 10,
        RxError = 11,
    }

    /// <summary>
    /// Результат выполнения 
    /// </summary>
    internal enum OperationResultEnum
    {
        /// <summary>
        /// Операция провалена, возникла ошибка
        /// </summary>
        Failed = 0,

        /// <summary>
        /// Операция выполнена корректно
        /// </summary>
        OK = 1,

        /// <summary>
        /// Повторить выполнения операции
        /// </summary>
        Retry = 2
    }
}
