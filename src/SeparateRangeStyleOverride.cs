/*
 * Holds text ranges in position order, all drawn with one shared Style, and gives them to the rich
 * text box as an IStyleOverride. Find locates a position through Algorithms.FindValue using each
 * range's start and end. GetErrorsRange turns a query range into a span of list indices from start
 * up to, but not including, end. Add and Remove raise StylesChanged with the affected range so the
 * box can redraw; Clear raises nothing.
 */
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;


namespace C1.Silverlight.RichTextBox
{
    internal class SeparateRangeStyleOverride : IStyleOverride
    {
        private List<C1TextRange> _errors = new List<C1TextRange>();

        public C1TextElementStyle Style { get; set; }

        public SeparateRangeStyleOverride(C1TextElementStyle style)
        {
            Style = style;
        }

        /// <summary>
        /// Yields only the stored ranges in the index span that the query range touches.
        /// </summary>
        public IEnumerable<C1RangeStyle> GetStyles(C1TextRange range)
        {
            int start, end;
            GetErrorsRange(range, out start, out end);
            for (int i = start; i < end; i++)
            {
                yield return new C1RangeStyle(_errors[i], Style);
            }
        }

        public void Add(C1TextRange range)
        {
            var i = Find(range.Start);
            // Inserting after the found index keeps the list ordered; Min clamps the index to
            // Count, and a result of -1 inserts at 0.
            _errors.Insert(System.Math.Min(i + 1, _errors.Count), range);
            OnStylesChanged(range);
        }

        public void Remove(C1TextRange range)
        {
            int start, end;
            GetErrorsRange(range, out start, out end);
            // The reported range spans from the first removed range's start to the last removed
            // range's end.
            if (end > start)
            {
                C1TextRange affectedRange = new C1TextRange(_errors[start].Start, _errors[end - 1].End);
                _errors.RemoveRange(start, end - start);
                OnStylesChanged(affectedRange);
            }
        }

        public void GetErrorsRange(C1TextRange range, out int start, out int end)
        {
            start = Find(range.Start);
            end = Find(range.End);
            // A negative result for range.End yields the empty span 0..0.
            if (end < 0)
            {
                start = end = 0;
                return;
            }
            if (start < 0)
            {
                start = 0;
            }
            else if (start < _errors.Count && !range.Intersects(_errors[start]))
            {
                start++;
            }
            // end becomes exclusive, clamped to Count and never below start.
            end = System.Math.Max(System.Math.Min(end + 1, _errors.Count), start);
        }

        public int Find(C1TextPointer pos)
        {
            return Algorithms.FindValue(_errors, r => r.Start, r => r.End, pos);
        }

        public C1TextRange FindContaining(C1TextPointer position)
        {
            int start = Find(position);
            if (start < 0 || start >= _errors.Count)
            {
                return null;
            }
            // The found range must actually contain the position; otherwise null is returned.
            if (!_errors[start].Intersects(new C1TextRange(position)))
            {
                return null;
            }
            return _errors[start];
        }

        public void Clear()
        {
            _errors.Clear();
        }

        public event System.EventHandler<StyleOverrideChangeEventArgs> StylesChanged;
        private void OnStylesChanged(C1TextRange range)
        {
            if (StylesChanged != null)
            {
                StylesChanged(this, new StyleOverrideChangeEventArgs(range));
            }
        }
    }
}
