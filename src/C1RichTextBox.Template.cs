using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace C1.Silverlight.RichTextBox
{
    public partial class C1RichTextBox
    {
        private const string ContentHostName = "ContentHost";
        private const string HorizontalScrollBarName = "HorizontalScrollBar";
        private const string VerticalScrollBarName = "VerticalScrollBar";

        private ScrollPresenter _scrollPresenter;
        private C1PagesPanel _pagesPanel;
        /// <summary>
        /// The scroll presenter's child: the presenter in Draft view, the pages panel in Print view.
        /// </summary>
        private FrameworkElement _content;
        private ScrollBarVisibility _horizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        private ScrollBarVisibility _verticalScrollBarVisibility = ScrollBarVisibility.Auto;
        private TextWrapping _textWrapping = TextWrapping.Wrap;
        private TextViewMode _viewMode;
        private C1PageLayout _pageLayout = new C1PageLayout { Width = 816, Height = 1056, Padding = new Thickness(96), Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White) };

        /// <summary>
        /// Builds the scroll presenter from the template's scroll bars and puts it, with the
        /// hidden text box that takes keyboard input, into the host panel.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var host = (Panel)GetTemplateChild(ContentHostName);
            _scrollPresenter = new ScrollPresenter((ScrollBar)GetTemplateChild(HorizontalScrollBarName), (ScrollBar)GetTemplateChild(VerticalScrollBarName));
            host.Children.Insert(0, _scrollPresenter);
            CreateTextBox();
            host.Children.Add(_textBox);
            UpdateScrollPresenter();
            UpdateContent();
        }

        /// <summary>
        /// Gets or sets when the horizontal scroll bar shows.
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return _horizontalScrollBarVisibility; }
            set { _horizontalScrollBarVisibility = value; UpdateScrollPresenter(); }
        }

        /// <summary>
        /// Gets or sets when the vertical scroll bar shows.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return _verticalScrollBarVisibility; }
            set { _verticalScrollBarVisibility = value; UpdateScrollPresenter(); }
        }

        /// <summary>
        /// Gets or sets whether lines wrap at the control's width in Draft view.
        /// </summary>
        public TextWrapping TextWrapping
        {
            get { return _textWrapping; }
            set { _textWrapping = value; UpdateScrollPresenter(); }
        }

        /// <summary>
        /// Gets or sets whether the document shows as one flow (Draft) or as pages (Print).
        /// </summary>
        public TextViewMode ViewMode
        {
            get { return _viewMode; }
            set { _viewMode = value; UpdateScrollPresenter(); UpdateContent(); }
        }

        /// <summary>
        /// Gets or sets the page size, padding and background used in Print view.
        /// </summary>
        public C1PageLayout PageLayout
        {
            get { return _pageLayout; }
            set { _pageLayout = value; UpdateContent(); }
        }

        private void UpdateScrollPresenter()
        {
            if (_scrollPresenter == null)
                return;
            _scrollPresenter.HorizontalScrollBarVisibility = _horizontalScrollBarVisibility;
            _scrollPresenter.VerticalScrollBarVisibility = _verticalScrollBarVisibility;
            _scrollPresenter.TextWrapping = _textWrapping;
            _scrollPresenter.ViewMode = _viewMode;
        }

        /// <summary>
        /// Replaces the scroll presenter's child: one presenter for the first presenter source in
        /// Draft view, or a page for each source in Print view.
        /// </summary>
        private void UpdateContent()
        {
            if (_scrollPresenter == null)
                return;
            foreach (var presenter in _viewManager.Presenters)
                if (presenter.Instance != null)
                    presenter.Instance.Source = null;
            _scrollPresenter.Children.Clear();
            _viewManager.PresenterInfo = _pageLayout;
            if (_viewMode == TextViewMode.Draft)
            {
                _pagesPanel = null;
                _content = new C1RichTextPresenter { Source = _viewManager.Presenters[0] };
            }
            else
            {
                _content = _pagesPanel = new C1PagesPanel();
                foreach (var presenter in _viewManager.Presenters)
                    _pagesPanel.Children.Add(CreatePage(presenter));
            }
            _scrollPresenter.Children.Add(_content);
        }

        private UIElement CreatePage(C1RichTextPresenterSource source)
        {
            return new Grid
            {
                Width = _pageLayout.Width,
                Height = _pageLayout.Height,
                Background = _pageLayout.Background,
                Children = { new C1RichTextPresenter { Source = source, Margin = _pageLayout.Padding } }
            };
        }

        /// <summary>
        /// The view manager adds and removes presenter sources as the content needs pages; the
        /// pages follow.
        /// </summary>
        private void PresentersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_pagesPanel == null)
                return;
            if (e.OldItems != null)
                _pagesPanel.Children.RemoveAt(e.OldStartingIndex);
            if (e.NewItems != null)
                _pagesPanel.Children.Insert(e.NewStartingIndex, CreatePage((C1RichTextPresenterSource)e.NewItems[0]));
        }

        /// <summary>
        /// Scrolls the moving end of the selection into view.
        /// </summary>
        private void ScrollToCaret()
        {
            if (_scrollPresenter == null)
                return;
            Rect r = _viewManager.GetRectFromPosition(_active);
            _scrollPresenter.ScrollIntoView(new Rect(_viewManager.GetRelativePointFromPoint(_content, new Point(r.X, r.Y)), new Size(r.Width, r.Height)));
        }
    }
}
