/*
 * Combines several rich-text painters into one. Paint and PaintInline pass the call to every
 * painter in the Painters collection, in collection order. A PainterChanged event from any
 * contained painter is raised again with the merger as sender. The collection's change handler
 * keeps these event subscriptions in step with the collection's contents.
 */
using System.Collections.ObjectModel;

namespace C1.Silverlight.RichTextBox
{
    public class C1PainterMerger : IRichTextPainter
    {
        /// <summary>
        /// Holds the painters; its CollectionChanged handler resubscribes on every change, so the
        /// merger listens to exactly the painters currently held.
        /// </summary>
        ObservableCollection<IRichTextPainter> _painters = new ObservableCollection<IRichTextPainter>();

        public C1PainterMerger()
        {
            _painters.CollectionChanged += (s, e) =>
                {
                    // Removed or replaced painters are detached first (a Clear lists none), and
                    // those still in are attached again below.
                    if (e.OldItems != null)
                        foreach (IRichTextPainter painter in e.OldItems)
                            painter.PainterChanged -= OnPainterChanged;
                    foreach (IRichTextPainter painter in _painters)
                    {
                        // Unsubscribing before subscribing keeps each painter attached exactly
                        // once, however often the collection changes.
                        painter.PainterChanged -= OnPainterChanged;
                        painter.PainterChanged += OnPainterChanged;
                    }
                };
        }

        /// <summary>
        /// Exposed as a plain Collection, so callers add and remove painters directly; each such
        /// change runs the resubscription in the constructor.
        /// </summary>
        public Collection<IRichTextPainter> Painters
        {
            get { return _painters; }
        }

        /// <summary>
        /// Painters run in collection order, so a later painter paints after an earlier one.
        /// </summary>
        public void Paint(C1PaintingContext context)
        {
            foreach (IRichTextPainter painter in _painters)
                painter.Paint(context);
        }

        public void PaintInline(C1PaintingContext context, C1Line line)
        {
            foreach (IRichTextPainter painter in _painters)
                painter.PaintInline(context, line);
        }

        /// <summary>
        /// The original event arguments are passed on unchanged; only the sender becomes the
        /// merger.
        /// </summary>
        private void OnPainterChanged(object sender, RichTextPainterChangeEventArgs args)
        {
            if (PainterChanged != null)
                PainterChanged(this, args);
        }

        public event System.EventHandler<RichTextPainterChangeEventArgs> PainterChanged;
    }
}
