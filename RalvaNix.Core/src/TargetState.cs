/*
 * Holds one target's output settings and packs them into three bytes of a caller's buffer; Reset
 * sets every field back to its off defaults but keeps the same SegmentIndicator instance, updating
 * it in place.
 */
namespace RalvaNix.Core
{
    internal class TargetState : ITargetState
    {
        public TargetState()
        {
            this.BacklightColor = new RadioFrequencyTargetColor(0, 0, 0);
            this.SegmentIndicator = new SegmentIndicator();
        }

        public bool OutputLine1 { get; set; }

        public bool OutputLine2 { get; set; }

        public int ShotID { get; set; }

        public BlinkModeEnum BacklightMode { get; set; }

        public bool SoundActive { get; set; }

        public RadioFrequencyTargetColor BacklightColor { get; set; }

        public SegmentIndicator SegmentIndicator { get; set; }

        public void Reset()
        {
            this.OutputLine1 = false;
            this.OutputLine2 = false;
            this.ShotID = 0;
            this.BacklightMode = BlinkModeEnum.Permanent;
            this.SoundActive = false;
            this.BacklightColor = new RadioFrequencyTargetColor(0, 0, 0);
            this.SegmentIndicator.Update(SegmentIndicatorModeEnum.Off, 0);
        }

        /// <summary>
        /// Writes exactly three bytes from offset onward, so the buffer must reach offset + 2; no
        /// other bytes are touched.
        /// </summary>
        public void Pack(byte[] buffer, int offset)
        {
            // Once cast to a byte, ShotID fills the top three bits, so values above 7 lose their
            // high bits; e.g. ShotID 3 with OutputLine1 set gives 0x60 | 0x10 = 0x70, ORed with
            // the mode.
            var byte1 = this.ShotID << 5 | (int)this.BacklightMode;
            if (this.OutputLine1)
            {
                byte1 |= 0x10;
            }

            if (this.OutputLine2)
            {
                byte1 |= 0x08;
            }

            var byte2 = this.BacklightColor.Index;
            if (this.SoundActive)
            {
                byte2 |= 0x40;
            }

            var byte3 = this.SegmentIndicator.Value;

            buffer[offset] = (byte)byte1;
            buffer[offset + 1] = (byte)byte2;
            buffer[offset + 2] = (byte)byte3;
        }
    }
}
