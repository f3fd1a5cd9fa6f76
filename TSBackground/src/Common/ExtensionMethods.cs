/*
 * Adds an overwrite-style AddOrUpdate: the key gets the given value whether or not it was already
 * present.
 */
using System.Collections.Concurrent;

namespace TSBackground.Common
{
    public static class ExtensionMethods
    {
        public static void AddOrUpdate<K, V>(this ConcurrentDictionary<K, V> dictionary, K key, V value)
        {
            dictionary.AddOrUpdate(key, value, (oldkey, oldvalue) => value);
        }
    }
}
