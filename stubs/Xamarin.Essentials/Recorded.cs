// Stand-in for Xamarin.Essentials (its served build throws off a phone): a thread-safe record of
// what the app asked the device to do, read by tests.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    sealed class Recorded<T>
    {
        readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            lock (_items)
                _items.Add(item);
        }

        public IReadOnlyList<T> Items
        {
            get { lock (_items) return _items.ToArray(); }
        }

        public void Clear()
        {
            lock (_items)
                _items.Clear();
        }
    }
}
