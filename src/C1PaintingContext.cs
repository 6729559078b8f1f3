using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Documents;


namespace C1.Silverlight.RichTextBox
{
    /// <summary>Provides context for the C1RichTextBox object during the layout process.</summary>
    /// <remarks>The C1PaintingContext class provides the information required by the C1RichTextBox content model during the layout process. You can call different methods for text extraction and insertion or for selection extraction and insertion just like if these methods are available in the control itself.</remarks>
    public class C1PaintingContext
    {
        /// <summary>
        /// Only the presenter source creates a painting context, passing the viewport that its own
        /// paint pass is drawing.
        /// </summary>
        internal C1PaintingContext(C1RichTextPresenterSource presenter, Rect viewport)
        {
            Presenter = presenter;
            Viewport = viewport;
        }

        internal C1RichTextPresenterSource Presenter { get; private set; }
        /// <summary>Gets the viewport.</summary>
        public Rect Viewport { get; private set; }
        /// <summary>Gets the view manager.</summary>
        public C1RichTextViewManager ViewManager
        {
            // Forwarded on every read, so it returns null once the presenter source has been
            // disposed.
            get { return Presenter.ViewManager; }
        }

        /// <summary>Initiates a paint procedure when called.</summary>
        /// <param name="left">Distance between the left position and the starting position on the horizontal axis.</param>
        /// <param name="top">Distance between the top position and the starting position on the vertical axis.</param>
        /// <param name="clip">Clips off the portion of the element that falls outside the boundaries of the element (True) or does not clip (False).</param>
        /// <param name="element">Specifies the element to paint.</param>
        public void Paint(double left, double top, bool clip, UIElement element)
        {
            // Outside a presenter paint pass the element is silently ignored, because the
            // presenter only accepts elements while it is tracking them.
            Presenter.Paint(left, top, clip, element);
        }

        /// <summary>Paints a specified element on the background and foreground child layers of a C1Line object.</summary>
        /// <param name="line">The C1Line object.</param>
        /// <param name="left">Distance between the left position and the starting position on the horizontal axis.</param>
        /// <param name="top">Distance between the top position and the starting position on the vertical axis.</param>
        /// <param name="layer">Colored layer on the background and foreground child layers of a C1Line object.</param>
        /// <param name="element">An element to be painted on a C1Line object.</param>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void PaintInline(C1Line line, double left, double top, C1PaintLayer layer, UIElement element)
        {
            // The layer value is used directly as the z-index, so the enum order decides which
            // layers draw over the others on the line canvas.
            element.SetValue(Canvas.ZIndexProperty, (int)layer);
            element.SetValue(Canvas.LeftProperty, left);
            element.SetValue(Canvas.TopProperty, top);
            // The element is added without checking its current parent, so an element that already
            // sits in another panel makes the add throw.
            line.Canvas.Children.Add(element);
        }
    }
}
