/*
 * Describes one document edit as a rule that maps a position, given as an element id and an
 * offset, from before the edit to after it. A transform is hung on a TextGeneration, and Next
 * points to the generation the edit produced. The subclasses cover insertion, removing text from a
 * run, removing child elements, resetting a run, and ungrouping an element into its parent.
 * insertBefore picks which side of an insertion point a position lands on. InsertTransform also
 * folds in the insertions that follow it when it is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using C1.Silverlight.RichTextBox.Documents;
using System.Xml;

namespace C1.Silverlight.RichTextBox.Documents {
  internal abstract class TextTransform {
    public TextGeneration Next;
    /// <remarks><c>true</c> once no further following transform can be merged into this one, otherwise <c>false</c>.</remarks>
    protected bool Merged;
    /// <summary>
    /// Updates elementId and offset in place; a position whose element the edit did not touch is
    /// left unchanged.
    /// </summary>
    public abstract void Transform(ref int elementId, ref int offset, bool insertBefore);
  }

  internal sealed class InsertTransform : TextTransform {
    int _elementId;
    int _index;
    int _count;

    public InsertTransform(C1TextElement el, int index, int count) {
      this._elementId = el.UniqueId;
      this._index = index;
      this._count = count;
    }

    public override void Transform(ref int elementId, ref int offset, bool insertBefore) {
      // apply to the following
      while (!Merged && Next.Transform != null) {
        var next = Next.Transform as InsertTransform;
        // A following insert into the same element that starts inside or right after this one is
        // absorbed. Example: 3 at index 5, then 2 at index 8, gives 5 items at index 5, and Next
        // skips to the merged transform's Next.
        if (next != null && next._elementId == _elementId && next._index >= _index && next._index <= _index + _count) {
          // merge with the next
          _count += next._count;
          Next = next.Next;
        } else {
          Merged = true;
        }
      }

      if (elementId == _elementId) {
        // With index 5 and count 3, offset 5 becomes 8 when insertBefore is set and stays 5
        // otherwise; offset 7 becomes 10 either way.
        offset = insertBefore ? offset + (offset >= _index ? _count : 0) : offset + (offset > _index ? _count : 0);
      }
    }
  }

  internal sealed class RunRemoveTransform : TextTransform {
    int _elementId;
    int _index;
    int _count;

    public RunRemoveTransform(C1TextElement el, int index, int count) {
      this._elementId = el.UniqueId;
      this._index = index;
      this._count = count;
    }

    public override void Transform(ref int elementId, ref int offset, bool insertBefore) {
      if (elementId == _elementId) {
        // The removed span is [index, index + count). With index 4 and count 3, offset 2 stays 2,
        // offset 5 becomes 4 and offset 9 becomes 6.
        offset -= Math.Max(Math.Min(offset - _index, _count), 0);
      }
    }
  }

  internal sealed class RemoveTransform : TextTransform {
    int _elementId;
    int _index;
    int _count;
    List<int> _childrenIds;

    public RemoveTransform(C1TextElement el, int index, int count, IEnumerable<C1TextElement> removedEls) {
      this._elementId = el.UniqueId;
      this._index = index;
      this._count = count;
      // A position in a removed element, or anywhere inside it, moves to the removal point.
      this._childrenIds = removedEls.SelectMany(Ids).ToList();
    }

    static IEnumerable<int> Ids(C1TextElement el) {
      // Collects the element's id and, recursively, the ids of all its descendants.
      return new[] { el.UniqueId }.Concat(el.SelectMany(Ids));
    }

    public override void Transform(ref int elementId, ref int offset, bool insertBefore) {
      if (elementId == _elementId) {
        // changed element itself:
        // 1. adjust offset
        offset -= Math.Max(Math.Min(offset - _index, _count), 0);
        return;
      } 

      // A linear search over every removed id; a match moves the position to the removal point in
      // the parent element.
      foreach (int childId in _childrenIds) {
        // changed element's child:
        // 2. replace with the changed element
        if (childId == elementId) {
          elementId = _elementId;
          offset = _index;
          return;
        }
      }
    }
  }

  internal sealed class RunResetTransform : TextTransform {
    int _elementId;
    int _count;

    public RunResetTransform(C1TextElement el, int count) {
      this._elementId = el.UniqueId;
      this._count = count;
    }

    public override void Transform(ref int elementId, ref int offset, bool insertBefore) {
      if (elementId == _elementId) {
        // The run's whole content is replaced, so a position moves to the new end when
        // insertBefore is set and to 0 otherwise.
        offset = insertBefore ? _count : 0;
      }
    }
  }

  internal sealed class UngroupTransform : TextTransform {
    int _elementId;
    int _parentId;
    int _index;
    int _count;

    public UngroupTransform(C1TextElement el, C1TextElement parent, int index, int count) {
      this._elementId = el.UniqueId;
      this._parentId = parent.UniqueId;
      this._index = index;
      this._count = count;
    }

    public override void Transform(ref int elementId, ref int offset, bool insertBefore) {
      if (elementId == _elementId) {
        // 1. adjust element id
        elementId = _parentId;
        // A position inside the ungrouped element moves into the parent, shifted by the element's
        // index there.
        offset += _index;
      } else if (elementId == _parentId) {
        // 2. adjust offset for the input parent
        offset = (offset > _index ? offset + _count - 1 : offset);
      }
    }
  }
}
