/*
 * Read-only wrappers that copy their source collection when built, so later edits to the source
 * are not seen, and that allow only reads. IReadOnlyDictionary here is a class in this namespace,
 * not the framework interface, and implements only enumeration of pairs. Its ContainsKey, indexer,
 * ToDictionary, Sum and Except forward to the private copy. The copies are shallow, so keys and
 * values are the same objects as in the source.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SocialSimulator.Data
{
    public class ReadOnlyList<T> : IReadOnlyList<T>
    {
        private List<T> _backingList;
        public T this[int index] => _backingList[index];

        public int Count => _backingList.Count;

        public ReadOnlyList()
        {
            _backingList = new List<T>();
        }
        /// <summary>
        /// Copies through ToList, so a null list throws ArgumentNullException.
        /// </summary>
        public ReadOnlyList(List<T> list)
        {
            _backingList = list.ToList();
        }
        public IEnumerator<T> GetEnumerator()
        {
            return _backingList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _backingList.GetEnumerator();
        }
    }

    public class IReadOnlyDictionary<T1, T2> : IEnumerable<KeyValuePair<T1, T2>>
    {
        private Dictionary<T1, T2> _backingDictionary;

        public int Count => _backingDictionary.Count;

        public IReadOnlyDictionary()
        {
            _backingDictionary = new Dictionary<T1, T2>();
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException, as with Dictionary, so check ContainsKey
        /// first.
        /// </summary>
        public T2 this[T1 key] {
            get {
                return _backingDictionary[key];
            }
        }

        public IReadOnlyDictionary(Dictionary<T1, T2> dictionary)
        {
            // The copy uses the default key comparer, not any custom comparer of the source
            // dictionary.
            _backingDictionary = dictionary.ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        /// <summary>
        /// foreach binds to this public method and gets the struct Dictionary enumerator instead of
        /// the interface versions below.
        /// </summary>
        public Dictionary<T1, T2>.Enumerator GetEnumerator()
        {
            return _backingDictionary.GetEnumerator();
        }

        public Dictionary<T1, T2> ToDictionary(System.Func<KeyValuePair<T1, T2>, T1> keyFunc, System.Func<KeyValuePair<T1, T2>, T2> valueFunc)
        {
            return _backingDictionary.ToDictionary(keyFunc, valueFunc);
        }

        public int Sum(System.Func<KeyValuePair<T1, T2>, int> addedFunc)
        {
            return _backingDictionary.Sum(addedFunc);
        }

        public IEnumerable<KeyValuePair<T1, T2>> Except(IEnumerable<KeyValuePair<T1, T2>> second)
        {
            return _backingDictionary.Except(second);
        }

        IEnumerator<KeyValuePair<T1, T2>> IEnumerable<KeyValuePair<T1, T2>>.GetEnumerator()
        {
            return _backingDictionary.GetEnumerator();
        }

        internal bool ContainsKey(T1 key)
        {
            return _backingDictionary.ContainsKey(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _backingDictionary.GetEnumerator();
        }
    }
}
