using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    public partial class C1RichTextBox
    {
        private FilteredTextBox _textBox;
        /// <summary>
        /// The fixed end and the moving end of the selection; Shift+keys and drags move the latter.
        /// </summary>
        private C1TextPointer _anchor, _active;
        /// <summary>
        /// The x that Up and Down keep while they move the caret from line to line.
        /// </summary>
        private float _caretX = float.NaN;

        /// <summary>
        /// The hidden text box takes typed text; the keys the control handles itself are in its
        /// filter, so the text box leaves them to bubble up to OnKeyDown.
        /// </summary>
        private void CreateTextBox()
        {
            _textBox = new FilteredTextBox { Width = 0, Height = 0 };
            foreach (var key in new[] { Key.Left, Key.Right, Key.Up, Key.Down, Key.Home, Key.End, Key.Back, Key.Delete, Key.Enter })
            {
                _textBox.Filter.Add(new Shortcut(ModifierKeys.None, key));
                _textBox.Filter.Add(new Shortcut(ModifierKeys.Shift, key));
            }
            foreach (var key in new[] { Key.Z, Key.Y, Key.C, Key.X, Key.V })
                _textBox.Filter.Add(new Shortcut(ModifierKeys.Control, key));
            _textBox.TextChanged += OnTextBoxTextChanged;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (_textBox != null)
                _textBox.Focus();
        }

        /// <summary>
        /// Typed text replaces the selection, with the formatting set on an empty selection.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            string text = _textBox.Text;
            if (text.Length == 0)
                return;
            _textBox.Text = string.Empty;
            Edit(() => Selection.ReplaceText(text, Selection.StyledRun).End);
        }

        /// <summary>
        /// Runs a user edit as one undo group, puts the caret at the position it returns and
        /// scrolls it into view.
        /// </summary>
        private void Edit(Func<C1TextPointer> edit)
        {
            using (new DocumentHistoryGroup(History))
            {
                var caret = edit();
                // The pointer a line break returns lets text inserted at it go before it, which
                // would put the caret one character past typed text; the caret is a plain position.
                caret = new C1TextPointer(caret.Element, caret.Offset);
                Select(caret, caret);
            }
            ScrollToCaret();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            ToolTipHelper.CloseToolTip(e);
            if (e.Handled)
                return;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                    var dir = e.Key == Key.Left ? LogicalDirection.Backward : LogicalDirection.Forward;
                    // Without Shift a selection collapses to its end on the side of the arrow.
                    if (!shift && !Selection.IsEmpty)
                        MoveCaret(dir == LogicalDirection.Backward ? Selection.Start : Selection.End, false);
                    else
                        MoveCaret(_active.EnumerateCarets(dir).FirstOrDefault() ?? _active, shift);
                    break;
                case Key.Up:
                case Key.Down:
                    if (float.IsNaN(_caretX))
                        _caretX = (float)_viewManager.GetRectFromPosition(_active).X;
                    float x = _caretX;
                    MoveCaret(_viewManager.GetPositionInNextLine(e.Key == Key.Up ? LogicalDirection.Backward : LogicalDirection.Forward, _active, x), shift);
                    _caretX = x;
                    break;
                case Key.Home:
                    MoveCaret(_viewManager.GetLine(_active).Start, shift);
                    break;
                case Key.End:
                    MoveCaret(_viewManager.GetLine(_active).LastCaretPosition, shift);
                    break;
                case Key.Back:
                case Key.Delete:
                    var range = Selection;
                    if (range.IsEmpty)
                    {
                        var next = _active.EnumerateCarets(e.Key == Key.Back ? LogicalDirection.Backward : LogicalDirection.Forward).FirstOrDefault();
                        if (next == null)
                            break;
                        range = e.Key == Key.Back ? new C1TextRange(next, _active) : new C1TextRange(_active, next);
                    }
                    Edit(() => range.Delete());
                    break;
                case Key.Enter:
                    bool soft = ReturnMode == ReturnMode.SoftLineBreak || (ReturnMode == ReturnMode.Default && shift);
                    Edit(() =>
                    {
                        var position = Selection.IsEmpty ? Selection.Start : Selection.Delete();
                        return soft ? position.InsertSoftLineBreak() : position.InsertHardLineBreak();
                    });
                    break;
                case Key.Z when ctrl:
                    History.Undo();
                    ScrollToCaret();
                    break;
                case Key.Y when ctrl:
                    History.Redo();
                    ScrollToCaret();
                    break;
                case Key.C when ctrl:
                case Key.X when ctrl:
                    Clipboard.SetText(ClipboardMode == ClipboardMode.RichText ? Selection.Html : Selection.Text);
                    if (e.Key == Key.X)
                        Edit(() => Selection.Delete());
                    break;
                case Key.V when ctrl:
                    string text = Clipboard.GetText();
                    if (ClipboardMode == ClipboardMode.RichText)
                        Edit(() => { var pasted = new C1TextRange(Selection); pasted.Html = text; return pasted.End; });
                    else
                        Edit(() => Selection.ReplaceText(text, Selection.StyledRun).End);
                    break;
                default:
                    e.Handled = false;
                    break;
            }
        }

        /// <summary>
        /// Moves the caret, or with extend the moving end of the selection, and forgets the x kept
        /// for Up and Down.
        /// </summary>
        private void MoveCaret(C1TextPointer position, bool extend)
        {
            _caretX = float.NaN;
            Select(extend ? _anchor : position, position);
            ScrollToCaret();
        }
    }
}
