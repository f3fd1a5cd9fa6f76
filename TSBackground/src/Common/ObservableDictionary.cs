using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

namespace TSBackground.Common
{
    /// <summary>
    /// A thread-safe dictionary that raises PropertyChanged for the indexer on every change, so
    /// bindings such as {Binding [Name]} update.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyPropertyChanged
    {
        private const string _indexerName = "Item[]";
        private readonly ConcurrentDictionary<TKey, TValue> _dictionary;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableDictionary(IEqualityComparer<TKey> comparer)
        {
            _dictionary = new ConcurrentDictionary<TKey, TValue>(comparer);
        }

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set
            {
                _dictionary.AddOrUpdate(key, value);
                OnChanged();
            }
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public ICollection<TKey> Keys
        {
            get { return _dictionary.Keys; }
        }

        /// <summary>
        /// Throws on a key that is already there.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (!_dictionary.TryAdd(key, value))
            {
                throw new System.ArgumentException("An item with the same key has already been added.", nameof(key));
            }

            OnChanged();
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public void Clear()
        {
            _dictionary.Clear();
            OnChanged();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_indexerName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
        }
    }
}
