/*
 * Turns a list of targets into one ten-slot request group on a single channel, or marks the group
 * invalid. A valid group fills its gaps with placeholder targets and is sorted by slot, so
 * RadioFrequencyCore can address Targets by index. An invalid group keeps an empty Targets list,
 * with channel 0 and group index 0. CreateGroupsFromTargets splits a channel's targets by number
 * into five such groups.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace RalvaNix.Core
{
    class RadioFrequencyTargetGroup
    {
        public List<IRadioFrequencyTarget> Targets { get; } = new List<IRadioFrequencyTarget>();

        /// <summary>
        /// Rejects an empty list, mixed channels, and indices (GroupIndex × 10 + slot) that reach
        /// into more than one decade. For example, 18 and 21 span only 3, but they touch groups 1
        /// and 2, so GetGroup returns null.
        /// </summary>
        public RadioFrequencyTargetGroup(List<IRadioFrequencyTarget> targets)
        {
            if (targets == null || targets.Count == 0)
            {
                return;
            }
            var channels = targets.Select(t => t.ChannelNumber).Distinct().ToList();
            if (channels.Count != 1)
            {
                return;
            }
            var indices = targets.Select(t => t.GroupIndex * 10 + t.TargetIndexInGroup).ToList();

            var minValue = indices.Min();
            var maxValue = indices.Max();
            if (maxValue - minValue > 9)
            {
                return;
            }
            if (TargetGroupContainer.GetGroup(indices) == null)
            {
                return;
            }
            var groupIndex = targets[0].GroupIndex;
            if (targets.Count < 10)
            {
                // Placeholders take the missing slots: group 2 holding slots 0 and 4 gets targets
                // numbered 22–24 and 26–30. They are appended to the caller's own list.
                var missingIndices = TargetGroupContainer.GetMissingIndices(targets.Select(t => t.TargetIndexInGroup).ToList());
                if (missingIndices == null)
                {
                    return;
                }
                var addResult = missingIndices.Select(i => new RadioFrequencyTarget(new TargetDeviceId(channels[0], (groupIndex * 10) + i + 1), true)).ToList();
                targets.AddRange(addResult);
            }
            // Sorted whether or not placeholders were added, so Targets[i] is slot i.
            targets = targets.OrderBy(t => t.TargetIndexInGroup).ToList();
            ChannelNumber = channels[0];
            GroupIndex = groupIndex;
            Targets = targets;
            IsValid = true;
        }

        /// <summary>
        /// Buckets targets by number into 1–10, 11–20 and so on up to 41–50. Invalid groups have no
        /// targets, and groups of only empty targets are dropped, so only valid groups remain. Null
        /// means the list was empty or mixed channels.
        /// </summary>
        public static List<RadioFrequencyTargetGroup> CreateGroupsFromTargets(List<IRadioFrequencyTarget> targets)
        {
            if (targets == null || targets.Count == 0)
            {
                return null;
            }
            var channels = targets.Select(t => t.ChannelNumber).Distinct().ToList();
            if (channels.Count != 1)
            {
                return null;
            }
            var groups = new List<RadioFrequencyTargetGroup>();
            for (var i = 0; i < 5; ++i)
            {
                var fromTargetNumber = (i * 10) + 1;
                var group = new RadioFrequencyTargetGroup(targets.Where(t => t.TargetDeviceId.TargetNumber >= fromTargetNumber &&
                                                                             t.TargetDeviceId.TargetNumber < fromTargetNumber + 10).ToList());
                groups.Add(group);
            }
            return groups.Where(r => r.Targets.Any(t => !t.IsEmpty)).ToList();
        }

        public int ChannelNumber { get; }

        public int GroupIndex { get; }

        public bool IsValid { get; }

        public override string ToString()
        {
            return $"channel: {ChannelNumber}, group index: {GroupIndex}, targets: {Targets.Count}, {(IsValid ? "valid" : "invalid")}";
        }
    }
}
