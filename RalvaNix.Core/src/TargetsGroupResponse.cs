/*
 * Wraps the per-target responses for one group; the list reference is stored as passed, not
 * copied.
 */
namespace RalvaNix.Core
{
    using System.Collections.Generic;

    internal class TargetsGroupResponse
    {
        public TargetsGroupResponse(List<TargetResponse> targetsResponses)
        {
            this.TargetsResponses = targetsResponses;
        }

        public List<TargetResponse> TargetsResponses { get; }
    }
}
