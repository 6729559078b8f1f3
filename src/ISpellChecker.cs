using System;
using System.Collections.Generic;
using System.Windows;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A spell checker that a <see cref="C1RichTextBox"/> runs as the user types.
    /// </summary>
    public interface ISpellChecker
    {
        /// <summary>
        /// False makes the control skip checking.
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Returns the misspelt words of the text as character offsets into it.
        /// </summary>
        IEnumerable<(int Start, int Length)> CheckText(string text);

        /// <summary>
        /// Raised when the dictionary changes, so the whole document is checked again.
        /// </summary>
        event EventHandler DictionaryChanged;

        /// <summary>
        /// Offers the suggestions for a misspelt word at a point of the root visual; the chosen
        /// one is handed to replace.
        /// </summary>
        void ShowSuggestionsMenu(C1RichTextBox owner, Point position, string word, Action<string> replace);
    }
}
