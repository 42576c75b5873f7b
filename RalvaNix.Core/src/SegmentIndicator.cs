/*
 * Keeps the value shown on a target's segment display as one code from 0 to 127, chosen by mode: a
 * clamped counter, a fixed pattern, the off code 0x7F or the current frame of an animation object.
 * Update sets the mode and picks the code or animation; NextAnimationFrame and
 * PreviousAnimationFrame step the animation and copy its frame into Value. FireAutoAnimationTick,
 * called each time a target packs its state, advances the auto-rotation mode on its own.
 */
namespace RalvaNix.Core
{
    public class SegmentIndicator
    {
        #region  Constants

        /// <summary>
        /// 0x7F (127) is the code for a blank display and for the empty animation.
        /// </summary>
        public const int OffValue = 0x7F;

        #endregion  // Constants

        #region Ctor

        public SegmentIndicator()
        {
            // Starts blank, with the shared empty animation.
            Animation = SegmentIndicatorEmptyAnimation.Empty;
            Value = OffValue;
        }

        #endregion // Ctor

        #region Helpers

        public void Update(SegmentIndicatorModeEnum mode, int counterValue = 0)
        {
            Mode = mode;

            switch (mode)
            {
                case SegmentIndicatorModeEnum.Off:
                    Animation = SegmentIndicatorEmptyAnimation.Empty;
                    Value = OffValue;
                    break;
                case SegmentIndicatorModeEnum.OrdinaryCounter:
                    Animation = SegmentIndicatorEmptyAnimation.Empty;
                    // Counter values are clamped to 0-100, so 250 shows as 100 and -3 as 0.
                    Value = counterValue < 0 ? 0 : counterValue > 100 ? 100 : counterValue;
                    break;
                case SegmentIndicatorModeEnum.Countdown:
                    Animation = SegmentIndicatorEmptyAnimation.Empty;
                    // Countdown digits 0-9 map to codes 101-110 after clamping, so 4 gives 105.
                    Value = 101 + (counterValue < 0 ? 0 : counterValue > 9 ? 9 : counterValue);
                    break;
                case SegmentIndicatorModeEnum.Rotation:
                    // Rotation and AutoRotation both start a new rotation animation at its first
                    // frame, code 111; only AutoRotation then advances by itself through
                    // FireAutoAnimationTick.
                    Animation = new SegmentIndicatorRotationAnimation();
                    Value = Animation.CurrentValue;
                    break;
                case SegmentIndicatorModeEnum.AutoRotation:
                    Animation = new SegmentIndicatorRotationAnimation();
                    Value = Animation.CurrentValue;
                    break;
                case SegmentIndicatorModeEnum.Level:
                    Animation = new SegmentIndicatorLevelAnimation();
                    Value = Animation.CurrentValue;
                    break;
                case SegmentIndicatorModeEnum.Brightness:
                    Animation = new SegmentIndicatorBrightnessAnimation();
                    Value = Animation.CurrentValue;
                    break;
                // Fixed patterns use codes 123 to 126 with no animation.
                case SegmentIndicatorModeEnum.Zeros:
                    Animation = SegmentIndicatorEmptyAnimation.Empty;
                    Value = 123;
                    break;
                case SegmentIndicatorModeEnum.Eights:
                    Animation = SegmentIndicatorEmptyAnimation.Empty;
                    Value = 124;
                    break;
                case SegmentIndicatorModeEnum.Underlining:
                    Animation = SegmentIndicatorEmptyAnimation.Empty;
                    Value = 125;
                    break;
                case SegmentIndicatorModeEnum.Dots:
                    Animation = SegmentIndicatorEmptyAnimation.Empty;
                    Value = 126;
                    break;
                default: // Turn Off otherwise
                    Animation = SegmentIndicatorEmptyAnimation.Empty;
                    Value = OffValue;
                    break;
            }
        }

        public void NextAnimationFrame()
        {
            // With the empty animation Value stays at 0x7F.
            Value = Animation.NextAnimationFrame();
        }

        public void PreviousAnimationFrame()
        {
            Value = Animation.PreviousAnimationFrame();
        }

        #endregion // Helpers

        #region Properties

        public SegmentIndicatorModeEnum Mode { get; private set; }

        public int Value { get; private set; }

        public SegmentIndicatorAnimation Animation { get; private set; }

        #endregion  // Properties

        /// <summary>
        /// Counts ticks between auto-rotation steps; Update does not reset it when the mode
        /// changes.
        /// </summary>
        private int _autoRotationCounter = 0;

        public void FireAutoAnimationTick()
        {
            // The frame advances on every fourth tick: the counter climbs 0, 1, 2, 3 over three
            // ticks, and the fourth tick sees it above 2, steps the animation and resets it.
            if (Mode == SegmentIndicatorModeEnum.AutoRotation)
            {
                if (_autoRotationCounter > 2)
                {
                    NextAnimationFrame();
                    _autoRotationCounter = 0;
                }
                else
                {
                    _autoRotationCounter++;
                }
            }
        }
    }
}
