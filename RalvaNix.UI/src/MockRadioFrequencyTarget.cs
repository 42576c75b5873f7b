/*
 * Target that accepts every radio call without acting on it and never raises its events. Its
 * constructor derives the channel, the group and the position within the group from the device id.
 */
using RalvaNix.Core;


namespace RalvaNix.UI
{
    public class MockRadioFrequencyTarget : IRadioFrequencyTarget
    {
        public TargetDeviceId TargetDeviceId { get; }

        public ITargetState State { get; }

        public int GroupIndex { get; }

        public int TargetIndexInGroup { get; }

        public int ChannelNumber { get; }

        public bool IsEmpty { get; }

        public bool IsValid { get; }

        public int BatteryCharge { get; }

        public double AverageRequestDuration { get; }

        public int FrameIndex { get; set; }


        public event ShotReceivedEvent ShotReceived;

        public event InputChangedEvent InputChanged;

        public event TargetInfoChangedEvent TargetInfoChanged;

        public event TargetStateChangedEvent TargetStateChanged;

        /// <summary>
        /// Always reports the response as handled.
        /// </summary>
        public bool HandleResponse(byte[] buffer, int offset, long requestDurationMs, bool ignoreShots)
        {
            return true; // OK
        }

        public void Pack(byte[] buffer, int offset)
        {
            // NOP
        }

        public void ResetState()
        {
            // NOP
        }

        public void Run()
        {
            // NOP
        }

        public void Stop()
        {
            // NOP
        }

        public MockRadioFrequencyTarget(int channel, int number)
        {
            TargetDeviceId = new TargetDeviceId(channel, number);

            var id = TargetDeviceId.Id;
            // The channel is the low four bits of Id, and after the low byte is shifted out, the
            // rest is the 1-based target number.
            ChannelNumber = id & 0xF;
            id >>= 8;

            // id is 1-based
            TargetIndexInGroup = (id - 1) % 10;
            // Targets are grouped in tens: number 13 gives TargetIndexInGroup 2 and GroupIndex 1,
            // and number 10 gives 9 and 0.
            GroupIndex = (id - 1) / 10;
        }
    }
}
