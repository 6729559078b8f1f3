/*
 * Keeps a sorted list of non-overlapping ranges of type T, reading their positions through the
 * start and end delegates and building new ranges through the create delegate. Add merges a range
 * with the stored ranges it overlaps or touches. Remove cuts a range out, trimming, splitting or
 * dropping stored ranges. Intersects tests overlap with a range of nonzero length. All three
 * locate positions with Find; the code treats a negative result as before every range and Count as
 * past the last one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace C1.Silverlight.RichTextBox
{
	class RangeList<T, TPosition> : IEnumerable<T> where TPosition : IComparable<TPosition>
	{
		private Func<T, TPosition> _start;
		private Func<T, TPosition> _end;
		private Func<TPosition, TPosition, T> _create;
		private List<T> _ranges = new List<T>();
		
		public RangeList(
			Func<TPosition, TPosition, T> create,
			Func<T, TPosition> start, Func<T, TPosition> end)
		{
			this._start = start;
			this._end = end;
			_create = create;
		}

		public void Add(T range)
		{
			int startIndex = Find(_start(range));
			// A start before every stored range inserts the new range at the front, and the merge
			// below then widens it forward.
			if (startIndex < 0)
			{
				_ranges.Insert(0, range);
				startIndex = 0;
			}
			else if (startIndex >= _ranges.Count)
			{
				_ranges.Add(range);
				return;
			}
			else
			{
				var newStart = _start(range);
				// A start strictly after the found range's end gets a separate entry; a start at
				// or inside that range merges into it, so ranges that touch are joined.
				if (newStart.CompareTo(_end(_ranges[startIndex])) > 0)
				{
					startIndex++;
					_ranges.Insert(startIndex, range);
				}
			}

			var endIndex = Find(_end(range));
			var newEnd = _end(range);
			if (endIndex < _ranges.Count)
			{
				// If the new end falls inside a stored range, the merged end extends to that
				// range's end.
				if (_end(range).CompareTo(_end(_ranges[endIndex])) <= 0)
				{
					newEnd = _end(_ranges[endIndex]);
				}
				endIndex++;
			}
			// The entry at startIndex keeps its own start and takes the merged end; the entries it
			// swallowed are removed next.
			_ranges[startIndex] = _create(_start(_ranges[startIndex]), newEnd);
			
			if(endIndex - startIndex > 1)
			{
				_ranges.RemoveRange(startIndex + 1, endIndex - (startIndex + 1));
			}
		}
		
		public void Remove(T range)
		{
			// An empty range removes nothing.
			if (_start(range).Equals(_end(range)))
				return;

			int startIndex = Find(_start(range));
			int endIndex = Find(_end(range));

			// A removal that ends before every range, or starts past the last one, changes
			// nothing.
			if (endIndex < 0)
				return;
			if (startIndex == _ranges.Count)
				return;

			if(endIndex == startIndex)
			{
				var editRange = _ranges[startIndex];
				if (_end(range).CompareTo(_end(editRange)) < 0
					&& _start(range).CompareTo(_start(editRange)) > 0)
				{
					// When both ends fall strictly inside one stored range, it splits in two:
					// removing [3,5] from [0,10] leaves [0,3] and [5,10].
					_ranges[startIndex] = _create(_start(editRange), _start(range));
					_ranges.Insert(startIndex + 1, _create(_end(range), _end(editRange)));
					return;
				}
			}

			if (startIndex >= 0)
			{
				var editRange = _ranges[startIndex];
				
				if (_start(editRange).Equals(_start(range)))
				{
					// A stored range that starts exactly at the removal start is dropped whole, by
					// moving startIndex back so the deletion span covers it.
					startIndex--;
				}
				else if (_start(range).CompareTo(_end(editRange)) < 0)
				{
					_ranges[startIndex] = _create(_start(editRange), _start(range));
				}
			}

			if (endIndex < _ranges.Count)
			{
				var editRange = _ranges[endIndex];
				// A stored range that ends at or before the removal end is dropped; otherwise its
				// start moves to the removal end unless it already starts there.
				if (_end(editRange).CompareTo(_end(range)) <= 0)
				{
					endIndex++;
				}
				else if (!_end(range).Equals(_start(editRange)))
				{
					_ranges[endIndex] = _create(_end(range), 
						_end(editRange));
				}
			}
			// Removes every entry strictly between the two kept boundary indexes.
			if(endIndex - startIndex > 1)
			{
				_ranges.RemoveRange(startIndex + 1, endIndex - (startIndex + 1));
			}
		}

		public bool Intersects(T range)
		{
			// An empty range never intersects.
			if (_start(range).Equals(_end(range)))
				return false;

			int startIndex = Find(_start(range));
			if (startIndex == _ranges.Count)
				return false;
			if (startIndex >= 0)
			{
				var editRange = _ranges[startIndex];
				if (_end(editRange).CompareTo(_start(range)) > 0)
					return true;
			}

			int endIndex = Find(_end(range));

			if(endIndex > startIndex && endIndex < _ranges.Count)
			{
				var editRange = _ranges[endIndex];
				if(_start(editRange).CompareTo(_end(range)) < 0)
				{
					return true;
				}
			}

			// Any stored range lying wholly between the two endpoints is an overlap.
			return endIndex - startIndex > 1;
		}

		public void Clear()
		{
			_ranges.Clear();
		}
		
		private int Find(TPosition pos)
		{
			return Algorithms.FindValue(_ranges, _start, _end, pos);
		}

		public int Count
		{
			get 
			{ 
				return _ranges.Count; 
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _ranges.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _ranges.GetEnumerator();
		}
	}
}
