/*
 * Keeps values across tombstoning in the phone application's State dictionary, where Save writes a
 * key and Load reads it once and then removes it. It also provides a collection that holds every
 * item in a private store but shows only a growing prefix, which More extends page by page.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Phone.Shell;

namespace ElmeLin.Infrastructure
{
    public static class Tombstoning
    {
        public static void Save(string key, object value)
        {
            // The State dictionary's Add throws on an existing key, so the old entry is removed
            // first, which makes Save an overwrite.
            if (PhoneApplicationService.Current.State.ContainsKey(key))
            {
                PhoneApplicationService.Current.State.Remove(key);
            }
            PhoneApplicationService.Current.State.Add(key, value);
        }

        public static T Load<T>(string key)
        {
            object value;
            if (!PhoneApplicationService.Current.State.TryGetValue(key, out value))
            {
                value = default(T);
            }
            else
            {
                // Reading consumes the entry, so a second Load of the same key returns default(T);
                // if the stored object is not a T, the cast below throws.
                PhoneApplicationService.Current.State.Remove(key);
            }
            return (T)value;
        }
    }

    public class LazyCollection<T> : ObservableCollection<T>
    {
        private Collection<T> _store = new Collection<T>();

        public LazyCollection(int pageSize, int step)
        {
            PageSize = pageSize;
            Step = step;
        }

        public Collection<T> RealItems
        {
            get { return _store; }
        }

        public int PageSize { get; set; }
        public int Step { get; set; }

        public int ActualCount { get { return _store.Count; } }

        public void SetData(Collection<T> data)
        {
            foreach (T item in data)
            {
                _store.Add(item);
            }
        }

        public void ClearAll()
        {
            _store.Clear();
            this.Clear();
        }

        public void AddItem(T item)
        {
            // Items added here stay hidden until More reaches them.
            _store.Add(item);
        }

        public bool More()
        {
            int count = this.Count;
            if (count >= _store.Count)
            {
                return false;
            }
            // The first page uses PageSize and each later page uses Step, capped by what remains:
            // with PageSize 20, Step 10 and 25 stored items, successive calls add 20, then 5, then
            // return false.
            int number = Math.Min(count == 0 ? PageSize : Step, _store.Count - count);
            for (int i = 0; i < number; i++)
            {
                this.Add(_store[count + i]);
            }
            return true;
        }
    }
}
