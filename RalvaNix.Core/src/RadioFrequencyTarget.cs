/*
 * Tracks one radio target: it packs the target's display state into outgoing frames and parses the
 * target's replies, turning changes into events. Each reply updates moving averages of request
 * time and radio quality, and every so many replies a TargetInfoChanged event reports battery,
 * timing and quality. Input, shot and state-change events run on thread-pool tasks, so handlers do
 * not hold up the caller.
 */
using System.Threading.Tasks;

namespace RalvaNix.Core
{
    internal class RadioFrequencyTarget : IRadioFrequencyTarget
    {
        /// <summary>
        /// Weight of both moving averages: each new sample counts for 1/100.
        /// </summary>
        private const int RequestsInAverageCalculation = 100;

        public event ShotReceivedEvent ShotReceived;
        public event InputChangedEvent InputChanged;
        public event TargetInfoChangedEvent TargetInfoChanged;
        public event TargetStateChangedEvent TargetStateChanged;

        public double AverageRequestDuration { get; private set; }
        public double RadioQualityPercentage { get; private set; }

        internal TargetState InternalState { get; }
        public ITargetState State => InternalState;
        public bool IsValid => Response?.IsValid ?? false;

        public TargetResponse Response;
        public TargetDeviceId TargetDeviceId { get; }
        public int GroupIndex { get; }
        public int TargetIndexInGroup { get; }
        public int ChannelNumber { get; }

        public bool IsEmpty { get; }

        public int BatteryCharge => Response?.BatteryCharge ?? 0;

        public int FrameIndex { get; set; }

        private byte[] _previousBuffer = new byte[0];

        public RadioFrequencyTarget(TargetDeviceId targetDeviceId, bool isEmpty)
        {
            TargetDeviceId = targetDeviceId;
            var id = targetDeviceId.Id;
            // The low 4 bits of the id give the channel, and the bits from 8 up give a 1-based
            // target number split into groups of ten, so id 0x0F03 gives channel 3, number 15,
            // index 4 in group 1.
            ChannelNumber = id & 0xF;
            id >>= 8;
            TargetIndexInGroup = (id - 1) % 10;
            GroupIndex = (id - 1) / 10;
            IsEmpty = isEmpty;
            InternalState = new TargetState();
        }

        public void Pack(byte[] buffer, int offset)
        {
            // The auto-rotation is advanced before packing, so each packed frame also drives that
            // animation's timing.
            InternalState.SegmentIndicator.FireAutoAnimationTick();
            InternalState.Pack(buffer, offset);

            // The state-change event fires only when the packed bytes differ from those of the
            // previous call; the array is kept for the next comparison.
            if (!_previousBuffer.ByteArrayCompare(buffer))
            {
                Task.Run(() => { TargetStateChanged?.Invoke(this, InternalState); });
            }

            _previousBuffer = buffer;
        }

        public void ResetState()
        {
            InternalState.Reset();
        }

        private int _targetInfoTimeoutCounter = 0;

        public bool HandleResponse(byte[] buffer, int offset, long requestDurationMs, bool ignoreShots)
        {
            var newResponse = new TargetResponse(buffer, offset);
            HandleResponse(newResponse, ignoreShots);

            // Exponential moving average: with an average of 20 ms and a 120 ms request, (20*99 +
            // 120)/100 gives 21 ms.
            var averageDuration = (AverageRequestDuration * (RequestsInAverageCalculation-1) + requestDurationMs) / RequestsInAverageCalculation;
            AverageRequestDuration = averageDuration;

            // A valid reply counts as 100 and an invalid one as 0, so a quality of 50 rises to
            // 50.5 after a valid reply.
            var validImpact = newResponse.IsValid ? RequestsInAverageCalculation : 0;
            var quality = (RadioQualityPercentage * (RequestsInAverageCalculation-1) + validImpact) / RequestsInAverageCalculation;
            RadioQualityPercentage = quality;

            // The info event fires on every 51st call, since the counter must pass 50 before it
            // resets; the averages are truncated to int.
            _targetInfoTimeoutCounter++;
            if (_targetInfoTimeoutCounter > 50)
            {
                _targetInfoTimeoutCounter = 0;
                TargetInfoChanged?.Invoke(this, BatteryCharge, (int)averageDuration, (int)quality);
            }

            // Response is replaced only by valid replies, so this is true once any valid reply has
            // arrived, even if the current one was invalid.
            return Response?.IsValid ?? false;
        }

        private void HandleResponse(TargetResponse newResponse, bool ignoreShots)
        {
            if (newResponse == null || !newResponse.IsValid) return;

            // The first valid reply becomes the baseline, and comparing it with itself raises no
            // input or shot events.
            if (Response == null)
            {
                Response = newResponse;
            }
            lock (newResponse)
            {
                if (Response.InputLine1 != newResponse.InputLine1 && InputChanged != null)
                {
                    Task.Run(() => { InputChanged.Invoke(this, 1, newResponse.InputLine1); });
                }
                if (Response.InputLine2 != newResponse.InputLine2 && InputChanged != null)
                {
                    Task.Run(() => { InputChanged.Invoke(this, 2, newResponse.InputLine2); });
                }
                // ShotID is a 2-bit counter from the reply, and a change to a non-zero value means
                // a new shot. When shots are ignored the reply still replaces the baseline, so
                // that shot is never reported later.
                if (Response.ShotID != newResponse.ShotID && newResponse.ShotID > 0 && ShotReceived != null && !ignoreShots)
                {
                    Task.Run(() => { ShotReceived.Invoke(this, newResponse.PlayerTeam, newResponse.PlayerID); });
                }
                Response = newResponse;
                // The current shot id is copied into InternalState.
                InternalState.ShotID = Response.ShotID;
            }
        }

        public override string ToString()
        {
            var emptyPrefix = IsEmpty ? "EMPTY, " : "";
            return string.Format(
                "{0}channel: {1}, group: {2}, index: {3}, target device id: {4}",
                emptyPrefix,
                ChannelNumber,
                GroupIndex,
                TargetIndexInGroup,
                TargetDeviceId);
        }
    }
}
