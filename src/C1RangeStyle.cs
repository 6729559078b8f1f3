using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox {
  /// <summary>
  /// Represents the application of a style to a content range in a <see cref="C1RichTextBox"/> control.
  /// Used in the <see cref="C1RichTextBox.RichTextChanging"/> and <see cref="C1RichTextBox.RichTextChange"/> events.
  /// </summary>
  public class C1RangeStyle {
    /// <summary>
    /// Initializes a new instance of the <see cref="C1RangeStyle"/> class, with a new empty style.
    /// </summary>
    /// <param name="range">The range to apply the style to.</param>
    public C1RangeStyle(C1TextRange range) {
      // Starts with a new empty style for the caller to fill in.
      Range = range;
      Style = new C1TextElementStyle();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="C1RangeStyle"/> class, with an existing style.
    /// </summary>
    /// <param name="range">The range to apply the style to.</param>
    /// <param name="style">The style to apply.</param>
    public C1RangeStyle(C1TextRange range, C1TextElementStyle style) {
      // The caller's style object is kept by reference, so later changes made through it show
      // here.
      Range = range;
      Style = style;
    }

    /// <summary>
    /// Gets the range that the style will be applied to.
    /// </summary>
    public C1TextRange Range { get; private set; }
    /// <summary>
    /// Gets the style that will be applied to the content range.
    /// </summary>
    public C1TextElementStyle Style { get; private set; }
  }
}
