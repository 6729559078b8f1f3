/*
 * Displays the framework element held by an inline or block UI container inside a private Grid.
 * Layout and painting both first make sure the grid holds that child. The grid is then measured
 * with unlimited space, and that size is used as both the minimum and the preferred width. Hit
 * testing and caret placement treat the element as one unit with just two positions: its content
 * start and its content end. A LayoutUpdated handler asks the view manager to lay out the element
 * again whenever the child's measured size no longer matches the last stored size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    public class C1UIContainerView : C1TextElementView
    {
        Grid _grid = new Grid();

        public C1UIContainerView(C1RichTextViewManager viewManager, C1TextElement element) : 
            base(viewManager, element)
        {
            // Catches size changes coming from the hosted control itself, such as a resized image,
            // which the document model would not otherwise notice.
            _grid.LayoutUpdated += (s, e) =>
                                       {
                                           var desiredSize = CalculateDesiredSize();
                                           // Relayout is requested only when the size actually
                                           // changed, the element belongs to the document's
                                           // current root, and the document still has a view.
                                           if (desiredSize != DesiredSize && this.Element.Root == ViewManager.Document.Root && ViewManager.GetView(ViewManager.Document) != null)
                                           {
                                               viewManager.InvalidateLayout(Element.ContentRange);
                                           }
                                       };
        }

        internal override double MinimumWidth
        {
            get
            {
                return DesiredSize.Width;
            }
        }

        internal override double PreferredWidth
        {
            get
            {
                return DesiredSize.Width;
            }
        }

        /// <summary>
        /// Points left of the horizontal midpoint map to the start and the rest to the end. For
        /// example, with Origin.X 10 and width 40, X 29 gives the start and X 30 gives the end.
        /// </summary>
        internal override C1TextPointer GetPositionFromPoint(Point point)
        {
            if (point.X < Origin.X + DesiredSize.Width/2)
            {
                return Element.ContentStart;
            }
            return Element.ContentEnd;
        }

        /// <summary>
        /// Returns a zero-width caret rectangle as tall as the element: at the right edge for any
        /// position after the start, otherwise at the left edge.
        /// </summary>
        internal override Rect GetRectFromPosition(C1TextPointer position)
        {
            if (position > Element.ContentStart)
            {
                var origin = Origin;
                return new Rect(new Point(origin.X + DesiredSize.Width, Origin.Y), new Size(0, DesiredSize.Height));
            }
            return new Rect(Origin, new Size(0, DesiredSize.Height));
        }

        internal override void Layout(LayoutContext context)
        {
            // A collapsed element takes no space, and its grid is left untouched.
            if (Element.IsCollapsed)
            {
                DesiredSize = new Size();
                return;
            }
            
            UpdateGrid();

            DesiredSize = CalculateDesiredSize();
        }

        internal override void PaintOverride(C1PaintingContext context)
        {
            UpdateGrid();

            var origin = Origin;

            context.Presenter.Paint(origin.X, origin.Y, false, _grid);
        }

        /// <summary>
        /// Makes the element's current child the grid's only child, or empties the grid when there
        /// is none.
        /// </summary>
        void UpdateGrid()
        {
            var child = GetChild();

            if (child == null)
            {
                _grid.Children.Clear();
                return;
            }

            if (!_grid.Children.Contains(child))
            {
                // Removes the child from any other panel first, since it can have only one parent;
                // without this, adding it to the grid would throw.
                var panel = child.Parent as Panel;
                if (panel != null)
                {
                    panel.Children.Remove(child);
                }

                _grid.Children.Clear();

                _grid.Children.Add(child);
            }
        }

        Size CalculateDesiredSize()
        {
            // Measures with no size limits so the child reports its natural size.
            _grid.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return _grid.DesiredSize;
        }

        /// <summary>
        /// Any other element type returns null, which leaves the grid empty.
        /// </summary>
        FrameworkElement GetChild()
        {
            if (this.Element is C1InlineUIContainer)
            {
                return (this.Element as C1InlineUIContainer).Child;
            }
            if (this.Element is C1BlockUIContainer)
            {
                return (this.Element as C1BlockUIContainer).Child;
            }
            return null;
        }
    }
}
