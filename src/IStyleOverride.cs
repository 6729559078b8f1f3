/*
 * Supplies range styles for a text range and an event for when those styles change.
 */
namespace C1.Silverlight.RichTextBox
{
    using System;
    using System.Collections.Generic;
    using C1.Silverlight.RichTextBox.Documents;

    public interface IStyleOverride
    {
        IEnumerable<C1RangeStyle> GetStyles(C1TextRange range);
        event EventHandler<StyleOverrideChangeEventArgs> StylesChanged;
    } 
}
