/*
 * Two-level dictionary: each first key leads to an inner dictionary keyed by the second key. Add
 * creates inner dictionaries as needed and overwrites an existing pair. The two-key indexer gives
 * default when either key is missing, and Values flattens every inner value.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalvaNix.UI
{
    /// <summary>
    /// Словарь с двумя ключами
    /// </summary>
    public class MultiKeyDictionary<K1, K2, V> : Dictionary<K1, Dictionary<K2, V>>
    {
        public void Add(K1 key1, K2 key2, V value)
        {
            if (!TryGetValue(key1, out var inner))
            {
                inner = new Dictionary<K2, V>();
                Add(key1, inner);
            }
            inner[key2] = value;
        }

        /// <summary>
        /// Значение по паре ключей, default при отсутствии
        /// </summary>
        public V this[K1 key1, K2 key2] =>
            TryGetValue(key1, out var inner) && inner.TryGetValue(key2, out var value) ? value : default;

        public new IEnumerable<V> Values => base.Values.SelectMany(v => v.Values);
    }
}
