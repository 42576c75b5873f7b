using System;
using System.Collections.Generic;
using System.Linq;

namespace RalvaNix.Core
{
    /// <summary>
    /// One shared random source; upper bounds are exclusive.
    /// </summary>
    public static class RandomProvider
    {
        static readonly Random _random = new Random();
        static TeamEnum? _lastTeam;

        public static int GetInt(int min, int maxExclusive)
        {
            lock (_random)
            {
                return _random.Next(min, maxExclusive);
            }
        }

        /// <summary>
        /// A value inside one of the ranges, each value of all ranges equally likely.
        /// </summary>
        public static int GetInt(List<IntValuesRange> ranges)
        {
            var valid = ranges.Where(r => r.To > r.From).ToList();
            var index = GetInt(0, valid.Sum(r => r.To - r.From));
            foreach (var range in valid)
            {
                if (index < range.To - range.From)
                {
                    return range.From + index;
                }
                index -= range.To - range.From;
            }
            throw new ArgumentException("No values in the ranges");
        }

        public static T GetEnum<T>() where T : struct, Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            return values[GetInt(0, values.Length)];
        }

        public static bool GetBoolean() => GetInt(0, 2) == 1;

        /// <summary>
        /// A team from the list, other than the one given last time while the list holds another.
        /// </summary>
        public static TeamEnum GetRandomButNotTheSameTeamFromList(List<TeamEnum> teams)
        {
            var candidates = teams.Count > 1 && _lastTeam.HasValue ? teams.Where(t => t != _lastTeam).ToList() : teams;
            _lastTeam = candidates.GetRandomItemFromList();
            return _lastTeam.Value;
        }

        /// <summary>
        /// The default value for an empty list
        /// </summary>
        public static T GetRandomItemFromList<T>(this IEnumerable<T> items)
        {
            var list = items.ToList();
            return list.Count == 0 ? default : list[GetInt(0, list.Count)];
        }
    }
}
