/*
 * Segment display animations cycle a current code through an inclusive range and wrap at both
 * ends: rotation uses codes 111-116, level 117-119 and brightness 120-122. The empty animation is
 * fixed at the off code 0x7F and ignores stepping, so one shared instance can serve every
 * indicator.
 */
namespace RalvaNix.Core
{
    public abstract class SegmentIndicatorAnimation
    {
        #region Ctor

        /// <summary>
        /// Starts at the first frame; subclasses set FrameCount to max - min + 1.
        /// </summary>
        protected SegmentIndicatorAnimation(int minValue, int maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;

            CurrentValue = minValue;
        }

        #endregion // Ctor

        #region Helpers

        public virtual int NextAnimationFrame()
        {
            // Steps forward and wraps to the minimum after the maximum, so rotation goes from 116
            // to 111.
            CurrentValue++;

            if (CurrentValue > _maxValue)
            {
                CurrentValue = _minValue;
            }

            return CurrentValue;
        }

        public virtual int PreviousAnimationFrame()
        {
            // Steps back and wraps to the maximum below the minimum, so rotation goes from 111 to
            // 116.
            CurrentValue--;

            if (CurrentValue < _minValue)
            {
                CurrentValue = _maxValue;
            }

            return CurrentValue;
        }

        #endregion // Helpers

        #region Fields

        protected int _maxValue;
        protected int _minValue;

        #endregion  // Fields

        #region Properties

        public int CurrentValue { get; protected set; }

        public int FrameCount { get; protected set; }

        public bool IsFirstFrame => CurrentValue == _minValue;

        public bool IsLastFrame => CurrentValue == _maxValue;

        #endregion  // Properties
    }

    public class SegmentIndicatorEmptyAnimation : SegmentIndicatorAnimation
    {
        #region Ctor

        public SegmentIndicatorEmptyAnimation() 
            : base(SegmentIndicator.OffValue, SegmentIndicator.OffValue)
        {
            FrameCount = 1;
        }

        #endregion // Ctor

        #region Helpers

        public override int NextAnimationFrame()
        {
            // In an empty animation, the value will always be the same.
            return CurrentValue;
        }

        public override int PreviousAnimationFrame()
        {
            // In an empty animation, the value will always be the same.
            return CurrentValue;
        }

        #endregion // Helpers

        /// <summary>
        /// Sharing one instance works because stepping never changes its value.
        /// </summary>
        public static SegmentIndicatorAnimation Empty { get; } = new SegmentIndicatorEmptyAnimation();
    }

    public class SegmentIndicatorRotationAnimation : SegmentIndicatorAnimation
    {
        #region Ctor

        public SegmentIndicatorRotationAnimation()
            : base(111, 116)
        {
            FrameCount = 6;
        }

        #endregion // Ctor
    }

    public class SegmentIndicatorLevelAnimation : SegmentIndicatorAnimation
    {
        #region Ctor

        public SegmentIndicatorLevelAnimation()
            : base(117, 119)
        {
            FrameCount = 3;
        }

        #endregion // Ctor
    }

    public class SegmentIndicatorBrightnessAnimation : SegmentIndicatorAnimation
    {
        #region Ctor

        public SegmentIndicatorBrightnessAnimation()
            : base(120, 122)
        {
            FrameCount = 3;
        }

        #endregion // Ctor
    }
}
