/*
 * Describes one text change: the element it came from, the kind of change, the affected range, and
 * an optional style property or text transform, plus internal undo/redo callbacks. At construction
 * it records which elements start inside the range. Later reads compare that record with the
 * range's current contents to report removed elements (OldElements) and present elements
 * (NewElements). OnChanged lets a caller run an action once, on the next TextChanged raised by the
 * source element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Represents text change event.
    /// </summary>
    public class C1TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Style-change form: the range is always the whole content of the source element, and no
        /// transform is stored.
        /// </summary>
        internal C1TextChangedEventArgs(C1TextElement source, StyleProperty styleProperty, Action<C1TextPointer> undo, Action<C1TextPointer> redo)
            : this(source, TextChangedAction.StyleChange, source.ContentRange, styleProperty, null, undo, redo)
        {
        }

        /// <summary>
        /// Transform form: no style property is stored.
        /// </summary>
        internal C1TextChangedEventArgs(C1TextElement source, TextChangedAction change, C1TextRange range, TextTransform transform, Action<C1TextPointer> undo, Action<C1TextPointer> redo)
            : this(source, change, range, null, transform, undo, redo)
        {
        }

        private C1TextChangedEventArgs(C1TextElement source, TextChangedAction change, C1TextRange range, StyleProperty styleProperty, TextTransform transform, Action<C1TextPointer> undo, Action<C1TextPointer> redo)
        {
            // Records the elements whose start tags lie in the range at the moment these args are
            // built; OldElements later compares this record with the range's contents.
            _oldRangeElements = (from sym in range.Symbols
                                 where sym is StartTag
                                 select (sym as StartTag).Element).ToList();

            Source = source;
            Action = change;
            Range = range;
            StyleProperty = styleProperty;
            _transform = transform;
            Redo = redo;
            Undo = undo;
        }

        /// <summary>
        /// Elements recorded at construction; never updated afterwards.
        /// </summary>
        List<C1TextElement> _oldRangeElements;
        TextTransform _transform;
        /// <summary>
        /// Null until OldElements is first read; the result is then cached.
        /// </summary>
        List<C1TextElement> _oldElements;

        /// <summary>
        /// Gets actual source of event (on any level); the event bubbles from it up to the root.
        /// </summary>
        public C1TextElement Source { get; private set; }
        /// <summary>
        /// Gets type of change.
        /// </summary>
        public TextChangedAction Action { get; private set; }
        /// <summary>
        /// Gets range of elements which was changed.
        /// </summary>
        public C1TextRange Range { get; private set; }

        /// <summary>
        /// Gets style property of style changed.
        /// </summary>
        public StyleProperty StyleProperty { get; private set; }

        internal Action<C1TextPointer> Undo { get; private set; }

        internal Action<C1TextPointer> Redo { get; private set; }

        internal TextTransform TextTransform { get { return _transform; } }

        /// <summary>
        /// Elements in the construction-time record that are no longer in Range.Elements when first
        /// read. The dictionary is only used as a set for fast lookup. The result is fixed at the
        /// first read, so later range edits do not change it.
        /// </summary>
        internal IEnumerable<C1TextElement> OldElements
        {
            get
            {
                if (_oldElements == null)
                {
                    var newElements = new Dictionary<C1TextElement, bool>();
                    foreach (var el in Range.Elements)
                    {
                        newElements[el] = true;
                    }

                    _oldElements = (from el in _oldRangeElements
                                    where !newElements.ContainsKey(el)
                                    select el).ToList();
                }
                return _oldElements;
            }
        }

        /// <summary>
        /// Not cached: the query runs again on each enumeration, so it reflects the range as it is
        /// at that time.
        /// </summary>
        internal IEnumerable<C1TextElement> NewElements
        {
            get
            {
                return (from sym in Range.Symbols
                        where sym is StartTag
                        select (sym as StartTag).Element);
            }
        }

        /// <summary>
        /// Registers a one-shot handler that runs the action on the next TextChanged of the source
        /// element.
        /// </summary>
        internal void OnChanged(Action a)
        {
            // Set to null first so the lambda can refer to itself when it unsubscribes.
            EventHandler<C1TextChangedEventArgs> onChanged = null;
            onChanged = (s, e) =>
            {
                // Unsubscribes before invoking the action, so it runs once, even if the action
                // itself causes another TextChanged.
                Source.TextChanged -= onChanged;

                a();
            };
            Source.TextChanged += onChanged;
        }
    }
}
