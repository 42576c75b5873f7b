using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RalvaNix.Core
{
    /// <summary>
    /// Общие методы расширения
    /// </summary>
    public static class CoreExtensions
    {
        public static int ToInt(this string s, int defaultValue = 0)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Rounds to the nearest integer
        /// </summary>
        public static int ToInt(this double d) => (int)Math.Round(d);

        public static int RoundToInt(this double d) => (int)Math.Round(d);

        /// <summary>
        /// Monday of the given ISO 8601 week of the year
        /// </summary>
        public static DateTime FirstDateOfWeek(this int year, int week)
        {
            var jan4 = new DateTime(year, 1, 4);
            var mondayOfWeek1 = jan4.AddDays(-(((int)jan4.DayOfWeek + 6) % 7));
            return mondayOfWeek1.AddDays((week - 1) * 7);
        }

        public static bool ByteArrayCompare(this byte[] a, byte[] b)
        {
            return a != null && b != null && a.SequenceEqual(b);
        }

        public static bool IsEven(this int n) => n % 2 == 0;

        public static bool IsOdd(this int n) => n % 2 != 0;

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Перемешивает список на месте
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = RandomProvider.GetInt(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// The item after current, the first after the last; the default value for an empty list
        /// </summary>
        public static T GetNextUsingCycle<T>(this List<T> list, T current)
        {
            return list.Count == 0 ? default : list[(list.IndexOf(current) + 1) % list.Count];
        }

        /// <summary>
        /// The item before current, the last before the first; the default value for an empty list
        /// </summary>
        public static T GetPreviousUsingCycle<T>(this List<T> list, T current)
        {
            var index = list.IndexOf(current);
            return list.Count == 0 ? default : list[index <= 0 ? list.Count - 1 : index - 1];
        }
    }
}
