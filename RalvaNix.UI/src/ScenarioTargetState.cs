/*
 * Holds the two flags kept for each target and team: whether a frame is lighting the target, and
 * whether it was hit.
 */
namespace RalvaNix.UI
{
    public class ScenarioTargetState
    {
        public ScenarioTargetState(bool isActive, bool isHit)
        {
            IsActive = isActive;
            IsHit = isHit;
        }

        public bool IsActive { get; set; }

        public bool IsHit { get; set; }
    }
}
