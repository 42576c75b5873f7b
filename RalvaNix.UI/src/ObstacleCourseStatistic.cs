/*
 * Holds one player's course start and end times; the round time is their difference rounded to
 * seconds, or 0 unless the end comes later.
 */
using RalvaNix.Core;
using System;

namespace RalvaNix.UI
{
    public class ObstacleCourseStatistic
    {
        public ObstacleCourseStatistic(IPlayer player)
        {
            Player = player;
        }

        public IPlayer Player { get; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int RoundTimeInSeconds => EndTime > StartTime ? (EndTime - StartTime).TotalSeconds.RoundToInt() : 0;
    }
}
