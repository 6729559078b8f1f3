/*
 * Static extension methods that edit a rich text document: a tree of C1TextElement nodes addressed
 * by C1TextPointer positions. Delete walks a range, removes whole elements or part of their
 * content, and then merges the list items or paragraphs at the two ends. ReplaceText calls Delete
 * and then InsertText, which finds or creates a run at the caret and writes the text into it. Hard
 * line breaks split the enclosing list item or paragraph through Insert<T>, while soft breaks
 * insert "\n" through ReplaceText. Hyperlinks and lists are built by grouping elements under new
 * wrapper elements and removed by ungrouping them; FindParent, Join and Insert<T> are the shared
 * helpers that walk and split ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    public static class EditExtensions
    {
        /// <summary>
        /// Deletes the range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        public static C1TextPointer Delete(this C1TextRange range)
        {
            // The style is copied before anything is removed, because the element at the start may
            // disappear; it is reused for the empty run added at the end of this method.
            C1TextElementStyle style = new C1TextElementStyle(range.Start.ClosestCaret.Element.Style);
            C1TextPointer position = range.Start;
            // The loop ends when the pointer runs off the tree (null) or passes the range end.
            // Each branch below either breaks, continues, or moves position forward.
            while (position != null && position <= range.End)
            {
                C1TextElement element = position.Element;

                // the element is completely covered by selection and both its content and itself should be removed
                if (position == position.Element.ContentStart && range.End >= element.ContentEnd && !element.IsRoot && (range.Start < element.ContentStart || element is C1Inline))
                {
                    // The pointer is rebuilt as the parent's slot at the element's index before
                    // the element is removed. After removal that same slot holds the next sibling,
                    // so continue examines it without advancing.
                    position = new C1TextPointer(element.Parent, element.Index);
                    element.Remove();

                    // no need to continue removal
                    if (range.End == element.ContentEnd)
                    {
                        // The removed element ended exactly at the range end, so nothing in the
                        // range is left to delete.
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                // handle range's last element
                if (range.End.Element == element)
                {
                    // The range ends inside this element, so only the stretch from the current
                    // offset up to the end offset is removed.
                    element.Remove(position.Offset, range.End.Offset - position.Offset);
                    break;
                }
                else if (element.ContentEnd <= range.End)
                {
                    // clear the entire element
                    element.Remove(position.Offset, element.ContentEnd.Offset - position.Offset);
                    // The rest of this element was inside the range and is now cleared; the
                    // pointer moves one offset on to keep walking.
                    position = position.GetPositionAtOffset(1);
                }
                else
                {
                    // partially clear the element
                    C1TextElement highestElement = range.End.Element;
                    // This climbs from the element holding the range end to the child of the
                    // current element that contains it. Only the children before that child are
                    // removed, so the partly covered child stays and is trimmed on a later pass.
                    // Example: children [a,b,c] at offset 0 with the end inside c gives index 2,
                    // so a and b are removed.
                    while (highestElement.Parent != element)
                    {
                        highestElement = highestElement.Parent;
                    }
                    element.Remove(position.Offset, highestElement.Index - position.Offset);
                    position = position.GetPositionAtOffset(1);
                }
            }

            // After deletion, list items at the two ends are merged if they are distinct siblings.
            // Only if that fails is the same tried for paragraphs.
            if (!Join<C1ListItem>(range.Start, range.End))
            {
                Join<C1Paragraph>(range.Start, range.End);
            }

            C1TextPointer pos = range.Start.ClosestCaret;
            // If the caret now sits in a block with no children, a run with the saved style is
            // added so that later typing has a run to go into.
            if (pos.Element is C1Block && pos.Element.IsLeaf)
            {
                C1Run newRun = new C1Run() { Style = style };
                pos.Element.Children.Add(newRun);
                // The block was a leaf, so the new run is its only child.
                return pos.Element.Children[0].ContentStart;
            }
            return range.Start;
        }

        /// <summary>
        /// Inserts the hard line break.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        public static C1TextPointer InsertHardLineBreak(this C1TextPointer position)
        {
            // assure that we start splitting and searching from nearest block
            // e.g. if position is located in the middle of a run element we make sure that we split parents of that run and not the run itself
            position = new C1TextPointer(position) { InsertBefore = true };

            // block is list item, as per spec need to split this list item
            C1TextElement listItem = FindParent<C1ListItem>(position);
            if (listItem != null)
            {
                // unless this list item is empty
                if (listItem.HasContent)
                {
                    // Insert splits ancestors up to the list item and returns the part after the
                    // caret. If that part has no children, it gets a paragraph with an empty run
                    // so it can hold a caret.
                    C1ListItem item = Insert<C1ListItem>(position);
                    if (item.IsLeaf)
                    {
                        item.Children.Add(new C1Paragraph() { new C1Run() });
                    }
                }
                else
                {
                    // Pressing break in an empty list item takes that item out of the list instead
                    // of adding another item.
                    listItem.ContentRange.UndoList();
                }
            }
            else
            {
                // insert paragraph

                C1Paragraph newParagraph = Insert<C1Paragraph>(position);
                if (newParagraph.IsLeaf)
                {
                    newParagraph.Children.Add(new C1Run());
                }
            }

            // The returned pointer is the adjusted copy with InsertBefore set, not the caller's
            // original pointer.
            return position;
        }

        /// <summary>
        /// Inserts the soft line break.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        public static C1TextPointer InsertSoftLineBreak(this C1TextPointer position)
        {
            C1TextPointer start = position;
            // The last ancestor from GetParents that is a block or the document decides whether
            // the caret is at block end.
            C1TextElement block = start.Element.GetParents().LastOrDefault(e => e is C1Block || e is C1Document);
            // At the end of a block, the parents are split first so the caret after the break gets
            // an element of its own after the existing content.
            if (block != null && block.ContentEnd.DistanceTo(start) == 0)
            {
                // if we are at block end split parent elements
                C1TextPointer p = start.Element.Split(start.Offset, true);
                // The element just after the split boundary becomes the caret target, so the caret
                // after the break lands in the new element after the existing content.
                C1TextElement element = p.Element.Children[p.Offset];
                start = element.ContentStart;

                // The newline still goes in at the original position, so it precedes the split-off
                // element; the result of this call is ignored here.
                ReplaceText(new C1TextRange(position, position), "\n", null);
            }
            else
            {
                // Mid-block, the caret after the break is simply the end of the inserted "\n".
                start = ReplaceText(new C1TextRange(position, position), "\n", null).End;
            }
            return start;
        }

        /// <summary>
        /// Replaces the text.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="text">The text.</param>
        /// <param name="styledRun">The styled run.</param>
        /// <returns></returns>
        public static C1TextRange ReplaceText(this C1TextRange range, string text, C1Run styledRun)
        {
            if (!range.IsEmpty)
            {
                // lastInlinePos marks an inline whose start the range begins at. If the range
                // covers that inline to its end, the replacement text takes the inline's
                // formatting.
                C1TextPointer lastInlinePos = null;
                
                if (range.Start == range.Start.Element.ContentStart)
                {
                    lastInlinePos = range.Start;
                }
                else if (range.Start == range.Start.Element.ContentEnd)
                {
                    // When the start is at an element's content end, the next caret position
                    // forward stands for the inline being replaced.
                    lastInlinePos = range.Start.Enumerate(LogicalDirection.Forward).FirstOrDefault(p => p.IsCaretPosition);
                }

                if (lastInlinePos != null && range.End >= lastInlinePos.Element.ContentEnd)
                {
                    // This overrides any styledRun passed by the caller. A run is shallow-cloned;
                    // any other inline only lends a copy of its style to a new run.
                    styledRun = (lastInlinePos.Element is C1Run ? (C1Run)lastInlinePos.Element.ShallowClone() : new C1Run() { Style = new C1TextElementStyle(lastInlinePos.Element.Style) });
                }

                Delete(range);
            }
            // The text is inserted at range.Start after deletion, with newlines normalized by
            // TextHelper first.
            return InsertText(range.Start, TextHelper.NormalizeNewlines(text), styledRun);
        }

        /// <summary>
        /// Insert inline into documment on text pointer position. Split current inline if needed
        /// </summary>
        /// <param name="position">Text pointer position should be inside an inline or paragraph.</param>
        /// <param name="inline">The inline to insert.</param>
        public static C1TextPointer InsertInline(this C1TextPointer position, C1Inline inline)
        {
            // move forward to the deepest element
            position = position.Closest(p => p.Element.Children.Count == 0, (p1, p2) => p1.DistanceTo(p2));
            // The inline at the caret is split so the new inline goes between its two halves; a
            // root inline is not split.
            if (position.Element is C1Inline && !position.Element.IsRoot)
            {
                position = position.Element.Split(position.Offset);
            }
            position.Element.Children.Insert(position.Offset, inline);
            return position;
        }

        public static void MakeHyperlink(this C1TextRange range, Uri uri)
        {
            // Existing links in the range are removed first, so the new link does not nest inside
            // an old one.
            range.RemoveHyperlinks();
            range.TrimRuns();

            // Leaf inlines are grouped by parent, and each group is wrapped in one hyperlink.
            // Example: leaves at indices 2 and 4 give count 3, so the sibling at index 3 is
            // wrapped too.
            foreach (var g in range.Elements.Where(el => el.IsLeaf && el is C1Inline).GroupBy(el => el.Parent))
            {
                C1Hyperlink hl = new C1Hyperlink() { NavigateUri = uri, Foreground = new SolidColorBrush(Colors.Blue), TextDecorations = C1TextDecorations.Underline };
                C1TextElement first = g.First();
                // Inlines of a span that an earlier link took in are linked already.
                if (first.GetParents().Any(p => p is C1Hyperlink))
                {
                    continue;
                }
                first.Parent.Group(hl, first.Index, g.Last().Index - first.Index + 1);
            }
        }

        public static void RemoveHyperlinks(this C1TextRange range)
        {
            List<C1TextElement> hls = new List<C1TextElement>();
            foreach (C1TextElement el in range.Elements)
            {
                // The lookup takes the first hyperlink among the element's ancestors followed by
                // the element itself.
                C1TextElement hl = el.GetParents().Concat(new C1TextElement[] { el }).FirstOrDefault(p => p is C1Hyperlink);
                // Duplicates are checked only against the last entry added. This collapses runs of
                // consecutive elements that share one link into a single entry.
                if (hl != null && hl != hls.LastOrDefault())
                {
                    hls.Add(hl);
                }
            }
            if (hls.Count > 0)
            {
                // Each collected link is ungrouped, dissolving the hyperlink wrapper.
                hls.ForEach(h => h.UnGroup());
            }
        }

        /// <summary>
        /// Insert specified text into documment
        /// </summary>
        /// <param name="position">Text pointer position should be inside an inline.</param>
        /// <param name="text">Text</param>
        /// <param name="styledRun">
        /// Styled run
        /// </param>
        /// <returns></returns>
        private static C1TextRange InsertText(C1TextPointer position, string text, C1Run styledRun)
        {
            position = position.ClosestCaret;
            
            if (!(position.Element is C1Run))
            {
                // When the caret is not in a run, the nearest run looking backward is reused if it
                // ends after the last caret position behind the caret. Otherwise a new run is
                // created at the caret.
                C1TextElement run = position.Element.Enumerate(LogicalDirection.Backward).FirstOrDefault(el => el is C1Run);
                C1TextPointer lastRowBreak = position.EnumerateCarets(LogicalDirection.Backward).FirstOrDefault();
                if (run != null && (lastRowBreak == null || run.ContentEnd > lastRowBreak))
                {
                    position = run.ContentEnd;
                }
                else
                {
                    if (position.Element.Parent != null && !position.Element.IsValidChild(typeof(C1Run)))
                    {
                        // An element that cannot hold the run (an inline UI container) is split
                        // first so the new run sits at a child boundary beside it; an empty
                        // paragraph takes the run itself.
                        position = position.Element.Split(position.Offset);
                    }

                    C1Run cont;
                    // With no styled run given, a new run copies the style of a preceding run that
                    // is a direct child of the target element.
                    if (styledRun == null && run != null && run.Parent == position.Element)
                    {
                        cont = run.CreateNewElement() as C1Run;
                        cont.Style = new C1TextElementStyle(run.Style);
                    }
                    else
                    {
                        cont = styledRun ?? new C1Run();
                    }
                    position.Element.Children.Insert(position.Offset, cont);
                    position = cont.ContentStart;
                }
            }

            C1Run newRun = position.Element as C1Run;
            // A supplied styled run replaces the run at the caret, so the inserted text carries
            // its formatting.
            if (styledRun != null && newRun != styledRun)
            {
                if (!newRun.ContentRange.IsEmpty)
                {
                    // A non-empty run is split at the caret first, so that the run replaced below
                    // is a piece without the existing text rather than the whole run.
                    position = position == position.Element.ContentStart ? position.Split(true).GetPositionAtOffset(-1) : position.Split().GetPositionAtOffset(-1).Split(true).GetPositionAtOffset(1);
                    newRun = position.Element as C1Run;
                }
                newRun.Parent.Children[newRun.Index] = styledRun;
                newRun = styledRun;
                position = newRun.ContentStart;
            }
            newRun.Insert(position.Offset, text);
            // The result spans exactly the inserted characters. For example, "ab" inserted at
            // offset 3 gives the range 3 to 5.
            return new C1TextRange(position, position.GetPositionAtOffset(text.Length));
        }

        /// <summary>
        /// Removes list wrapper for specified range.
        /// </summary>
        /// <param name="range">The range.</param>
        public static void UndoList(this C1TextRange range)
        {
            // A range that is not inside a list is left unchanged.
            C1List list = range.List;
            if (list == null)
            {
                return;
            }
            UndoList(range, list);
        }

        public static void MakeList(this C1TextRange range, TextMarkerStyle style)
        {
            C1List l = range.MakeList();
            if (l != null)
            {
                // MarkerStyle is set only when a list was actually created, that is, when the
                // range had blocks.
                l.MarkerStyle = style;
            }
        }

        public static C1List MakeList(this C1TextRange range)
        {
            C1List newList = range.List;
            if (newList != null)
            {
                // A range already inside a list is taken out of it first, so the new list is not
                // nested in the old one.
                range.UndoList();
            }

            List<C1List> lists = range.Blocks.Where(el => el is C1List).Cast<C1List>().ToList();
            // Lists found among the range's blocks are undone too, leaving plain blocks to
            // regroup.
            lists.ForEach(l => UndoList(range, l));

            newList = null;

            List<C1Block> blocks = range.Blocks.ToList();
            if (blocks.Count > 0)
            {
                // The blocks from the first to the last index are wrapped in one new list, for
                // example indices 1 to 3 give count 3. Each block is then wrapped in its own list
                // item inside that list.
                int firstIndex = blocks.First().Index;
                int count = blocks.Last().Index - blocks.First().Index + 1;
                newList = new C1List();
                blocks.First().Parent.Group(newList, firstIndex, count);
                blocks.ForEach(b => b.Parent.Group(new C1ListItem(), b.Index, 1));

            }
            return newList;
        }

        internal static void RemoveBreaks(this C1TextRange range)
        {
            // The element list is snapshotted with ToList because ungrouping changes the tree
            // while the loop runs.
            foreach (C1TextElement el in range.Elements.ToList())
            {
                C1Run run = el as C1Run;
                if (run != null)
                {
                    run.Text = new string(run.Text.ToCharArray().Where(c => c != '\n').ToArray());
                }
                else if (el is C1Block)
                {
                    // Ungrouping a block lifts its children into the parent, which removes the
                    // paragraph break it formed.
                    el.UnGroup();
                }
            }
        }

        private static void UndoList(C1TextRange range, C1List list)
        {
            if (list == null)
            {
                return;
            }

            // Only the list's children that overlap the range are taken out; the other items stay
            // in the list.
            List<C1TextElement> contentList = list.Children.Where(el => el.ContentRange.Intersects(range)).ToList();

            foreach (C1TextElement el in contentList)
            {
                // we have content to remove from this list

                el.Parent.Split(el.Index);
                // The two splits isolate the element in a list piece of its own, which UnGroup
                // then dissolves into the surrounding content.
                el.Parent.Split(1);
                el.Parent.UnGroup();

                // Leading and trailing inlines of an item are wrapped in paragraphs before the
                // item is ungrouped, so no loose inline lands directly among blocks. Example:
                // children [run, paragraph, run] become three paragraphs.
                if (el is C1ListItem)
                {
                    el.Group(new C1Paragraph(), 0, el.Children.TakeWhile(c => c is C1Inline).Count());
                    int count = el.Children.Reverse().TakeWhile(c => c is C1Inline).Count();
                    el.Group(new C1Paragraph(), el.Children.Count - count, count);
                    el.UnGroup();
                }
            }
        }

        private static T Insert<T>(C1TextPointer position) where T : C1TextElement, new()
        {
            // move up to top element
            while (!(position.Element is T) && !position.Element.IsRoot)
            {
                // Splitting climbs up one ancestor per step until it reaches a T or the root.
                position = position.Element.Split(position.Offset, true);
            }

            T block = null;
            if (position.Element is T)
            {
                // insert it in the middle of existing block
                position = position.Element.Split(position.Offset, true);
                // After the split, the child at the pointer's offset is the second half, which is
                // the new T returned to the caller.
                block = position.Element.Children[position.Offset] as T;
            }
            else
            {
                // When no ancestor is a T, a new T is created and the inline siblings that follow
                // the pointer are moved into it.
                block = new T();

                while (position.Offset < position.Element.Children.Count && position.Element.Children[position.Offset] is C1Inline)
                {
                    C1TextElement inline = position.Element.Children[position.Offset];
                    position.Element.Children.RemoveAt(position.Offset);
                    block.Children.Add(inline);
                }
                position.Element.Children.Insert(position.Offset, block);
            }
            return block;
        }

        private static bool Join<T>(C1TextPointer pos1, C1TextPointer pos2)
        {
            C1TextElement block1 = FindParent<T>(pos1);
            C1TextElement block2 = FindParent<T>(pos2);
            
            // Blocks are merged only when they are distinct siblings; otherwise false tells Delete
            // to try the next block type.
            if (block1 != null && block2 != null && block1 != block2 && block1.Parent == block2.Parent)
            {
                // block2 is detached first, and its children are then appended to block1 in order.
                block2.Parent.Remove(block2.Index, 1);
                foreach (C1TextElement el in block2.Children)
                {
                    block1.Children.Add(el);
                }
                return true;
            }
            return false;
        }

        private static C1TextElement FindParent<T>(C1TextPointer position)
        {
            C1TextElement element = position.Element;
            // The search starts with the pointer's own element and returns null when no ancestor
            // is a T.
            while (element != null && !(element is T))
            {
                element = element.Parent;
            }
            return element;
        }
    }
}
