/*
 * Shows only the elements of type T in a wrapped list of C1TextElement as an IList<T>, leaving
 * other elements in place. Reads such as indexing, Count, IndexOf and enumeration filter the
 * underlying list on every call, so each one scans it fully. Writes by index go through
 * TransformIndex, which maps a T-only index to the underlying position. Add appends to the end of
 * the underlying list. The non-generic IList members ignore values that are not T.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

namespace C1.Silverlight.RichTextBox.Documents
{
	public class ProxyCollection<T> : IList<T>, IList where T : C1TextElement
	{
		private IList<C1TextElement> _list;

		internal ProxyCollection(IList<C1TextElement> list)
		{
			_list = list;
		}

		#region Implementation of IList<T>

		public int IndexOf(T item)
		{
			int index = 0;
			foreach(T el in EnumerateT())
			{
				// With T constrained to a class, == compares references, so only the same instance
				// matches.
				if (el == item)
					return index;
				index++;
			}
			return -1;
		}

		public void Insert(int index, T item)
		{
			_list.Insert(TransformIndex(index), item);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(TransformIndex(index));
		}

		public T this[int index]
		{
			get
			{
				return EnumerateT().ElementAt(index);
			}
			set
			{
				_list[TransformIndex(index)] = value;
			}
		}

		#endregion

		#region Implementation of ICollection<T>

		public void Add(T item)
		{
			_list.Add(item);
		}

		public void Clear()
		{
			// When every element is a T, the whole list is cleared; otherwise each T is removed
			// one by one from a snapshot, so the other elements stay and the list is not changed
			// while it is enumerated.
			if (_list.All(e => e is T))
				_list.Clear();
			else
				foreach (var el in EnumerateT().ToList())
					_list.Remove(el);
		}

		public bool Contains(T item)
		{
			return _list.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			EnumerateT().ToList().CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return EnumerateT().Count();
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return _list.IsReadOnly;
			}
		}

		public bool Remove(T item)
		{
			return _list.Remove(item);
		}

		#endregion

		#region Implementation of IEnumerable

		public IEnumerator<T> GetEnumerator()
		{
			return EnumerateT().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Private methods

		private IEnumerable<T> EnumerateT()
		{
			return _list.Where(el => el is T).Cast<T>();
		}

		/// <summary>
		/// Example: for the list [T, other, T], index 1 maps to position 2. An index past the last
		/// T returns Count plus the remainder, so with two Ts, index 2 maps to Count, which is the
		/// end.
		/// </summary>
		private int TransformIndex(int index)
		{
			int i = 0;
			foreach (var el in _list)
			{
				if (el is T)
				{
					if (index == 0)
						return i;
					index--;
				}
				i++;
			}
			return _list.Count + index;
		}

		#endregion

		#region Implementation of IList

		public int Add(object value)
		{
			if (value is T)
				Add((T)value);
			return Count - 1;
		}

		public bool Contains(object value)
		{
			return value is T && Contains((T)value);
		}

		public int IndexOf(object value)
		{
			if (value is T)
				return IndexOf((T)value);
			return -1;
		}

		public void Insert(int index, object value)
		{
			if (value is T)
				Insert(index, (T)value);
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		public void Remove(object value)
		{
			if (value is T)
				Remove((T)value);
		}

		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if(value is T)
					this[index] = (T)value;
			}
		}

		public void CopyTo(Array array, int index)
		{
			// Count and this[i] each rescan the list, so the copy costs quadratic time in the list
			// length.
			for (int i = 0; i < Count; i++)
			{
				array.SetValue(this[i], index + i);
			}
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return null; }
		}


		#endregion
	}
}
