/*
 * Holds a fixed map of five groups with ten consecutive zero-based indices each, built once in the
 * static constructor. It answers which single group a set of indices falls in, and which of that
 * group's indices are absent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace RalvaNix.Core
{
    static class TargetGroupContainer
    {
        public static List<TargetGroupItem> Groups { get; }

        static TargetGroupContainer()
        {
            // 0 -> 0..9
            // 1 -> 10..19
            // 2 -> 20..29
            // 3 -> 30..39
            // 4 -> 40..49
            Groups = new List<TargetGroupItem>();
            for (var i = 0; i < 5; ++i)
            {
                Groups.Add(new TargetGroupItem(i, Enumerable.Range(i * 10, 10).ToList()));
            }
        }

        public static TargetGroupItem GetGroup(List<int> targetIndices)
        {
            // Indices outside 0–49 are ignored: {12, 15} and {12, 60} both give group 1. {9, 10}
            // touches two groups and an empty list touches none, so both give null.
            var groups = Groups.Where(g => g.Items.Any(i => targetIndices.Contains(i))).ToList();
            if (groups.Count != 1)
            {
                return null;
            }
            return groups[0];
        }

        public static int GetGroupIndex(List<int> targetIndices)
        {
            var group = GetGroup(targetIndices);
            if (group == null)
            {
                return -1;
            }
            return group.GroupIndex;
        }

        /// <summary>
        /// Existing {0, 3} returns 1, 2 and 4 to 9; the result is null unless the indices fall in
        /// exactly one group.
        /// </summary>
        public static List<int> GetMissingIndices(List<int> existingIndices)
        {
            var group = GetGroup(existingIndices);
            if (group != null)
            {
                return group.Items.Except(existingIndices).ToList();
            }
            return null;
        }
    }

    class TargetGroupItem
    {
        public TargetGroupItem(int groupIndex, List<int> items)
        {
            GroupIndex = groupIndex;
            Items = items;
        }

        public int GroupIndex { get; }

        public List<int> Items { get; }
    }
}
