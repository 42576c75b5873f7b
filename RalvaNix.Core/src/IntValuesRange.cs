namespace RalvaNix.Core
{
    /// <summary>
    /// Диапазон целых значений [From; To)
    /// </summary>
    public class IntValuesRange
    {
        public IntValuesRange(int from, int to)
        {
            From = from;
            To = to;
        }

        public int From { get; }

        public int To { get; set; }
    }
}
