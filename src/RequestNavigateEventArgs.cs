using System;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox {
  /// <summary>
  /// Provides data for the <see cref="C1RichTextBox.RequestNavigate"/> event.
  /// </summary>
  public class RequestNavigateEventArgs : EventArgs {
    /// <summary>
    /// Initializes a new instance of the <see cref="RequestNavigateEventArgs"/> class.
    /// </summary>
    /// <param name="hyperlink">The <see cref="C1Hyperlink"/> that initiated navigation.</param>
    public RequestNavigateEventArgs(C1Hyperlink hyperlink) {
      // This is set only here. It keeps the hyperlink passed in, including null.
      Hyperlink = hyperlink;
    }

    /// <summary>
    /// Gets the <see cref="C1Hyperlink"/>.
    /// </summary>
    public C1Hyperlink Hyperlink { get; private set; }
  }
}
