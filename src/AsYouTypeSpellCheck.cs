/*
 * Keeps error underlines on misspelled words of a rich text box up to date while the user types.
 * The constructor adds a style override that draws every range in _errors with the error-underline
 * decoration. It then subscribes to text, selection, document and dictionary change events and
 * checks the whole document. A text edit rechecks the changed range, widened to whole words. The
 * word around an empty caret is left unmarked and is only checked once the selection moves off it.
 * A click on an underlined range shows the checker's suggestion menu, and picking a suggestion
 * replaces that range's text. Detach removes the override and all of these handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using C1.Silverlight.RichTextBox.Documents;


namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// One instance serves one rich text box and holds event subscriptions on both the box and the
    /// checker, so Detach has to be called before the instance is dropped.
    /// </summary>
    internal class AsYouTypeSpellCheck
    {
        private ISpellChecker _spellChecker;
        private C1RichTextBox _rtb;
        private C1MouseHelper _mouseHelper;
        /// <summary>
        /// Misspelled ranges kept in position order; any range added here is drawn with the error
        /// underline.
        /// </summary>
        private SeparateRangeStyleOverride _errors;
        /// <summary>
        /// Word around the caret after the last edit, left unmarked until the selection leaves it;
        /// null when no word is pending.
        /// </summary>
        private C1TextRange _editWord;
        /// <summary>
        /// Makes the first check that runs while the checker is enabled cover the whole document,
        /// whatever range is passed in.
        /// </summary>
        private bool _firstSpellCheck = true;

        public AsYouTypeSpellCheck(C1RichTextBox rtb, ISpellChecker spellChecker)
        {
            _rtb = rtb;
            _spellChecker = spellChecker;
                        
            _errors = new SeparateRangeStyleOverride(new C1TextElementStyle { { C1TextElement.TextDecorationsProperty, C1TextDecorations.ErrorUnderline } });
            _rtb.StyleOverrides.Add(_errors);

            _rtb.TextChanged += OnTextChanged;
            _rtb.SelectionChanged += OnSelectionChanged;
            _rtb.DocumentChanged += OnDocumentChanged;
            // In windowless mode the suggestion menu is opened through C1MouseHelper's
            // ContextMenuInvoked; otherwise it opens on the box's ElementMouseLeftButtonDown.
            if (Application.Current.Host.Settings.Windowless)
            {
                _mouseHelper = new C1MouseHelper(_rtb);
                _mouseHelper.ContextMenuInvoked += ShowContextMenu;
            }
            else
            {
                _rtb.ElementMouseLeftButtonDown += ShowContextMenu;
            }

            SpellCheck(_rtb.Document.ContentRange, null);
            _spellChecker.DictionaryChanged += DictionaryChanged;
        }

        private void DictionaryChanged(object sender, EventArgs e)
        {
            SpellCheck(_rtb.Document.ContentRange, null);
        }

        public void Detach()
        {
            _rtb.StyleOverrides.Remove(_errors);
            if (_mouseHelper != null)
            {
                _mouseHelper.ContextMenuInvoked -= ShowContextMenu;
            }
            _rtb.ElementMouseLeftButtonDown -= ShowContextMenu;
            _rtb.TextChanged -= OnTextChanged;
            _rtb.SelectionChanged -= OnSelectionChanged;
            _rtb.DocumentChanged -= OnDocumentChanged;
            _spellChecker.DictionaryChanged -= DictionaryChanged;
        }

        public ISpellChecker SpellChecker
        {
            get { return _spellChecker; }
        }
        private void OnDocumentChanged(object sender, EventArgs e)
        {
            // Ranges from the previous document no longer point into the current one, so they are
            // dropped before the full recheck.
            _errors.Clear();
            SpellCheck(_rtb.Document.ContentRange, null);
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // Queued on the dispatcher, so it runs after the current event handling has finished.
            _rtb.Dispatcher.BeginInvoke(() => {
                // A stored word whose root differs from the current document root belongs to a
                // replaced document, so it is discarded without being checked.
                if (_editWord != null && _editWord.Start.Element.Root != _rtb.Document.Root)
                    _editWord = null;
                // The pending word is checked once the caret leaves it or a non-empty selection is
                // made, and it is then cleared so it is checked only once.
                if (_editWord != null && (!_rtb.Selection.IsEmpty || !_rtb.Selection.Intersects(_editWord)))
                {
                    SpellCheck(_editWord, null);
                    _editWord = null;
                }
            });
        }

        private void OnTextChanged(object sender, C1TextChangedEventArgs e)
        {
            // Style-only changes leave the text as it was, so no recheck is needed.
            if (e.Action != TextChangedAction.StyleChange)
            {
                // With a bare caret, the surrounding word is stored and skipped in this check, so
                // the word still being typed is not underlined.
                _editWord = _rtb.Selection.IsEmpty ? ExpandToWords(_rtb.Selection) : null;
                SpellCheck(e.Range, _editWord);
            }
        }

        /// <summary>
        /// Drops the error ranges inside range, widened to whole words, and adds fresh ones from
        /// the checker; a result that matches ignoreWord exactly at both ends is skipped.
        /// </summary>
        private void SpellCheck(C1TextRange range, C1TextRange ignoreWord)
        {
            // When disabled, existing marks stay and _firstSpellCheck stays true, so the first
            // enabled check covers the whole document.
            if (!_spellChecker.Enabled)
            {
                return;
            }
            if (_firstSpellCheck)
            {
                range = _rtb.Document.ContentRange;
                _firstSpellCheck = false;
            }
            else
            {
                // An edit inside a word gives a range over only part of it; widening lets the
                // checker see the full word.
                range = ExpandToWords(range);
            }
            _errors.Remove(range);
            // CheckText returns offsets into range.Text, which are mapped back by counting text
            // positions from range.Start; an error at Start 6 and Length 4 becomes range.Start
            // plus 6 through that point plus 4.
            foreach (var charRange in _spellChecker.CheckText(range.Text))
            {
                var start = range.Start.GetPositionAtOffset(charRange.Start, C1TextRange.TextTagFilter);
                var end = start.GetPositionAtOffset(charRange.Length, C1TextRange.TextTagFilter);
                // The ignored word is skipped only when both ends are at distance zero from its
                // ends; a longer or shorter match is still marked.
                if (ignoreWord == null || start.DistanceTo(ignoreWord.Start) != 0 || end.DistanceTo(ignoreWord.End) != 0)
                {
                    _errors.Add(new C1TextRange(start, end));
                }
            }
        }

        /// <summary>
        /// Moves the start back to just after the nearest whitespace character or block tag, and
        /// the end forward to the first separator at or after range.End. With a caret inside "abc"
        /// in "x abc y", the result runs from 'a' up to the space after 'c'. The document's start
        /// or end is used when no separator is found.
        /// </summary>
        private C1TextRange ExpandToWords(C1TextRange range)
        {
            var start = range.Start.Enumerate(LogicalDirection.Backward).FirstOrDefault(IsWordSeparator);
            if (start != null)
            {
                // The separator itself belongs to no word, so the start moves one position past
                // it.
                start = start.GetPositionAtOffset(1); 
            }
            // range.End is tested first, so a range that already ends on a separator is not
            // extended.
            var end = new[] { range.End }.Concat(range.End.Enumerate(LogicalDirection.Forward)).FirstOrDefault(IsWordSeparator);
            return new C1TextRange(start ?? _rtb.Document.ContentStart, end ?? _rtb.Document.ContentEnd);
        }

        private void ShowContextMenu(object sender, MouseEventArgs args)
        {
            var position = _rtb.GetPositionFromPoint(args.GetPosition(_rtb));
            // The menu appears only when the clicked position lies inside a stored error range.
            var errorRange = _errors.FindContaining(position);
            if (errorRange == null)
            {
                return;
            }
            // The caret is collapsed at the click point before the menu opens.
            _rtb.Selection = new C1TextRange(position);
            // The replacement is one undo step.
            _spellChecker.ShowSuggestionsMenu(_rtb, args.GetPosition(null), errorRange.Text, s => { using (new DocumentHistoryGroup(_rtb.History)) errorRange.Text = s; });
        }

        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        private static bool IsWordSeparator(C1TextPointer pos)
        {
            object symbol = pos.Symbol;
            // Only block-element tags and whitespace characters separate words, so punctuation
            // next to a word stays inside its range.
            return (symbol is Tag && (symbol as Tag).Element is C1Block) || (symbol is char && Char.IsWhiteSpace((char)symbol));
        }
    }
}
