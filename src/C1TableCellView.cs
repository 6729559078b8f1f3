/*
 * Lays out and paints a table cell by hosting a C1FlowView of the cell's content. When the
 * enclosing table does not collapse borders, that content is wrapped in a non-expanding C1BoxView.
 * UpdateBox keeps this wrapping in sync with the table before each width query and each layout
 * pass. Layout sizes the single child and defers its vertical offset for middle and bottom
 * alignment to a closure. Painting chooses a background from the cell, its row or the table
 * column, draws the background and border, and then paints the content.
 */
namespace C1.Silverlight.RichTextBox
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Documents;
    using System.Windows.Media;

    public class C1TableCellView : C1TextElementView
    {
        /// <summary>
        /// Content keeps referring to the flow view even while it is wrapped in a box, so UpdateBox
        /// can unwrap it later.
        /// </summary>
        public C1TableCellView(C1RichTextViewManager viewManager, C1TextElement element) : base(viewManager, element)
        {
            this.Content = new C1FlowView(viewManager, element);
            this.AddInternalChild(this.Content);
            this.UpdateBox();
        }

        internal override double MinimumWidth
        {
            get
            {
                this.UpdateBox();
                // The first child is either the box or the bare content. Syncing first makes the
                // reported width include the box only when the table needs it.
                return this.Children.First().MinimumWidth;
            }
        }
        internal override double PreferredWidth
        {
            get
            {
                this.UpdateBox();
                return this.Children.First().PreferredWidth;
            }
        }

        internal override void Layout(LayoutContext context)
        {
            this.UpdateBox();
            var child = this.Children.First();
            child.Layout(context);
            // The closure reads the container and child sizes when it is invoked rather than now.
            // Middle uses half of the leftover height, clamped at 0; for example, a container of
            // 100 and a child of 60 give 20. Bottom uses the whole leftover, here 40, and every
            // other alignment uses the top.
            child.DeferredRelativeOrigin = () =>
            {
                switch (this.Element.VerticalAlignment)
                {
                    case C1VerticalAlignment.Middle: return new Point(0, Math.Max(this.GetContainerSize(this.Origin.Y).Height - child.DesiredSize.Height, 0) / 2);
                    case C1VerticalAlignment.Bottom: return new Point(0, Math.Max(this.GetContainerSize(this.Origin.Y).Height - child.DesiredSize.Height, 0));
                    default: return new Point();
                }
            };

            this.DesiredSize = child.DesiredSize;
        }

        internal override void PaintOverride(C1PaintingContext context)
        {
            var types = new[] { typeof(C1TableCellView), typeof(C1TableRowView), typeof(C1TableView) };
            Brush background = null;
            // The walk starts with the cell. The update step reads each view's element background
            // after the body, so a cell background wins over a row's. The walk stops at the first
            // view that is not a cell, row or table view.
            for (C1TextElementView v = this; 
                background == null && v != null && types.Contains(v.GetType());
                background = v.Element.Background, v = v.Parent)
            {
                // At the table view, the column's background for this cell is used and the walk
                // stops. If the cell is not found in the grid or its column index is out of range,
                // it stops with no background.
                var table = v as C1TableView;
                if (table != null)
                {
                    int row, column;
                    if (!table.CellGrid.Find(this.Element as C1TableCell, out row, out column) || table.Table.Columns.Count <= column)
                    {
                        break;
                    }
                    background = table.Table.Columns[column].Background;
                    break;
                }
            }

            // The border is drawn only while the box wrapper exists.
            var borderBrush = this.HaveBox ? this.Element.BorderBrush : null;
            if (background != null || borderBrush != null)
            {
                // The painted rectangle is inset by the cell margin (through MakePositive), and
                // its width and height are clamped at 0.
                var margin = this.Element.Margin.MakePositive();
                var size = this.GetContainerSize(this.Origin.Y);
                var origin = this.Origin;

                context.Presenter.Paint(origin.X + margin.Left, origin.Y + margin.Top, true,
                    new Border
                    {
                        BorderThickness = this.HaveBox ? this.Element.BorderThickness.MakePositive() : new Thickness(),
                        BorderBrush = borderBrush,
                        Background = background,
                        Width = Math.Max(0, size.Width - margin.Left - margin.Right),
                        Height = Math.Max(0, size.Height - margin.Top - margin.Bottom)
                    });

            }
            this.Content.Paint(context);
        }

        /// <summary>
        /// Wrapping removes Content and adds a box around it. Unwrapping first empties the box so
        /// Content is detached from it, and then puts Content back as the sole child.
        /// </summary>
        private void UpdateBox()
        {
            if (this.NeedsBox)
            {
                if (!this.HaveBox)
                {
                    this.RemoveChild(this.Content);
                    this.AddInternalChild(new C1BoxView(this.Content) { Expand = false });
                }
            }
            else if (this.HaveBox)
            {
                this.Children.First().ClearChildren();
                this.ClearChildren();
                this.AddInternalChild(this.Content);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        private bool NeedsBox
        {
            get
            {
                var parent = this.Element.Parent;
                // Climbs past rows and row groups. A cell reached by any other parent chain, or
                // with no table above it, gets no box.
                while (parent != null &&
                    !(parent is C1Table) && (parent is C1TableRow || parent is C1TableRowGroup))
                {
                    parent = parent.Parent;
                }
                var table = parent as C1Table;
                return table != null && !table.BorderCollapse;
            }
        }

        /// <summary>
        /// Relies on the box, when present, being the first child.
        /// </summary>
        private bool HaveBox { get { return this.Children.First() is C1BoxView; } }
    }
}
