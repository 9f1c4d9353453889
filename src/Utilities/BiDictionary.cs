using System.Collections.Generic;

namespace UltimateServerControl.Utilities
{
    /// <summary>
    /// A value reachable by either of two keys. Several first keys may share one second key (a command's aliases
    /// share its id); the second key keeps the value it was first added with.
    /// </summary>
    public class BiDictionary<TKey1, TKey2, TValue>(IEqualityComparer<TKey1> comparer1)
    {
        private readonly Dictionary<TKey1, TValue> _byKey1 = new(comparer1);
        private readonly Dictionary<TKey2, TValue> _byKey2 = new();

        public IEnumerable<TKey1> Keys1 => _byKey1.Keys;

        public void Add(TKey1 key1, TKey2 key2, TValue value)
        {
            _byKey1.Add(key1, value);
            _byKey2.TryAdd(key2, value);
        }

        public bool TryGetValueByKey1(TKey1 key, out TValue value)
        {
            return _byKey1.TryGetValue(key, out value);
        }

        public bool TryGetValueByKey2(TKey2 key, out TValue value)
        {
            return _byKey2.TryGetValue(key, out value);
        }
    }
}
