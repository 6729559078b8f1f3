namespace C1.Silverlight.RichTextBox
{
    using System;
    using C1.Silverlight.RichTextBox.Documents;

    /// <summary>
    /// Layers are listed from the bottom of the paint order upward.
    /// </summary>
    public enum C1PaintLayer
    {
        BelowBackground,
        Background,
        AboveBackground,
        BelowText,
        Text,
        AboveText
    }

    /// <summary>
    /// Allows to redefine painting of any visual document element.
    /// </summary>
    public interface IRichTextPainter
    {
        /// <summary>
        /// Invokes custom painting before and after painting of every 
        /// block-level element in the viwing area.
        /// </summary>        
        void Paint(C1PaintingContext context);

        /// <summary>
        /// Invokes custom painting before and after painting of every 
        /// inline visual element (texts runs, images, cursors, etc.)
        /// in the viewing area.
        /// </summary>
        void PaintInline(C1PaintingContext context, C1Line line);

        /// <summary>
        /// Raised by the painter when its painting changes.
        /// </summary>
        event EventHandler<RichTextPainterChangeEventArgs> PainterChanged;
    }
}
