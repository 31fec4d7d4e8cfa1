using System;
using System.Collections.Generic;

namespace PtxUtils
{
	/// <summary>
	/// A cache that holds on to the values it gave out most recently (as many as its size) and keeps the others only as long as
	/// something else holds them.
	/// </summary>
	public class WeakMRUCache<TKey, TValue> where TValue : class
	{
		readonly int _size;
		readonly Dictionary<TKey, WeakReference<TValue>> _values = new Dictionary<TKey, WeakReference<TValue>>();
		/// <summary>
		/// This list holds strong references to the most recent values, keeping them from being
		/// collected.
		/// </summary>
		readonly LinkedList<TValue> _recent = new LinkedList<TValue>();

		public WeakMRUCache(int size)
		{
			_size = size;
		}

		/// <summary>The value of the key, made by <paramref name="create"/> when the cache doesn't have it (any more).</summary>
		public TValue Get(TKey key, Func<TKey, TValue> create)
		{
			lock (_values)
			{
				// A missing key or a collected value is created again. create runs inside the
				// lock.
				if (!_values.TryGetValue(key, out var weak) || !weak.TryGetTarget(out TValue value))
					_values[key] = new WeakReference<TValue>(value = create(key));
				// Moves the value to the front; Remove searches the list and matches by Equals.
				_recent.Remove(value);
				_recent.AddFirst(value);
				// A size of 0 or less keeps no value strongly.
				while (_recent.Count > _size)
					_recent.RemoveLast();
				return value;
			}
		}

		public void RemoveKey(TKey key)
		{
			lock (_values)
			{
				// Drops the strong reference too, so the value can be collected.
				if (_values.TryGetValue(key, out var weak) && weak.TryGetTarget(out TValue value))
					_recent.Remove(value);
				_values.Remove(key);
			}
		}
	}
}
