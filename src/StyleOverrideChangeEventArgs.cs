using System;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Represents style overriding change event.
    /// </summary>
    public class StyleOverrideChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets range, which is involved in style overriding changing.
        /// </summary>
        public C1TextRange Range { get; private set; }

        /// <summary>
        /// Initializes a new instance of StyleOverrideChangedEventArgs.
        /// </summary>
        /// <param name="range">Range is passed to initialize property with same name.</param>
        public StyleOverrideChangeEventArgs(C1TextRange range)
        {
            // Holds only the affected range, which is set once.
            Range = range;
        }
    }
}
