/*
 * Plain data holders: a grid frame is a list of items, each pairing a team with a target at a
 * millisecond offset from the start, and both render a readable text form.
 */
using System.Collections.Generic;
using System.Linq;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    public class TeamsGridFrame
    {
        public TeamsGridFrame(List<TeamsGridItem> items)
        {
            Items = items;
        }

        public List<TeamsGridItem> Items { get; set; }


        public override string ToString()
        {
            // Needs Items to be non-null and every item's Target and TargetDeviceId set; each item
            // prints as team: target number.channel number.
            return $"Items: [{string.Join(", ", Items.Select(i => $"{i.Team}: {i.Target.TargetDeviceId.TargetNumber}.{i.Target.TargetDeviceId.ChannelNumber}"))}]";
        }
    }

    public class TeamsGridItem
    {
        public TeamsGridItem(TeamEnum team, IRadioFrequencyTarget target, int millisecondsFromStart)
        {
            Team = team;
            Target = target;
            MillisecondsFromStart = millisecondsFromStart;
        }

        public TeamEnum Team { get; set; }
        public IRadioFrequencyTarget Target { get; set; }
        public int MillisecondsFromStart { get; set; }

        public override string ToString()
        {
            // The target prints through its own ToString, unlike the number.channel form used by
            // TeamsGridFrame.
            return $"Team: {Team}, target: {Target}, from start: {MillisecondsFromStart}";
        }
    }
}
