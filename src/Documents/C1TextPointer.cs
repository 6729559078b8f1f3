using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A position in the symbol stream of a document: characters of runs, hosted objects, and a
    /// start and an end tag for each element. (Element, Offset) is a character index in a run and
    /// a child index in a container. A pointer follows later edits: on each read it applies the
    /// transforms recorded since it was made, from its generation on.
    /// </summary>
    public class C1TextPointer : IComparable<C1TextPointer>
    {
        private C1TextElement _element;
        private int _offset;
        private TextGeneration _generation;

        public C1TextPointer(C1TextElement element, int offset)
            : this(element, offset, LogicalDirection.Forward)
        {
        }

        public C1TextPointer(C1TextElement element, int offset, LogicalDirection direction)
        {
            _element = element;
            _offset = offset;
            _generation = element.LastGeneration;
            LogicalDirection = direction;
        }

        public C1TextPointer(C1TextPointer other)
            : this(other.Element, other.Offset, other.LogicalDirection)
        {
            InsertBefore = other.InsertBefore;
        }

        public C1TextElement Element { get { Sync(); return _element; } }
        public int Offset { get { Sync(); return _offset; } }

        /// <summary>
        /// The side a caret at a line boundary belongs to.
        /// </summary>
        public LogicalDirection LogicalDirection { get; private set; }

        /// <summary>
        /// When set, content inserted exactly here goes before the pointer, and a split here takes
        /// the pointer into the new piece.
        /// </summary>
        public bool InsertBefore { get; set; }

        void Sync()
        {
            if (_generation.Transform == null)
                return;
            int id = _element.UniqueId;
            for (; _generation.Transform != null; _generation = _generation.Transform.Next)
                _generation.Transform.Transform(ref id, ref _offset, InsertBefore);
            if (id != _element.UniqueId)
                _element = _generation.Root.FindUniqueId(id);
        }

        #region Symbols

        public object Symbol { get { return GetSymbol(LogicalDirection.Forward); } }
        public object PreviousSymbol { get { return GetSymbol(LogicalDirection.Backward); } }

        /// <summary>
        /// A char, a hosted object, or a StartTag or EndTag.
        /// </summary>
        public object GetSymbol(LogicalDirection direction)
        {
            return SymbolAt(Element, Offset, direction == LogicalDirection.Forward);
        }

        static object SymbolAt(C1TextElement element, int offset, bool forward)
        {
            if (forward)
                return offset < element.ContentLength ? element.GetContent(offset) : new EndTag(element);
            if (offset == 0)
                return new StartTag(element);
            var symbol = element.GetContent(offset - 1);
            var start = symbol as StartTag;
            return start != null ? new EndTag(start.Element) : symbol;
        }

        /// <summary>
        /// Crosses symbol: into a child at its tag, out to the parent at the element's own tag,
        /// and to null past the root.
        /// </summary>
        static void Move(ref C1TextElement element, ref int offset, object symbol, bool forward)
        {
            var tag = symbol as Tag;
            if (tag == null)
            {
                offset += forward ? 1 : -1;
            }
            else if (tag.Element != element)
            {
                element = tag.Element;
                offset = forward ? 0 : element.ContentLength;
            }
            else
            {
                offset = element.IsRoot ? 0 : element.Index + (forward ? 1 : 0);
                element = element.Parent;
            }
        }

        static bool Counts(object symbol, Func<Tag, bool> skipTag)
        {
            return skipTag == null || !(symbol is Tag) || !skipTag((Tag)symbol);
        }

        #endregion

        #region Navigation

        public C1TextPointer GetPositionAtOffset(int offset)
        {
            return GetPositionAtOffset(offset, null);
        }

        /// <summary>
        /// Moves over offset symbols (backward when negative) that count: characters, objects and
        /// the tags for which skipTag is false. Skipped tags after the last one counted are crossed
        /// too, up to the next counted symbol or the root's edge, so an offset of a range's text
        /// lands just before its character. Null past either end of the root.
        /// </summary>
        public C1TextPointer GetPositionAtOffset(int offset, Func<Tag, bool> skipTag)
        {
            var element = Element;
            int position = Offset;
            bool forward = offset >= 0;
            for (int n = Math.Abs(offset); ; )
            {
                var symbol = SymbolAt(element, position, forward);
                bool counts = Counts(symbol, skipTag);
                if (n == 0 && (counts || element.IsRoot && symbol is Tag && ((Tag)symbol).Element == element))
                    return new C1TextPointer(element, position);
                if (!(symbol is Tag) && n > 0)
                {
                    // Characters always count: a run's text is crossed in one step.
                    int step = Math.Min(n, forward ? element.ContentLength - position : position);
                    position += forward ? step : -step;
                    n -= step;
                    continue;
                }
                Move(ref element, ref position, symbol, forward);
                if (element == null)
                    return null;
                if (counts)
                    n--;
            }
        }

        public int GetOffsetToPosition(C1TextPointer position)
        {
            return GetOffsetToPosition(position, null);
        }

        /// <summary>
        /// The number of counted symbols to position, negative when it lies before.
        /// </summary>
        public int GetOffsetToPosition(C1TextPointer position, Func<Tag, bool> skipTag)
        {
            bool forward = this <= position;
            var from = forward ? this : position;
            var to = forward ? position : this;
            var element = from.Element;
            var end = to.Element;
            int offset = from.Offset, endOffset = to.Offset, count = 0;
            while (element != end || offset != endOffset)
            {
                var symbol = SymbolAt(element, offset, true);
                if (!(symbol is Tag))
                {
                    // Characters always count: a run's text is crossed in one step.
                    int stop = element == end ? endOffset : element.ContentLength;
                    count += stop - offset;
                    offset = stop;
                    continue;
                }
                Move(ref element, ref offset, symbol, true);
                if (Counts(symbol, skipTag))
                    count++;
            }
            return forward ? count : -count;
        }

        /// <summary>
        /// The number of characters and objects between the two, whatever tags lie between.
        /// </summary>
        public int DistanceTo(C1TextPointer position)
        {
            return Math.Abs(GetOffsetToPosition(position, tag => true));
        }

        /// <summary>
        /// The positions one symbol apart, without this one, up to the root's edge.
        /// </summary>
        public IEnumerable<C1TextPointer> Enumerate(LogicalDirection direction)
        {
            int step = direction == LogicalDirection.Forward ? 1 : -1;
            for (var p = GetPositionAtOffset(step); p != null; p = p.GetPositionAtOffset(step))
                yield return p;
        }

        /// <summary>
        /// The caret stops in the direction: caret positions with content or a block tag between
        /// them and the previous stop. Positions apart only by inline tags look the same.
        /// </summary>
        public IEnumerable<C1TextPointer> EnumerateCarets(LogicalDirection direction)
        {
            bool moved = false;
            for (var p = this; ; )
            {
                var symbol = p.GetSymbol(direction);
                p = p.GetPositionAtOffset(direction == LogicalDirection.Forward ? 1 : -1);
                if (p == null)
                    yield break;
                var tag = symbol as Tag;
                moved |= tag == null || tag.Element is C1Block;
                if (moved && p.IsCaretPosition)
                {
                    moved = false;
                    yield return p;
                }
            }
        }

        /// <summary>
        /// This position if it matches, else the nearest match on either side by distance; a tie
        /// goes forward.
        /// </summary>
        public C1TextPointer Closest(Func<C1TextPointer, bool> predicate, Func<C1TextPointer, C1TextPointer, int> distance)
        {
            if (predicate(this))
                return this;
            var forward = Enumerate(LogicalDirection.Forward).FirstOrDefault(predicate);
            var backward = Enumerate(LogicalDirection.Backward).FirstOrDefault(predicate);
            if (forward == null || backward == null)
                return forward ?? backward;
            return distance(this, forward) <= distance(this, backward) ? forward : backward;
        }

        /// <summary>
        /// Positions inside leaves: runs, hosted objects and empty blocks.
        /// </summary>
        public bool IsCaretPosition { get { return Element.IsLeaf; } }

        /// <summary>
        /// The nearest caret position by the characters of Text between, line breaks included, so
        /// a position at a block's end stays in that block and one between blocks goes forward.
        /// </summary>
        public C1TextPointer ClosestCaret
        {
            get { return Closest(p => p.IsCaretPosition, (a, b) => Math.Abs(a.GetOffsetToPosition(b, C1TextRange.TextTagFilter))); }
        }

        /// <summary>
        /// True before a character that is not whitespace when the symbol before it, past inline
        /// tags, is whitespace, an object, a block tag or the document start.
        /// </summary>
        public bool IsWordStart
        {
            get
            {
                var next = Symbol;
                if (!(next is char) || char.IsWhiteSpace((char)next))
                    return false;
                var element = Element;
                int offset = Offset;
                while (element != null)
                {
                    var symbol = SymbolAt(element, offset, false);
                    var tag = symbol as Tag;
                    if (tag == null)
                        return !(symbol is char) || char.IsWhiteSpace((char)symbol);
                    if (tag.Element is C1Block)
                        return true;
                    Move(ref element, ref offset, symbol, false);
                }
                return true;
            }
        }

        public C1TextPointer Split(bool splitEdges = false)
        {
            return Element.Split(Offset, splitEdges);
        }

        #endregion

        #region Comparison

        /// <summary>
        /// Document order: the child indexes from the root down, then the offset.
        /// </summary>
        public int CompareTo(C1TextPointer other)
        {
            if (Element == other.Element)
                return Offset.CompareTo(other.Offset);
            var a = Path();
            var b = other.Path();
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        List<int> Path()
        {
            var path = new List<int> { Offset };
            for (var el = Element; el.Parent != null; el = el.Parent)
                path.Insert(0, el.Index);
            return path;
        }

        public static bool operator <(C1TextPointer a, C1TextPointer b) { return a.CompareTo(b) < 0; }
        public static bool operator >(C1TextPointer a, C1TextPointer b) { return a.CompareTo(b) > 0; }
        public static bool operator <=(C1TextPointer a, C1TextPointer b) { return a.CompareTo(b) <= 0; }
        public static bool operator >=(C1TextPointer a, C1TextPointer b) { return a.CompareTo(b) >= 0; }

        /// <summary>
        /// Equal when element and offset are; direction and InsertBefore do not count.
        /// </summary>
        public static bool operator ==(C1TextPointer a, C1TextPointer b)
        {
            return ReferenceEquals(a, b) || (object)a != null && (object)b != null && a.Element == b.Element && a.Offset == b.Offset;
        }

        public static bool operator !=(C1TextPointer a, C1TextPointer b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj as C1TextPointer;
        }

        public override int GetHashCode()
        {
            return Element.GetHashCode() ^ Offset;
        }

        #endregion
    }
}
