// Stand-in for Silverlight: a text input box, with its text, its selection and TextChanged.
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class TextBox : Control
    {
        private string _text = "";

        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// A new text puts the caret at its end and raises TextChanged.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                if (value == _text)
                {
                    return;
                }
                _text = value;
                SelectionStart = value.Length;
                SelectionLength = 0;
                if (TextChanged != null)
                {
                    TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
                }
            }
        }

        protected internal override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Typed text (sent by the host to the focused text box) replaces the selection.
        /// </summary>
        internal void Type(string text)
        {
            Text = _text.Substring(0, SelectionStart) + text + _text.Substring(SelectionStart + SelectionLength);
        }
    }
}
