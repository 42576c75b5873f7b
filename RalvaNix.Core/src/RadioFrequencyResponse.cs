/*
 * Holds one parsed reply from the radio core: its result kind, a text message, the raw block for
 * block replies, and a busy flag set by the idle codes.
 */
namespace RalvaNix.Core
{
    class RadioFrequencyResponse
    {
        public RadioFrequencyResponse(RFCoreResponseEnum result)
        {
            Result = result;
        }

        public RadioFrequencyResponse(RFCoreResponseEnum result, string message)
        {
            Result = result;
            Message = message;
        }

        public RadioFrequencyResponse(RFCoreResponseEnum result, string message, bool radioBusy)
        {
            Result = result;
            Message = message;
            RadioBusy = radioBusy;
        }

        public RadioFrequencyResponse(RFCoreResponseEnum result, byte[] responseBlock, string message)
        {
            Result = result;
            ResponseBlock = responseBlock;
            Message = message;
        }

        public RFCoreResponseEnum Result { get; }

        /// <summary>
        /// Set only by the block constructor, with the start byte at index 0 and the checksum at
        /// index 31; null for every other reply.
        /// </summary>
        public byte[] ResponseBlock { get; }

        public string Message { get; }

        /// <summary>
        /// False unless the three-argument constructor sets it.
        /// </summary>
        public bool RadioBusy { get; }
    }
}
