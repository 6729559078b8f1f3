/*
 * Holds a run's characters and sends each edit of them through Change, which raises the change
 * events around the actual string update. Each edit also records undo and redo actions and a
 * transform so positions follow it. The base element reads, writes and splits the characters
 * through the content overrides.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A piece of text with one style. Positions inside it are character indexes; '\n' in the
    /// text is a line break inside the paragraph.
    /// </summary>
    [ContentProperty("Text")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1Run : C1Inline
    {
        private string _text = string.Empty;

        /// <summary>
        /// Setting it replaces the whole text as one change.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                var old = _text;
                // old is captured before the change so undo can restore it. Undo and redo act on
                // the element the recorded pointer resolves to, and each resets the whole string
                // there.
                Change(TextChangedAction.Replace, new C1TextPointer(this, 0), new C1TextPointer(this, old.Length) { InsertBefore = true },
                    new RunResetTransform(this, value.Length),
                    p => ((C1Run)p.Element).Text = old, p => ((C1Run)p.Element).Text = value,
                    () => _text = value);
            }
        }

        public void Insert(int index, string text)
        {
            // Start and end share the index, so the range before the change is empty. For example,
            // inserting "ab" at 3 into "hello" gives "helablo", and undo removes 2 characters at
            // that offset.
            Change(TextChangedAction.Add, new C1TextPointer(this, index), new C1TextPointer(this, index) { InsertBefore = true },
                new InsertTransform(this, index, text.Length),
                p => p.Element.Remove(p.Offset, text.Length), p => ((C1Run)p.Element).Insert(p.Offset, text),
                () => _text = _text.Insert(index, text));
        }

        /// <summary>
        /// Removes count characters from index.
        /// </summary>
        public override void Remove(int index, int count)
        {
            // The removed characters are copied first so undo can insert them back. Substring
            // throws if index and count run past the text, before any event is raised.
            var removed = _text.Substring(index, count);
            Change(TextChangedAction.Remove, new C1TextPointer(this, index), new C1TextPointer(this, index + count),
                new RunRemoveTransform(this, index, count),
                p => ((C1Run)p.Element).Insert(p.Offset, removed), p => p.Element.Remove(p.Offset, count),
                () => _text = _text.Remove(index, count));
        }

        public override C1TextPointer ContentEnd
        {
            get { return new C1TextPointer(this, _text.Length); }
        }

        internal override int ContentLength { get { return _text.Length; } }

        public override C1TextElement Clone()
        {
            var run = (C1Run)ShallowClone();
            run._text = _text;
            return run;
        }

        internal override object GetContent(int index)
        {
            return _text[index];
        }

        internal override object GetContent(int start, int count)
        {
            return _text.Substring(start, count);
        }

        internal override void SetContent(int index, object content)
        {
            Insert(index, (string)content);
        }

        internal override void MoveContent(C1TextElement target, int offset)
        {
            ((C1Run)target)._text += _text.Substring(offset);
            // Appends the characters from offset on to the target run and keeps the rest here,
            // raising no event. For example, "hello" at 2 keeps "he" and adds "llo" to the target.
            // The target must be a C1Run.
            _text = _text.Substring(0, offset);
        }
    }
}
