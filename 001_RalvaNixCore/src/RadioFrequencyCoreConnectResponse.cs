namespace RalvaNix.Core
{
    /// <summary>
    /// Immutable result of a connect attempt, with the link response, controller information and a
    /// message.
    /// </summary>
    internal class RadioFrequencyCoreConnectResponse
    {
        public RadioFrequencyCoreConnectResponse(
            bool connected,
            RadioFrequencyResponse response,
            RFCoreInformation infomation,
            string message
            )
        {
            Response = response;
            Infomation = infomation;
            Message = message;
            Connected = connected;
        }

        public bool Connected { get;  }
        public RadioFrequencyResponse Response { get;  }
        public RFCoreInformation Infomation { get;  }
        public string Message { get;  }
    }
}
