/*
 * Holds one timed activation: a team, a target, a start offset in milliseconds, an optional
 * duration and whether it can be processed. Setters are protected, so outside code can change only
 * the offset and the duration, through the two update methods.
 */
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class GameFrame : IGameFrame
    {
        public GameFrame()
        {
        }

        /// <summary>
        /// CanBeProcessed defaults to true, and ArcadeGameFlow's background frames pass false; the
        /// duration defaults to null.
        /// </summary>
        public GameFrame(TeamEnum team, IRadioFrequencyTarget target, int millisecondsCountFromStart,
            int? activityDurationMilliseconds = null, bool canBeProcessed = true)
        {
            Team = team;
            Target = target;
            MillisecondsCountFromStart = millisecondsCountFromStart;
            ActivityDurationMilliseconds = activityDurationMilliseconds;
            CanBeProcessed = canBeProcessed;
        }

        public TeamEnum Team { get; protected set; }
        public IRadioFrequencyTarget Target { get; protected set; }
        public int MillisecondsCountFromStart { get; protected set; }
        public int? ActivityDurationMilliseconds { get; protected set; }
        public bool CanBeProcessed { get; protected set; }

        public void UpdateMillisecondsCountFromStart(int value)
        {
            MillisecondsCountFromStart = value;
        }

        public void UpdateActivityDurationMilliseconds(int value)
        {
            ActivityDurationMilliseconds = value;
        }

        /// <summary>
        /// Needs Target and its TargetDeviceId to be non-null, which a frame from the parameterless
        /// constructor lacks; a null duration prints as nothing after the slash.
        /// </summary>
        public override string ToString()
        {
            return
                $"{Team}, {Target.TargetDeviceId.TargetNumber}.{Target.TargetDeviceId.ChannelNumber}, {MillisecondsCountFromStart}/{ActivityDurationMilliseconds}";
        }
    }
}
