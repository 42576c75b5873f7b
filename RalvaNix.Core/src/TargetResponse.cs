/*
 * Decodes a target reply from three bytes at an offset. Bit 6 (0x40) of the first byte marks it
 * valid, bits 5 and 4 are the two input lines, bits 3-2 a shot id and bits 1-0 the team, followed
 * by a player id byte and a battery charge byte.
 */
namespace RalvaNix.Core
{
    internal class TargetResponse
    {
        public TargetResponse(byte[] buf, int offset)
        {
            if (buf == null || buf.Length == 0 || (buf[offset] & 0x40) == 0)
            {
                // An invalid reply leaves every other field at its default.
                IsValid = false;
                return;
            }
            InputLine1 = (buf[offset] & 0x20) != 0;
            InputLine2 = (buf[offset] & 0x10) != 0;
            // For example 0x6D gives valid, input 1 on, input 2 off, shot id 3 and team value 1.
            ShotID = (buf[offset] >> 2) & 3;
            PlayerTeam = (TeamEnum)(buf[offset] & 3);
            PlayerID = buf[offset + 1];
            BatteryCharge = buf[offset + 2];
            IsValid = true;
        }

        public bool InputLine1 { get; private set; }

        public bool InputLine2 { get; private set; }

        public int ShotID { get; private set; }

        public TeamEnum PlayerTeam { get; private set; }

        public int PlayerID { get; private set; }

        public int BatteryCharge { get; private set; }

        public bool IsValid { get; private set; }

        public void ResetShotId()
        {
            ShotID = 0;
        }
    }
}
