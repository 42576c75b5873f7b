namespace RalvaNix.Core
{
    /// <summary>
    /// Result and message from one firmware update attempt.
    /// </summary>
    internal class RadioFrequencyUpdateFirmwareResponse
    {
        public RadioFrequencyUpdateFirmwareResponse(OperationResultEnum result, string message)
        {
            Result = result;
            Message = message;
        }

        public OperationResultEnum Result { get; }

        public string Message { get; }
    }
}
