/*
 * Keeps text positions valid across structural edits by mapping an element id and offset from
 * before an edit to after it. Each transform records the unique ids and indexes of one edit when
 * built, then rewrites the position passed by reference. The insertBefore flag picks which side a
 * position takes when it falls on an edit boundary.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class ReplaceTransform : TextTransform
    {
        private int _elementId;
        private int _index;
        private List<int> _childrenIds;

        public ReplaceTransform(C1TextElement el, int index, IEnumerable<C1TextElement> els)
        {
            _elementId = el.UniqueId;
            _index = index;
            _childrenIds = els.Select(e => e.UniqueId).ToList();
        }

        /// <summary>
        /// Offsets 3 and 4 in the element, with _index 3, become 4 when insertBefore is true and 3
        /// otherwise; other offsets are kept.
        /// </summary>
        public override void Transform(ref int elementId, ref int offset, bool insertBefore)
        {            
            if (elementId == _elementId)
            {
                offset = (offset == _index || offset == _index + 1) ? insertBefore == true ? _index + 1 : _index : offset;
            }
            else
            {
                // A position inside any replaced child moves to the parent element at the boundary
                // chosen by insertBefore.
                foreach (int id in _childrenIds)
                {
                    if (id == elementId)
                    {
                        elementId = _elementId;
                        offset = insertBefore == true ? _index + 1 : _index;
                        return;
                    }
                }
            }
        }
    }

    internal sealed class SplitTransform : TextTransform
    {
        private int _elementId;
        private int _parentId;
        private int _newElementId;
        private int _index;
        private int _elementIndex;

        public SplitTransform(C1TextElement el, C1TextElement newElement, C1TextElement parent, int index, int elementIndex)
        {
            _elementId = el.UniqueId;
            _newElementId = newElement.UniqueId;
            _parentId = parent.UniqueId;
            _index = index;
            _elementIndex = elementIndex;
        }

        public override void Transform(ref int elementId, ref int offset, bool insertBefore)
        {
            if (elementId == _elementId)
            {
                // Positions at or past the split move into the new element, shifted by _index:
                // with _index 5, offset 7 becomes 2; offset 5 moves only when insertBefore is
                // true.
                if (offset > _index || (offset == _index && insertBefore != false))
                {
                    elementId = _newElementId;
                    offset = offset - _index;
                }
            }
            else
            {
                // The new element takes a slot in the parent, so parent offsets past the split
                // element rise by one.
                if (elementId == _parentId && offset > _elementIndex)
                {
                    offset = offset + 1;
                }
            }
        }
    }

    internal sealed class GroupTransform : TextTransform
    {
        private int _elementId;
        private int _groupId;
        private int _index;
        private int _count;

        public GroupTransform(C1TextElement el, C1TextElement group, int index, int count)
        {
            _elementId = el.UniqueId;
            _groupId = group.UniqueId;
            _index = index;
            _count = count;
        }

        public override void Transform(ref int elementId, ref int offset, bool insertBefore)
        {
            if (elementId != _elementId)
            {
                return;
            }

            int end = _index + _count;
            // With _index 2 and _count 3, insertBefore takes offsets 2 to 4 into the group,
            // otherwise offsets 3 to 5; offset 4 becomes group offset 2.
            if ((insertBefore && offset >= _index && offset < end) || (!insertBefore && offset > _index && offset <= end))
            {
                elementId = _groupId;
                offset = offset - _index;
            }
            else
            {
                // Three children became one, so an offset of 6 or more drops by _count - 1, and 6
                // becomes 4.
                offset = (offset >= _index + _count) ? offset - _count + 1 : offset;
            }
        }
    }

    internal sealed class JoinTransform : TextTransform
    {
        private int _elementId;
        private int _parentId;
        private int _siblingId;
        private int _oldEnd;
        private int _elementIndex;

        public JoinTransform(C1TextElement el, C1TextElement parent, C1TextElement sibling, int oldEnd, int elementIndex)
        {
            _elementId = el.UniqueId;
            _parentId = parent.UniqueId;
            _siblingId = sibling.UniqueId;
            _oldEnd = oldEnd;
            _elementIndex = elementIndex;
        }

        public override void Transform(ref int elementId, ref int offset, bool insertBefore)
        {
            // Sibling positions continue after the element's old content: with _oldEnd 10, sibling
            // offset 3 becomes 13.
            if (elementId == _siblingId)
            {
                elementId = _elementId;
                offset = offset + _oldEnd;
            }
            else
            {
                if (elementId == _parentId)
                {
                    // The parent slot just after the element belonged to the sibling, so it maps
                    // to the element's old end, and later slots drop by one.
                    if (offset == _elementIndex + 1)
                    {
                        elementId = _elementId;
                        offset = _oldEnd;
                    }
                    else
                    {
                        if (offset > _elementIndex + 1)
                        {
                            offset = offset - 1;
                        }
                    }
                }
            }
        }
    }
}
