/*
 * Immutable result of a connection attempt to a radio-frequency core, carrying whether it
 * connected, the core's response, its identifying information and a text message.
 */
namespace RalvaNix.Core
{
    internal class RadioFrequencyCoreConnectResponse
    {
        public RadioFrequencyCoreConnectResponse(
            bool connected,
            RadioFrequencyResponse response,
            RFCoreInformation information,
            string message
            )
        {
            Response = response;
            Information = information;
            Message = message;
            Connected = connected;
        }

        public bool Connected { get;  }
        public RadioFrequencyResponse Response { get;  }
        public RFCoreInformation Information { get;  }
        public string Message { get;  }
    }
}
