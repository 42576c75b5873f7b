/*
 * Identifies a target by channel and target number; equality and hashing use only the combined Id.
 */
namespace RalvaNix.Core
{
    public struct TargetDeviceId
    {
        /// <summary>
        /// The slot and Id are derived once, here. Channel 2, target 15 gives slot (15 − 1) % 10 =
        /// 4 and Id 2 + 256 × 15 = 3842. Ids stay distinct while channel numbers are below 256. The
        /// setters don't recompute either value.
        /// </summary>
        public TargetDeviceId(int channelNumber, int targetNumber)
        {
            TargetNumber = targetNumber;
            TargetIndexInGroup = (targetNumber - 1) % 10;
            ChannelNumber = channelNumber;
            Id = channelNumber + (256 * targetNumber);
        }

        public int Id { get; set; }

        public int ChannelNumber { get; set; }

        public int TargetNumber { get; set; }

        public int TargetIndexInGroup { get; set; }

        public static bool operator ==(TargetDeviceId id1, TargetDeviceId id2)
        {
            return id1.Id == id2.Id;
        }

        public static bool operator !=(TargetDeviceId id1, TargetDeviceId id2)
        {
            return id1.Id != id2.Id;
        }

        public override string ToString()
        {
            return $"channel: {ChannelNumber}, target number: {TargetNumber}, id: {Id}";
        }

        public override bool Equals(object obj)
        {
            if (obj is TargetDeviceId other)
            {
                return this.Id == other.Id;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return 2108858624 + Id.GetHashCode();
        }
    }
}
