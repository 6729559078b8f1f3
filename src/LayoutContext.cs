/*
 * Gives layout the override style that covers each text position. It reads ranges lazily from the
 * view manager's StyleOverride through one enumerator. Ranges already taken are cached in
 * _previousStyles, and _previousIndex marks the current range; an index past the cache means the
 * enumerator's current item. RollBack lets queries at earlier positions reuse the cache instead of
 * restarting the enumeration.
 */
using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    internal class LayoutContext{
        
        internal LayoutContext(C1RichTextViewManager viewManager)
        {
            ViewManager = viewManager;
        }

        public C1RichTextViewManager ViewManager { get; private set; }

        private List<C1RangeStyle> _previousStyles = new List<C1RangeStyle>();
        private int _previousIndex;
        private IEnumerator<C1RangeStyle> _styles;
        private bool _stylesHasValue;
        internal void NextStyleOverride(C1TextPointer position, out C1TextPointer end, out C1TextElementStyle style)
        {
            // The defaults mean the rest of the document is unstyled, which is also the result
            // when the view manager has no StyleOverride.
            end = position.Element.Root.ContentEnd;
            style = null;
            if (ViewManager.StyleOverride == null) return;
            // The enumerator is created on the first call, covering from that position to the
            // document end, and is reused by every later call.
            if (_styles == null) InitStyles(position);
            RollBack(position);
            // Ranges ending at or before the position are skipped.
            while (Current != null && position>= Current.Range.End)
            {
                MoveNext();
            }
            if (Current!=null)
            {
                // A gap before the next range is unstyled up to that range's start. For example,
                // at position 3 with a range from 5 to 9, the result ends at 5 with no style.
                if (position < Current.Range.Start)
                {
                    end = Current.Range.Start;
                }
                else
                {
                    end = Current.Range.End;
                    style = Current.Style;
                }
            }
        }
        private void InitStyles(C1TextPointer position)
        {
            
            C1TextRange range = new C1TextRange(position, ViewManager.Document.ContentEnd);
            _styles = ViewManager.StyleOverride.GetStyles(range).GetEnumerator();
            _stylesHasValue = _styles.MoveNext();
        }
        private C1RangeStyle Current
        {
            get
            {
                if (_previousIndex >= _previousStyles.Count)
                {
                    if (!_stylesHasValue) return null;
                    return _styles.Current;
                }
                return _previousStyles[_previousIndex];
            }
        }

        private void RollBack(C1TextPointer position)
        {
            // Steps back over cached ranges that end after the position, then one forward. For
            // example, with cached ends 5, 10 and 15 and position 8, the index settles on the
            // range ending at 10.
            _previousIndex = _previousStyles.Count - 1;
            while (_previousIndex >= 0 && position < Current.Range.End)
            {
                _previousIndex--;
                
            }
            _previousIndex++;
        }
        private void MoveNext()
        {
            // Past the cache, the enumerator's current range is cached and the enumerator
            // advances. The index then points at that newly cached range, so the next call steps
            // past it.
            if (_previousIndex < _previousStyles.Count){
                _previousIndex++;
                return;
            }
            if (_stylesHasValue){
                _previousStyles.Add(_styles.Current);
                _stylesHasValue = _styles.MoveNext();
            }
        }
    }
}
