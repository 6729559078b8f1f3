using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A rich text editor. It lays its <see cref="Document"/> out through a view manager, shows it
    /// in a scrolling presenter (or in pages), and edits it from the keyboard and the mouse.
    /// </summary>
    [TemplatePart(Name = ContentHostName, Type = typeof(Panel))]
    [TemplatePart(Name = HorizontalScrollBarName, Type = typeof(System.Windows.Controls.Primitives.ScrollBar))]
    [TemplatePart(Name = VerticalScrollBarName, Type = typeof(System.Windows.Controls.Primitives.ScrollBar))]
    public partial class C1RichTextBox : Control
    {
        private C1RichTextViewManager _viewManager = new C1RichTextViewManager();
        private C1PainterMerger _painterMerger = new C1PainterMerger();
        // A translucent highlight, so that selected text stays readable above it.
        private C1SelectionPainter _selectionPainter = new C1SelectionPainter { Background = new SolidColorBrush(Color.FromArgb(0x60, 0x33, 0x99, 0xFF)) };
        private ObservableCollection<IStyleOverride> _styleOverrides = new ObservableCollection<IStyleOverride>();
        private AsYouTypeSpellCheck _spellCheck;
        private C1Document _document;
        private C1TextRange _selection;

        /// <summary>
        /// Creates an editor holding an empty document.
        /// </summary>
        public C1RichTextBox()
        {
            DefaultStyleKey = typeof(C1RichTextBox);
            _painterMerger.Painters.Add(_selectionPainter);
            _viewManager.Painter = _painterMerger;
            // The view manager has one override slot; the collection is merged into it.
            _viewManager.StyleOverride = new DelegateStyleOverride(GetOverrideStyles);
            _styleOverrides.CollectionChanged += StyleOverridesChanged;
            ((INotifyCollectionChanged)_painterMerger.Painters).CollectionChanged += (s, e) => _viewManager.InvalidateLayout(Document.ContentRange);
            ((INotifyCollectionChanged)_viewManager.Presenters).CollectionChanged += PresentersChanged;
            Document = new C1Document { new C1Paragraph { new C1Run() } };
        }

        /// <summary>
        /// Gets or sets the document being edited; a new one gets a new history and a caret at its start.
        /// </summary>
        public C1Document Document
        {
            get { return _document; }
            set
            {
                if (_document != null)
                    _document.TextChanged -= OnDocumentTextChanged;
                _document = value;
                // The old selection belongs to the old document, so it is not repainted.
                _selection = null;
                _viewManager.Document = value;
                _document.TextChanged += OnDocumentTextChanged;
                History = new DocumentHistory(value, () => Selection, r => Selection = r);
                Selection = new C1TextRange(value.ContentStart.ClosestCaret);
                if (DocumentChanged != null)
                    DocumentChanged(this, EventArgs.Empty);
                UpdateCalculatedProperties();
            }
        }

        /// <summary>
        /// Gets the undo and redo history of the current document.
        /// </summary>
        public DocumentHistory History { get; private set; }

        /// <summary>
        /// Gets or sets the selection; an empty range is the caret. The instance is kept until the
        /// caret moves, since formatting set on an empty selection lives in it.
        /// </summary>
        public C1TextRange Selection
        {
            get { return _selection; }
            set { Select(value.Start, value.End, value); }
        }

        /// <summary>
        /// Gets the display-only style overrides, merged into sorted, disjoint ranges for layout.
        /// </summary>
        public Collection<IStyleOverride> StyleOverrides
        {
            get { return _styleOverrides; }
        }

        /// <summary>
        /// Gets the painters run after the selection painter on every painted line.
        /// </summary>
        public Collection<IRichTextPainter> Painters
        {
            get { return _painterMerger.Painters; }
        }

        /// <summary>
        /// Gets or sets the spell checker run as the user types; null stops checking.
        /// </summary>
        public ISpellChecker SpellChecker
        {
            get { return _spellCheck != null ? _spellCheck.SpellChecker : null; }
            set
            {
                if (_spellCheck != null)
                    _spellCheck.Detach();
                _spellCheck = value != null ? new AsYouTypeSpellCheck(this, value) : null;
            }
        }

        /// <summary>
        /// Gets or sets what the Return key inserts.
        /// </summary>
        public ReturnMode ReturnMode { get; set; }
        /// <summary>
        /// Gets or sets whether copy, cut and paste use plain text or HTML.
        /// </summary>
        public ClipboardMode ClipboardMode { get; set; }
        /// <summary>
        /// Gets or sets when a click on a hyperlink raises RequestNavigate.
        /// </summary>
        public NavigationMode NavigationMode { get; set; }

        /// <summary>
        /// Raised after each change of the document, with the document's arguments.
        /// </summary>
        public event EventHandler<C1TextChangedEventArgs> TextChanged;
        /// <summary>
        /// Raised after the selection changes, from code, the keyboard, the mouse or undo.
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raised after the document is replaced.
        /// </summary>
        public event EventHandler DocumentChanged;
        /// <summary>
        /// Raised on a left button press over the content; the sender is the element under the pointer.
        /// </summary>
        public event MouseButtonEventHandler ElementMouseLeftButtonDown;
        /// <summary>
        /// Raised when a click on a hyperlink asks for navigation, as NavigationMode allows.
        /// </summary>
        public event EventHandler<RequestNavigateEventArgs> RequestNavigate;

        /// <summary>
        /// Gets the text position at a point given in control coordinates.
        /// </summary>
        public C1TextPointer GetPositionFromPoint(Point point)
        {
            return _viewManager.GetPositionFromPoint(_viewManager.GetPointFromRelativePoint(this, point));
        }

        #region ** Text and Html

        public static readonly DependencyProperty TextProperty = CalculatedDependencyProperty.Register<string, C1RichTextBox>(
            "Text", (rtb, text) => rtb.ReplaceContent(r => r.Text = text), rtb => rtb.Document.ContentRange.Text);

        public static readonly DependencyProperty HtmlProperty = CalculatedDependencyProperty.Register<string, C1RichTextBox>(
            "Html", (rtb, html) => rtb.ReplaceContent(r => r.Html = html), rtb => rtb.Document.ContentRange.Html);

        /// <summary>
        /// Gets or sets the plain text of the document; setting it replaces the content.
        /// </summary>
        public string Text
        {
            get { return CalculatedDependencyProperty.GetValue<string>(this, TextProperty); }
            // The stored value is brought up to date first, so that only a real change replaces the content.
            set { CalculatedDependencyProperty.Update(this, TextProperty, true); SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the document as HTML; setting it replaces the content.
        /// </summary>
        public string Html
        {
            get { return CalculatedDependencyProperty.GetValue<string>(this, HtmlProperty); }
            set { CalculatedDependencyProperty.Update(this, HtmlProperty, true); SetValue(HtmlProperty, value); }
        }

        /// <summary>
        /// Replaces the whole content in one undo step and puts the caret at the start.
        /// </summary>
        private void ReplaceContent(Action<C1TextRange> replace)
        {
            using (new DocumentHistoryGroup(History))
            {
                replace(Document.ContentRange);
                Selection = new C1TextRange(Document.ContentStart.ClosestCaret);
            }
        }

        private void UpdateCalculatedProperties()
        {
            CalculatedDependencyProperty.Update(this, TextProperty);
            CalculatedDependencyProperty.Update(this, HtmlProperty);
        }

        #endregion

        private void OnDocumentTextChanged(object sender, C1TextChangedEventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
            UpdateCalculatedProperties();
        }

        /// <summary>
        /// Sets the selection from its anchor and its moving end, repaints the lines of the old and
        /// the new selection (line canvases are cached) and raises SelectionChanged.
        /// </summary>
        private void Select(C1TextPointer anchor, C1TextPointer active, C1TextRange range = null)
        {
            var old = _selection;
            _anchor = anchor;
            _active = active;
            _selection = range ?? (anchor <= active ? new C1TextRange(anchor, active) : new C1TextRange(active, anchor));
            _selectionPainter.Selection = _selection;
            if (old != null)
                InvalidateLines(old);
            InvalidateLines(_selection);
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        private void InvalidateLines(C1TextRange range)
        {
            // A caret at a line start may be painted at the end of the line before.
            _viewManager.InvalidateLayout(new C1TextRange(range.Start.GetPositionAtOffset(-1) ?? range.Start, range.End));
        }

        #region ** style overrides

        private void StyleOverridesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (IStyleOverride o in e.OldItems ?? new IStyleOverride[0])
                o.StylesChanged -= OnStylesChanged;
            foreach (IStyleOverride o in e.NewItems ?? new IStyleOverride[0])
                o.StylesChanged += OnStylesChanged;
            _viewManager.InvalidateLayout(Document.ContentRange);
        }

        private void OnStylesChanged(object sender, StyleOverrideChangeEventArgs e)
        {
            _viewManager.InvalidateLayout(e.Range);
        }

        /// <summary>
        /// Layout expects sorted, disjoint ranges: the overrides' ranges are cut at every range
        /// end, and each piece gets the styles of all ranges covering it, later ones winning.
        /// </summary>
        private IEnumerable<C1RangeStyle> GetOverrideStyles(C1TextRange range)
        {
            var styles = _styleOverrides.SelectMany(o => o.GetStyles(range)).ToList();
            var cuts = styles.SelectMany(s => new[] { s.Range.Start, s.Range.End }).Distinct()
                .OrderBy(p => p).ToList();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                var style = new C1TextElementStyle();
                foreach (var s in styles.Where(s => s.Range.Start <= cuts[i] && s.Range.End >= cuts[i + 1]))
                    style.Add(s.Style);
                if (style.Count > 0)
                    yield return new C1RangeStyle(new C1TextRange(cuts[i], cuts[i + 1]), style);
            }
        }

        #endregion
    }
}
