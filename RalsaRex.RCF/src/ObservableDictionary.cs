using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RalsaRex.RCF
{
    /// <summary>
    /// A dictionary that raises CollectionChanged on every set through the indexer, added or
    /// replaced, even when the value is unchanged; NewItems holds the key/value pair. Reads and
    /// enumeration work on a snapshot, so drivers may set while the UI reads.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public TValue this[TKey key]
        {
            get
            {
                lock (_items)
                {
                    return _items[key];
                }
            }
            set
            {
                bool replaced;
                lock (_items)
                {
                    replaced = _items.ContainsKey(key);
                    _items[key] = value;
                }
                var pair = new KeyValuePair<TKey, TValue>(key, value);
                CollectionChanged?.Invoke(this, replaced
                    ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, (object)pair, (object)pair)
                    : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (object)pair));
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_items)
            {
                return _items.ContainsKey(key);
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                lock (_items)
                {
                    return _items.Keys.ToList();
                }
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (_items)
            {
                return _items.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
