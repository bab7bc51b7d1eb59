using System;
using System.Collections.Generic;
using System.Linq;

namespace allalor.common.caching
{
	/// <summary>
	/// Items by a primary key, with secondary keys that each give the list of items sharing a value.
	/// Upserting an item whose primary key is cached replaces the cached one.
	/// </summary>
	public class Cache<T, K> where T : class
	{
		private interface IIndex
		{
			void Add(T item);
			void Remove(T item);
			void Clear();
		}

		public class SecondaryKey<S> : IIndex
		{
			private readonly Func<T, S> _selector;
			private readonly Func<T, bool> _filter;
			private readonly Dictionary<S, List<T>> _items = new Dictionary<S, List<T>>();
			private readonly object _padlock;

			internal SecondaryKey(Func<T, S> selector, Func<T, bool> filter, object padlock)
			{
				_selector = selector;
				_filter = filter;
				_padlock = padlock;
			}

			/// <summary>
			/// The items whose key is the specified value; an empty list when none.
			/// </summary>
			public List<T> this[S key]
			{
				get
				{
					lock(_padlock) {
						List<T> items;
						return key != null && _items.TryGetValue(key, out items) ? new List<T>(items) : new List<T>();
					}
				}
			}

			void IIndex.Add(T item)
			{
				if(_filter != null && !_filter(item)) return;
				S key = _selector(item);
				if(key == null) return;
				List<T> items;
				if(!_items.TryGetValue(key, out items)) {
					items = new List<T>();
					_items.Add(key, items);
				}
				items.Add(item);
			}

			void IIndex.Remove(T item)
			{
				foreach(List<T> items in _items.Values) items.Remove(item);
			}

			void IIndex.Clear()
			{
				_items.Clear();
			}
		}

		private readonly Func<T, K> _primaryKey;
		private readonly Dictionary<K, T> _items = new Dictionary<K, T>();
		private readonly List<IIndex> _secondaryKeys = new List<IIndex>();
		private readonly object _padlock = new object();

		public Cache(Func<T, K> primaryKey)
		{
			_primaryKey = primaryKey;
		}

		public SecondaryKey<S> AddSecondaryKey<S>(Func<T, S> selector, Func<T, bool> filter = null)
		{
			lock(_padlock) {
				SecondaryKey<S> key = new SecondaryKey<S>(selector, filter, _padlock);
				foreach(T item in _items.Values) ((IIndex)key).Add(item);
				_secondaryKeys.Add(key);
				return key;
			}
		}

		/// <summary>
		/// The item with the specified primary key, or null.
		/// </summary>
		public T this[K key]
		{
			get
			{
				lock(_padlock) {
					T item;
					return _items.TryGetValue(key, out item) ? item : null;
				}
			}
		}

		public int Count
		{
			get { lock(_padlock) return _items.Count; }
		}

		public IEnumerable<T> Values
		{
			get { lock(_padlock) return _items.Values.ToList(); }
		}

		public void Upsert(IEnumerable<T> items)
		{
			lock(_padlock) {
				foreach(T item in items) {
					K key = _primaryKey(item);
					T old;
					if(_items.TryGetValue(key, out old)) {
						foreach(IIndex index in _secondaryKeys) index.Remove(old);
					}
					_items[key] = item;
					foreach(IIndex index in _secondaryKeys) index.Add(item);
				}
			}
		}

		public void Clear()
		{
			lock(_padlock) {
				_items.Clear();
				foreach(IIndex index in _secondaryKeys) index.Clear();
			}
		}
	}
}
