/*
 * Adapts a function to IStyleOverride. GetStyles passes the range to the function given to the
 * constructor and returns that function's result unchanged.
 */
using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    internal class DelegateStyleOverride : IStyleOverride
    {
        private readonly Func<C1TextRange, IEnumerable<C1RangeStyle>> _getStyles;
        public DelegateStyleOverride(Func<C1TextRange, IEnumerable<C1RangeStyle>> getStyles)
        {
            _getStyles = getStyles;
        }
        public IEnumerable<C1RangeStyle> GetStyles(C1TextRange range)
        {
            return _getStyles(range);
        }

        public event EventHandler<StyleOverrideChangeEventArgs> StylesChanged;
    }
}
