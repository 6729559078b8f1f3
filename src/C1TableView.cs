/*
 * Lays out, hit-tests and paints a rich-text table as a grid of cells. This class sizes the
 * columns and rows, and each cell's own view handles the cell's content. Layout rebuilds the
 * CellGrid from the table element and gets each cell's minimum and preferred widths from its view.
 * It widens columns under cells that span several of them, then splits the available width by each
 * column's Auto, pixel or percent width. Finally it lays cells out row by row to get row heights
 * and cell origins. The resulting _columns and _rows lists, with their Left and Top offsets, are
 * the state that hit-testing, caret movement, child sizing and border painting read afterwards.
 * Points and positions are mapped to a grid cell and forwarded to that cell's view, with the base
 * view as the fallback. With collapsed borders, cell borders are drawn as an extra canvas of lines
 * after the base painting.
 */
using C1.Silverlight.RichTextBox.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// View of <see cref="C1Table"/> element.
    /// </summary>
    public class C1TableView : C1TextElementView
    {
        /// <summary>
        /// Per-column layout data: declared sizes, effective sizes after spanning cells are spread
        /// over their columns, and the final width and x offset.
        /// </summary>
        internal class Column
        {
            /// <summary>
            /// Declared width from the table's column definition, or Auto when the grid has more
            /// columns than definitions.
            /// </summary>
            public C1TableLength Width;
            public C1TableLength EffWidth;
            /// <summary>
            /// Final width set by DistributeColumns; the sum over all columns is the table's
            /// desired width.
            /// </summary>
            public double CalcWidth;
            /// <summary>
            /// Largest minimum width of the single-column cells in this column, at least 1 when
            /// such a cell is not empty; EffMinWidth starts as a copy and may be raised for
            /// spanning cells.
            /// </summary>
            public double MinWidth;
            public double EffMinWidth;
            /// <summary>
            /// Largest preferred width of cells in this column, at least 1 when the column has any
            /// cell and never below MinWidth once RecalcColumn finishes.
            /// </summary>
            public double MaxWidth;
            public double EffMaxWidth;
            /// <summary>
            /// x offset of the column's left edge from the table origin, the running sum of
            /// CalcWidth of the columns to its left.
            /// </summary>
            public double Left;
            /// <summary>
            /// Starts true and is cleared by RecalcColumn or by a spanning cell; empty Auto columns
            /// are left out of the final equal spread of spare width.
            /// </summary>
            public bool EmptyCellsOnly = true;

            /// <summary>
            /// Value equality over all layout fields, so two columns are equal when every declared
            /// and computed size matches.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as Column;
                return other != null
                    && other.Width == Width
                    && other.EffWidth == EffWidth
                    && other.CalcWidth == CalcWidth
                    && other.MinWidth == MinWidth
                    && other.EffMinWidth == EffMinWidth
                    && other.MaxWidth == MaxWidth
                    && other.EffMaxWidth == EffMaxWidth
                    && other.EmptyCellsOnly == EmptyCellsOnly
                    && other.Left == Left;
            }

            /// <summary>
            /// A constant hash stays consistent with Equals, which compares mutable fields that
            /// change during layout.
            /// </summary>
            public override int GetHashCode()
            {
                return 0;
            }
        }

        /// <summary>
        /// Computed height of one grid row and its y offset from the table origin, filled by
        /// DistributeRows.
        /// </summary>
        internal class Row
        {
            public double CalcHeight;
            public double Top;

            /// <summary>
            /// Same field-by-field equality as Column, with a constant hash code to match.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as Row;
                return other != null && other.CalcHeight == CalcHeight && other.Top == Top;
            }

            public override int GetHashCode()
            {
                return 0;
            }
        }

        /// <summary>
        /// Replaced on every Layout and read by hit-testing, caret movement, child sizing and
        /// border painting; empty until the first layout.
        /// </summary>
        List<Column> _columns = new List<Column>();
        List<Row> _rows = new List<Row>();

        /// <summary>
        /// Intializes a new instance of the <see cref="C1TableView"/> object.
        /// </summary>
        public C1TableView(C1RichTextViewManager viewManager, C1TextElement element)
            : base(viewManager, element)
        {
            // An empty grid keeps CellGrid usable before the first Layout, which replaces it with
            // a grid built from the table element.
            CellGrid = new CellGrid(new C1Table());
            Table = (C1Table)element;
        }

        internal C1Table Table { get; private set;}
        internal IEnumerable<Column> Columns { get { return _columns; } }
        internal IEnumerable<Row> Rows { get { return _rows; } }
        internal CellGrid CellGrid { get; private set; }

        internal override C1TextPointer GetPositionFromPoint(Point point)
        {
            // With no columns laid out there is no cell to hit, so the start of the table's
            // content is returned.
            if (_columns.Count == 0)
                return Element.ContentStart;
            int r, c;
            FindCell(point, out r, out c);
            // Clamping keeps both indices inside the laid-out grid, so points beyond the column or
            // row ranges are mapped to an edge column or row.
            c = Math.Max(0, Math.Min(c, _columns.Count - 1));
            r = Math.Max(0, Math.Min(r, _rows.Count - 1));
            var cell = CellGrid[r, c];
            // When the slot holds no cell, the loop moves left in the same row to the nearest slot
            // that does. It gives up with the table's content start once the column index drops
            // below zero.
            while (c >= 0)
            {
                if (cell != null)
                {
                    C1TextElementView view = ViewManager.GetView(cell);
                    return view.GetPositionFromPoint(point);
                }
                cell = CellGrid[r, --c];
            }
            return Element.ContentStart;
        }

        /// <summary>
        /// Unlike GetPositionFromPoint, the indices are not clamped; when no cell is found at the
        /// point, the table element itself is returned.
        /// </summary>
        internal override C1TextElement GetElementFromPoint(Point point)
        {
            int r, c;
            FindCell(point, out r, out c);
            var cell = CellGrid[r, c];
            if (cell != null)
            {
                var view = ViewManager.GetView(cell);
                return view.GetElementFromPoint(point);
            }
            return Element;
        }

        /// <summary>
        /// The rectangle comes from the view of the cell holding the position; positions not inside
        /// any of this table's cells use the base calculation.
        /// </summary>
        internal override Rect GetRectFromPosition(C1TextPointer position)
        {
            int row, column;
            FindCell(position, out row, out column);
            var cell = CellGrid[row, column];
            if (cell != null)
            {
                return ViewManager.GetView(cell).GetRectFromPosition(position);
            }
            return base.GetRectFromPosition(position);
        }

        /// <summary>
        /// First lets the cell's own view move the caret inside the cell. Only when that leaves the
        /// position unchanged does it step to the cell above or below in the same column.
        /// </summary>
        internal override C1TextPointer GetPositionInNextLine(LogicalDirection dir, C1TextPointer position, float xCoord)
        {
            int row, column;
            FindCell(position, out row, out column);

            var cell = CellGrid[row, column];
            if (cell != null)
            {
                var result = ViewManager.GetView(cell).GetPositionInNextLine(dir, position, xCoord);
                if (position != result)
                    return result;

                // Stepping continues while the slot holds the same cell, so rows covered by a
                // row-spanning cell are skipped. Example: from a cell spanning rows 1 and 2,
                // moving forward reads row 2 (same cell) and stops at row 3.
                var next = cell;
                if (dir == LogicalDirection.Forward)
                    while (next == cell)
                        next = CellGrid[++row, column];
                else
                    while (next == cell)
                        next = CellGrid[--row, column];

                if (next != null)
                {
                    var view = ViewManager.GetView(next);
                    var top = view.Origin.Y;
                    // Moving forward aims at the top of the next cell so the caret lands on its
                    // first line. Moving backward adds the cell's container height to aim at its
                    // bottom edge and land on its last line.
                    top += (dir == LogicalDirection.Forward) ? 0 : GetChildContainerSize(view, top).Height;
                    return view.GetPositionFromPoint(new Point(xCoord, top));
                }
            }
            // Reached when the position is in no cell, or when no cell lies past the table edge in
            // that direction.
            return base.GetPositionInNextLine(dir, position, xCoord);
        }

        internal override C1Line GetLine(C1TextPointer position)
        {
            int r, c;
            FindCell(position, out r, out c);

            var cell = CellGrid[r, c];
            if (cell != null)
            {
                return ViewManager.GetView(cell).GetLine(position);
            }
            return base.GetLine(position);
        }

        /// <summary>
        /// Finds which of this table's own cells holds the position. The parent chain is cut at
        /// this table, and the table and any row and row-group elements are dropped; the next
        /// element must be the cell. A position inside a nested table therefore resolves to the
        /// outer cell containing it. Gives -1, -1 when no cell is found or the grid does not
        /// contain it.
        /// </summary>
        private void FindCell(C1TextPointer position, out int row, out int column)
        {
            var parents = position.Element.GetParents().SkipWhile(el => el != Element);
            if (parents.Any())
                parents = parents.Skip(1);
            var cell = parents.SkipWhile(el => el is C1TableRow || el is C1TableRowGroup).FirstOrDefault() as C1TableCell;
            if (cell != null && CellGrid.Find(cell, out row, out column))
                return;
            row = column = -1;
        }

        /// <summary>
        /// Matches x against each column's span from Left to Left + CalcWidth, and y against each
        /// row's span from Top to Top + CalcHeight, both shifted by the table's Origin.
        /// </summary>
        private void FindCell(Point point, out int row, out int column)
        {
            column = Algorithms.FindValue(_columns, i => i.Left + Origin.X, i => i.Left + i.CalcWidth + Origin.X, point.X);
            row = Algorithms.FindValue(_rows, i => i.Top + Origin.Y, i => i.Top + i.CalcHeight + Origin.Y, point.Y);
        }

        /// <summary>
        /// The order matters. Effective widths need FullRecalc's minimum and preferred widths,
        /// DistributeColumns needs the effective widths, and DistributeRows places cells at the
        /// columns' Left offsets. _columns is assigned before distribution and DistributeColumns
        /// changes those same Column objects, so cells laid out in DistributeRows see the final
        /// widths through GetChildAvailableSize.
        /// </summary>
        internal override void Layout(LayoutContext context)
        {
            CellGrid = new CellGrid(Element);
            var availableSize = GetAvailableSize(Origin.Y);
            _columns = FullRecalc(ViewManager, Table, CellGrid);
            CalcEffectiveWidth(ViewManager, Table, _columns, CellGrid);
            DistributeColumns(_columns, availableSize);
            _rows = DistributeRows(context, Table, CellGrid, _columns);

            // The desired width can exceed the available width when the columns' minimum widths do
            // not fit.
            DesiredSize = new Size(_columns.Sum(c => c.CalcWidth), _rows.Sum(r => r.CalcHeight));
        }

        /// <summary>
        /// A cell's available width is the total CalcWidth of the columns it spans, minus its left
        /// and right spacing; the height comes from the table's own available size. The loop stops
        /// at the first column holding a different cell or at the last laid-out column. Example: a
        /// cell over columns of 100 and 80 with spacing 2 on each side gets 176.
        /// </summary>
        internal override Size GetChildAvailableSize(C1TextElementView child, double height)
        {
            int row, col;
            var cell = child.Element as C1TableCell;
            if (cell != null && CellGrid.Find(cell, out row, out col) && col < _columns.Count)
            {
                double width = 0;
                for (int c = col; CellGrid[row, c] == cell && c < _columns.Count; c++)
                    width += _columns[c].CalcWidth;
                var spacing = CellGrid.GetCellSpacing(Table.BorderCollapse, Table.BorderSpacing, row, col);
                width -= spacing.Left + spacing.Right;
                return new Size(width, GetAvailableSize(height).Height);
            }

            return base.GetChildAvailableSize(child, height);
        }

        /// <summary>
        /// Like GetChildAvailableSize, but also sums the heights of the rows the cell spans and
        /// subtracts top and bottom spacing. The result is the box the cell occupies after layout,
        /// and GetPositionInNextLine uses its height to aim at a cell's bottom edge.
        /// </summary>
        internal override Size GetChildContainerSize(C1TextElementView child, double height)
        {
            int row, col;
            var cell = child.Element as C1TableCell;
            if (cell != null && CellGrid.Find(cell, out row, out col) && col < _columns.Count && row < _rows.Count)
            {
                var size = new Size();
                for (int c = col; CellGrid[row, c] == cell; c++)
                    size.Width += _columns[c].CalcWidth;
                for (int r = row; CellGrid[r, col] == cell; r++)
                    size.Height += _rows[r].CalcHeight;
                var spacing = CellGrid.GetCellSpacing(Table.BorderCollapse, Table.BorderSpacing, row, col);
                size.Width -= spacing.Left + spacing.Right;
                size.Height -= spacing.Top + spacing.Bottom;
                return size;
            }
            return base.GetChildContainerSize(child, height);
        }

        #region Distribute rows

        /// <summary>
        /// Lays out each cell at its place and derives row heights. Rows are handled top to bottom
        /// with y as the running top, and a row's height is the largest, rounded up, of its cells'
        /// shares.
        /// </summary>
        private static List<Row> DistributeRows(LayoutContext context, C1Table table, CellGrid cellGrid, List<Column> columns)
        {
            var bc = table.BorderCollapse;
            var bs = table.BorderSpacing;
            var rows = new List<Row>();
            double y = 0;

            for (int r = 0; r < cellGrid.RowCount; r++)
            {
                double maxH = 0;

                for (int c = 0; c < cellGrid.ColumnCount; c++)
                {
                    var cell = cellGrid[r, c];
                    // A null slot ends the scan of this row; later slots in the row are not
                    // examined.
                    if (cell == null)
                        break;
                    var thickness = cellGrid.GetCellSpacing(bc, bs, r, c);
                    var view = context.ViewManager.GetView(cell);
                    // A row-spanning cell is laid out only in its first row; later rows reuse its
                    // computed DesiredSize for their height share.
                    if (cell != cellGrid[r - 1, c])
                    {
                        // The origin is relative to the table and inset by the cell's spacing. The
                        // closure captures p, which is declared inside the loop, so each cell
                        // keeps its own point.
                        var p = new Point(columns[c].Left + thickness.Left, y + thickness.Top);
                        view.DeferredRelativeOrigin = () => p;
                        view.Layout(context);
                    }
                    // A row-spanning cell asks each of its rows for an equal share. Example:
                    // desired height 50 plus spacing 2 and 2, over RowSpan 2, gives 27 per row.
                    double h = (view.DesiredSize.Height + thickness.Top + thickness.Bottom) / cell.RowSpan;
                    // Ceiling keeps row heights whole; a share of 26.5 becomes 27.
                    maxH = Math.Ceiling(Math.Max(maxH, h));

                    // Skips the remaining columns of a column-spanning cell so that cell is
                    // counted once per row.
                    for (; cellGrid[r, c + 1] == cell; c++)
                        ;
                }

                rows.Add(new Row() { CalcHeight = maxH, Top = y });
                y += maxH;
            }

            return rows;
        }

        #endregion

        #region Distribute columns

        /// <summary>
        /// Sets each column's CalcWidth and Left so the columns fill availableSize.Width. total
        /// tracks unassigned width: it falls as width is handed out and rises when width is taken
        /// back. Columns start at their effective minimum. Spare space then goes to percent, pixel,
        /// content-bearing Auto, pixel again and percent again, then to all but empty Auto columns.
        /// If the columns overflow, Auto, then pixel, then percent columns shrink toward their
        /// minimums.
        /// </summary>
        private static void DistributeColumns(List<Column> columns, Size availableSize)
        {
            var width = availableSize.Width;
            if (double.IsPositiveInfinity(width))
            {
                // available width is unbounded, so columns get their preferred widths
                width = Math.Ceiling(columns.Sum(l => l.MaxWidth));
                // With unbounded width the declared units are ignored, and every column is treated
                // as Auto and sized by its preferred width.
                columns.ForEach(l => l.EffWidth = C1TableLength.Auto);
            }
            int c = columns.Count;

            double total = width;
            bool hasPercent = false;
            int auto = 0, pixel = 0;
            double maxAuto = 0, maxPixel = 0, percent = 0;
            double minAuto = 0;
            int noCellsCount = 0;

            // Each column starts at its effective minimum. Counts and sums per unit type feed the
            // later stages; Auto columns with no content are counted separately so the final
            // spread can leave them out.
            for (int i = 0; i < c; i++)
            {
                var min = columns[i].EffMinWidth;
                columns[i].CalcWidth = min;
                total -= min;

                var colWidth = columns[i].EffWidth;
                switch (colWidth.UnitType)
                {
                    case C1TableUnitType.Percent:
                        hasPercent = true;
                        percent += colWidth.Value;
                        break;
                    case C1TableUnitType.Pixel:
                        pixel++;
                        maxPixel += columns[i].EffMaxWidth;
                        break;
                    case C1TableUnitType.Auto:
                        if (columns[i].EmptyCellsOnly)
                            noCellsCount++;
                        else
                        {
                            auto++;
                            maxAuto += columns[i].EffMaxWidth;
                            minAuto += min;
                        }
                        break;
                }
            }

            if (total > 0)
            {
                if (hasPercent)
                {
                    //  count % percent
                    for (int i = 0; i < c; i++)
                    {
                        var colWidth = columns[i].EffWidth;
                        if (colWidth.IsPercent)
                        {
                            // A percent column gets its share of the whole width, never less than
                            // its minimum. Example: width 500 and 20% gives 100, or the minimum if
                            // that is larger.
                            var calcW = Math.Max(columns[i].EffMinWidth, width * colWidth.Value / 100);

                            total += columns[i].CalcWidth - calcW;
                            columns[i].CalcWidth = calcW;
                        }
                    }

                    // When percentages total more than 100, the excess share of the width is taken
                    // back from percent columns, rightmost first, each no lower than its minimum.
                    // Example: width 400 with two 60% columns gives 240 each; the excess 20% is
                    // 80, so the right column drops to 160 and the left keeps 240.
                    if (percent > 100)
                    {
                        // larget width for % cells is guaranteed
                        var largeTotal = width * (percent - 100) / 100;

                        for (int i = c - 1; i >= 0; i--)
                        {
                            if (columns[i].EffWidth.IsPercent)
                            {
                                var cellW = columns[i].CalcWidth;
                                var value = Math.Min(cellW, largeTotal);
                                largeTotal -= value;

                                var calcW = Math.Max(columns[i].EffMinWidth, cellW - value);

                                total += cellW - calcW;
                                columns[i].CalcWidth = calcW;
                            }
                        }
                    }
                }
            }

            if (total > 0)
            {
                //  give extra space to cells that don't fill width
                for (int i = 0; i < c; i++)
                {
                    var colWidth = columns[i].EffWidth;
                    // A pixel column is raised to its declared width when that is larger. total
                    // may go negative here, which the shrinking stage below handles.
                    if (colWidth.IsAbsolute && colWidth.Value > columns[i].CalcWidth)
                    {
                        total += columns[i].CalcWidth - colWidth.Value;
                        columns[i].CalcWidth = colWidth.Value;
                    }
                }
            }

            if (total > 0 && auto > 0)
            {
                // Adding minAuto back returns the Auto columns' minimums to the pool, which is
                // then shared out in proportion to preferred widths. total and maxAuto both drop
                // after each column, so the last Auto column takes the rest. Example: a pool of
                // 300 with preferred widths 100 and 200 gives 100, then 200 of the remaining 200.
                total += minAuto;

                for (int i = 0; i < c; i++)
                {
                    var colWidth = columns[i].EffWidth;
                    if (colWidth.IsAuto && maxAuto > 0 && !columns[i].EmptyCellsOnly)
                    {
                        // The current width wins when larger, so no Auto column drops below its
                        // minimum here.
                        var calcW = Math.Max(columns[i].CalcWidth, total * columns[i].EffMaxWidth / maxAuto);
                        total -= calcW;
                        maxAuto -= columns[i].EffMaxWidth;

                        columns[i].CalcWidth = calcW;
                    }
                }
            }

            if (total > 0 && pixel > 0)
            {
                for (int i = 0; i < c; i++)
                {
                    var colWidth = columns[i].EffWidth;
                    if (colWidth.IsAbsolute)
                    {
                        // Leftover space is added to pixel columns in proportion to their
                        // effective maximum widths, with the last one taking the rest.
                        var calcW = total * columns[i].EffMaxWidth / maxPixel;
                        total -= calcW;
                        maxPixel -= columns[i].EffMaxWidth;
                        columns[i].CalcWidth += calcW;
                    }
                }
            }

            if (total > 0 && percent < 100)
            {
                for (int i = 0; i < c; i++)
                {
                    var colWidth = columns[i].EffWidth;
                    if (colWidth.IsPercent)
                    {
                        // Space still left is added to percent columns in proportion to their
                        // percentages, but only when those total under 100.
                        var calcW = total * colWidth.Value / (percent);
                        total -= calcW;
                        percent -= colWidth.Value;

                        columns[i].CalcWidth += calcW;

                        if (total <= 0 || percent <= 0)
                            break;
                    }
                }
            }

            if (total > 0 && c > noCellsCount)
            {
                //  for auto cells that contain some content
                int count = c - noCellsCount;
                // Remaining space is split equally over every column except empty Auto ones,
                // walking from the right. count drops after each column, so the leftmost of them
                // takes the remainder. Example: 90 over three columns gives 90/3, 60/2 and 30/1,
                // so 30 each.
                for (int i = c; i-- > 0; )
                {
                    if (!columns[i].EffWidth.IsAuto || !columns[i].EmptyCellsOnly)
                    {
                        var calcW = total / count;
                        total -= calcW;
                        count--;
                        columns[i].CalcWidth += calcW;
                    }
                }
            }

            // A negative total means the columns exceed the width. Each group shrinks in
            // proportion to how far its columns sit above their effective minimums, walking from
            // the right and stopping once the deficit is cleared. If all groups reach their
            // minimums, the table stays wider than the available width.
            if (total < 0)
            {
                //  shrink cells if they occupy to many space

                //  first try to shrink auto cells
                if (total < 0)
                {
                    var totalAutoLarge = 0d;
                    for (int i = c - 1; i >= 0; i--)
                    {
                        var colWidth = columns[i].EffWidth;
                        if (colWidth.IsAuto)
                        {
                            totalAutoLarge += (columns[i].CalcWidth - columns[i].EffMinWidth);
                        }
                    }

                    // Example: a deficit of 30, with Auto slack of 40 on the right column and 20
                    // on the left, gives -30*40/60 = -20 and then -10*20/20 = -10, clearing the
                    // deficit.
                    for (int i = c - 1; i >= 0 && totalAutoLarge > 0; i--)
                    {
                        var colWidth = columns[i].EffWidth;
                        if (colWidth.IsAuto)
                        {
                            var autoLarge = columns[i].CalcWidth - columns[i].EffMinWidth;
                            var calcW = total * autoLarge / totalAutoLarge;
                            columns[i].CalcWidth += calcW;
                            total -= calcW;
                            totalAutoLarge -= autoLarge;

                            if (total >= 0)
                                break;
                        }
                    }
                }

                //  shrink pixel cells
                if (total < 0)
                {
                    // Pixel columns give up width only after Auto columns run out of slack.
                    var totalPixelLarge = 0d;
                    for (int i = c - 1; i >= 0; i--)
                    {
                        var colWidth = columns[i].EffWidth;
                        if (colWidth.IsAbsolute)
                        {
                            totalPixelLarge += (columns[i].CalcWidth - columns[i].EffMinWidth);
                        }
                    }

                    for (int i = c - 1; i >= 0 && totalPixelLarge > 0; i--)
                    {
                        var colWidth = columns[i].EffWidth;
                        if (colWidth.IsAbsolute)
                        {
                            var pixelLarge = columns[i].CalcWidth - columns[i].EffMinWidth;
                            var calcW = total * pixelLarge / totalPixelLarge;
                            columns[i].CalcWidth += calcW;
                            total -= calcW;
                            totalPixelLarge -= pixelLarge;

                            if (total >= 0)
                                break;
                        }
                    }
                }

                //  shrink percent cells
                if (total < 0)
                {
                    // Percent columns are the last to shrink.
                    var totalPercentLarge = 0d;
                    for (int i = c - 1; i >= 0; i--)
                    {
                        var colWidth = columns[i].EffWidth;
                        if (colWidth.IsPercent)
                        {
                            totalPercentLarge += (columns[i].CalcWidth - columns[i].EffMinWidth);
                        }
                    }

                    for (int i = c - 1; i >= 0 && totalPercentLarge > 0; i--)
                    {
                        var colWidth = columns[i].EffWidth;
                        if (colWidth.IsPercent)
                        {
                            var percentLarge = columns[i].CalcWidth - columns[i].EffMinWidth;
                            var calcW = total * percentLarge / totalPercentLarge;
                            columns[i].CalcWidth += calcW;
                            total -= calcW;
                            totalPercentLarge -= percentLarge;

                            if (total >= 0)
                                break;
                        }
                    }
                }
            }

            // Left offsets are running sums of the final widths, starting at zero at the table's
            // left edge.
            var left = 0d;
            foreach (var column in columns)
            {
                column.Left = left;
                left += column.CalcWidth;
            }
        }

        // Used to prepare data for column size recalc
        private static List<Column> FullRecalc(C1RichTextViewManager viewManager, C1Table table, CellGrid cellGrid)
        {
            var columns = new List<Column>();

            // The count covers both declared columns and grid columns, so declared columns without
            // cells and cells beyond the declarations each get an entry.
            int count = Math.Max(table.Columns.Count(), cellGrid.ColumnCount);
            for (int i = 0; i < count; i++)
            {
                columns.Add(new Column()
                {
                    Width = table.Columns.Count > i ? table.Columns[i].Width : C1TableLength.Auto
                });
            }

            // Each cell is considered once, at its top-left slot. It is laid out only when the
            // view manager reports the layout at the position just past the cell's end as invalid,
            // so RecalcColumn reads MinimumWidth and PreferredWidth from laid-out views.
            for (int r = 0; r < cellGrid.RowCount; r++)
            {
                for (int c = 0; c < cellGrid.ColumnCount; c++)
                {
                    var cell = cellGrid[r, c];
                    if (cell == null)
                        continue;
                    if (cell != cellGrid[r - 1, c] && cell != cellGrid[r, c - 1])
                    {
                        var view = viewManager.GetView(cell);
                        if (!viewManager.ValidLayout(cell.ContentEnd.GetPositionAtOffset(1)))
                        {
                            view.Layout(new LayoutContext(viewManager));
                        }
                    }
                }
            }

            for (int i = 0; i < count; i++)
            {
                RecalcColumn(viewManager, cellGrid, i, columns[i]);
            }

            return columns;
        }

        /// <summary>
        /// Computes one column's MinWidth and MaxWidth from the cells that fit in a single column.
        /// A column-spanning cell adds only 1 (or a 0 minimum when empty) at its first column, and
        /// CalcEffectiveWidth spreads its real widths. A cell with children, a non-zero border or
        /// padding clears EmptyCellsOnly, and a spanning cell does so for each column it covers.
        /// </summary>
        private static void RecalcColumn(C1RichTextViewManager viewManager, CellGrid cellGrid, int colIndex, Column column)
        {
            for (int r = 0; r < cellGrid.RowCount; r++)
            {
                var cell = cellGrid[r, colIndex];
                if ((cell != null) && (cell.Children.Count > 0 || cell.BorderThickness != new Thickness() || cell.Padding != new Thickness()))
                    column.EmptyCellsOnly = false;

                // Slots that continue a cell from the column to the left are skipped, so a
                // spanning cell is measured only at its start column.
                if (colIndex > 0 && cellGrid[r, colIndex - 1] == cell)
                    continue;

                if (cell != null && cell.ColumnSpan == 1)
                {
                    var view = viewManager.GetView(cell);
                    // A non-empty cell forces a minimum of at least 1, and any cell a maximum of
                    // at least 1, even when its view reports zero.
                    column.MinWidth = Math.Max(column.MinWidth, Math.Max((cell != null && (cell.Children.Count > 0 || cell.BorderThickness != new Thickness() || cell.Padding != new Thickness())) ? 1d : 0d, view.MinimumWidth));
                    column.MaxWidth = Math.Max(column.MaxWidth, Math.Max(1d, view.PreferredWidth));
                }
                else if (cell != null)
                {
                    if(colIndex == 0 || cellGrid[r, colIndex - 1] != cell)
                    {
                        column.MinWidth = Math.Max(column.MinWidth, (cell != null && (cell.Children.Count > 0 || cell.BorderThickness != new Thickness() || cell.Padding != new Thickness())) ? 1d : 0d);
                        column.MaxWidth = Math.Max(column.MaxWidth, 1d);
                    }
                }
            }
            // Keeps MaxWidth at or above MinWidth; a minimum of 120 with a maximum of 80 leaves
            // both at 120.
            column.MaxWidth = Math.Max(column.MaxWidth, column.MinWidth);
        }

        /// <summary>
        /// Copies declared, minimum and maximum widths into the Eff* fields. Then, for every
        /// column-spanning cell, it raises the effective widths of the columns it covers when the
        /// cell needs more than those columns together give.
        /// </summary>
        private static void CalcEffectiveWidth(C1RichTextViewManager viewManager, C1Table table, List<Column> columns, CellGrid cellGrid)
        {
            double onePass = 0.0;
            // Under border-collapse there is no spacing between cells to account for.
            double spacingW = table.BorderCollapse ? 0 : table.BorderSpacing.Width;

            foreach (var col in columns)
            {
                col.EffWidth = col.Width;
                col.EffMinWidth = col.MinWidth;
                col.EffMaxWidth = col.MaxWidth;
            }

            //  1st pass: distribute cells that span more than one column

            foreach (C1TableCell cell in cellGrid.ColSpanCells)
            {
                C1TextElementView view = viewManager.GetView(cell);
                int span = cell.ColumnSpan;
                var neighbors = cell.Parent.Children;
                // The start column is the sum of ColumnSpan over the cells before this one in the
                // same row element. Example: earlier siblings spanning 1 and 2 put the cell at
                // column 3.
                int currentCol = neighbors.TakeWhile(e => e != cell).OfType<C1TableCell>().Sum(c => c.ColumnSpan);
                C1TableLength totalWidth = columns[currentCol].Width;
                int startCol = currentCol;

                //  retrieve effective cell values
                double minW = view.MinimumWidth + spacingW;
                // minW and maxW start with one spacing added and lose one spacing per spanned
                // column, so the net subtracts span - 1 spacings. Example: minimum 100, span 3 and
                // spacing 2 give 96.
                double maxW = view.PreferredWidth + spacingW;
                double sumPercent = 0.0;
                double sumMinW = 0.0;
                double sumMaxW = 0.0;
                bool sameValues = true;
                bool hasAutoCols = false;
                bool noCellsOnly = true;

                // The walk stops at the cell's span or the last column. It sums the columns'
                // declared percents and effective minimum and maximum widths, and notes whether
                // any column is Auto or holds content.
                while (currentCol < columns.Count && span > 0)
                {
                    switch (columns[currentCol].Width.UnitType)
                    {
                        case C1TableUnitType.Percent:
                            sumPercent += columns[currentCol].Width.Value;
                            break;
                        case C1TableUnitType.Auto:
                            hasAutoCols = true;
                            break;
                    }
                    if (!columns[currentCol].EmptyCellsOnly)
                        noCellsOnly = false;
                    span--;
                    sumMinW += columns[currentCol].EffMinWidth;
                    sumMaxW += columns[currentCol].EffMaxWidth;

                    currentCol++;

                    minW -= spacingW;
                    maxW -= spacingW;
                }

                // if cell width is percent, and total percent width of columns is greater than the cell width
                // or minimum width (for column widths) is greater than the cell (remove to distribute the cell among columns)
                // not enough space then unset the total width for this cell to keep calculations simple
                if (totalWidth.IsPercent && (sumPercent > totalWidth.Value || sameValues))
                    totalWidth = C1TableLength.Auto;

                // try to distribute large percentages
                if (totalWidth.IsPercent)
                {
                    // cell percent width is less or equal to 100
                    // calculate percents for this cell proportionaly to cell size
                    double minMax = Math.Max(sumMaxW, maxW);
                    onePass = Math.Max(onePass, minMax * 100 / totalWidth.Value);
                    double remainingW = totalWidth.Value - sumPercent;
                    double tmpMaxW = 0.0;

                    for (int i = startCol; i < currentCol; i++)
                    {
                        if (columns[i].EffWidth.IsPercent)
                            continue;

                        tmpMaxW += columns[i].EffMaxWidth;
                    }

                    for (int i = startCol; (i < currentCol) && (tmpMaxW > 0); i++)
                    {
                        if (!columns[i].EffWidth.IsPercent)
                        {
                            int width = (int)((remainingW * columns[i].EffMaxWidth) / tmpMaxW);
                            tmpMaxW -= columns[i].EffMaxWidth;
                            remainingW -= width;

                            if (width > 0)
                            {
                                columns[i].EffWidth = new C1TableLength(width, C1TableUnitType.Percent);
                            }
                            else
                            {
                                columns[i].EffWidth = C1TableLength.Auto;
                            }
                        }
                    }
                }

                // try to distribute extra space for auto width columns
                if (minW > sumMinW)
                {
                    // Extra minimum width goes only to ranges with an Auto column. It is spread in
                    // proportion to effective maximum widths and capped by the remaining deficit,
                    // so the minimums add up to minW.
                    double tmpMaxW = sumMaxW;
                    double tmpMinW = sumMinW;

                    if (hasAutoCols)
                    {
                        for (int i = startCol; (tmpMaxW >= 0) && (i < currentCol) && (tmpMinW < minW); i++)
                        {
                            // Example: minW 150 over columns with minimums 40 and 40 and maximums
                            // 100 and 200. The first becomes max(40, 150*100/300) = 50, leaving
                            // 100. The second becomes max(40, 100*200/200) = 100, within its cap
                            // of 40 + 60.
                            double newMin = Math.Max(columns[i].EffMinWidth,
                                            (tmpMaxW > 0) ? (minW * columns[i].EffMaxWidth / tmpMaxW) : minW);
                            newMin = Math.Min(columns[i].EffMinWidth + (minW - tmpMinW), newMin);

                            tmpMaxW -= columns[i].EffMaxWidth;
                            tmpMinW -= columns[i].EffMinWidth;
                            minW -= newMin;
                            columns[i].EffMinWidth = newMin;
                        }
                    }
                }

                if (!totalWidth.IsPercent)
                {
                    // try to modify the maximal widths in the same way
                    if (maxW > sumMaxW)
                    {
                        // Extra preferred width is spread in proportion to current effective
                        // maximums. Example: maxW 300 over maximums 100 and 50 gives 200, then
                        // 100.
                        double tmpMaxW = sumMaxW;

                        for (int i = startCol; (tmpMaxW >= 0) && (i < currentCol); i++)
                        {
                            double newMax = Math.Max(columns[i].EffMaxWidth,
                                            (tmpMaxW > 0) ? (maxW * columns[i].EffMaxWidth / tmpMaxW) : maxW);

                            tmpMaxW -= columns[i].EffMaxWidth;
                            maxW -= newMax;
                            columns[i].EffMaxWidth = newMax;
                        }
                    }
                }
                else
                {
                    // keep maximal width greater or equal to minimal width
                    for (int i = startCol; i < currentCol; i++)
                        columns[i].MaxWidth = Math.Max(columns[i].MaxWidth, columns[i].MinWidth);
                }

                // When none of the spanned columns holds content, all are marked as holding some,
                // so they still receive space in DistributeColumns' final spread.
                if (noCellsOnly)
                {
                    for (int i = startCol; i < currentCol; i++)
                        columns[i].EmptyCellsOnly = false;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// The base painting comes first; collapsed borders are painted afterwards as a separate
        /// layer.
        /// </summary>
        internal override void PaintOverride(C1PaintingContext context)
        {
            base.PaintOverride(context);
            if(Table.BorderCollapse)
                PaintBorders(context);
        }

        /// <summary>
        /// Walks every grid-line intersection, including one past the last row and column. At each,
        /// it asks CellGrid for the border between the slot and the slot above, and between the
        /// slot and the slot to its left. Each border is drawn as a line along that slot's top or
        /// left edge.
        /// </summary>
        private void PaintBorders(C1PaintingContext context)
        {
            var canvas = new Canvas();

            // Coordinates and thickness are rounded to whole pixels. The z-index is the thickness
            // times 100, e.g. 150 for 1.5, so thicker borders stack above thinner ones where lines
            // cross.
            Action<BorderSide, Point, Point> addLine = (bd, p1, p2) =>
            {
                var line = new Line()
                {
                    Stroke = bd.Source.BorderBrush,
                    StrokeThickness = Math.Round(bd.Thickness),
                    X1 = Math.Round(p1.X),
                    Y1 = Math.Round(p1.Y),
                    X2 = Math.Round(p2.X),
                    Y2 = Math.Round(p2.Y)
                };
                canvas.Children.Add(line);
                Canvas.SetZIndex(line, (int)(bd.Thickness * 100));
            };

            double y = 0;
            for (int r = 0; r <= CellGrid.RowCount; r++)
            {
                double x = 0;
                for (int c= 0; c <= CellGrid.ColumnCount; c++)
                {
                    var horizontalBorder = CellGrid.GetBorder(r - 1, c, r, c);
                    var verticalBorder = CellGrid.GetBorder(r, c - 1, r, c);
                    if (horizontalBorder != null)
                    {
                        // The horizontal line reaches half the source's left and right border
                        // thickness past the slot, so it meets the vertical lines at the corners.
                        addLine(horizontalBorder, new Point(x - horizontalBorder.Source.BorderThickness.Left / 2, y), 
                                                  new Point(x + _columns[c].CalcWidth + horizontalBorder.Source.BorderThickness.Right / 2, y));
                    }
                    if (verticalBorder != null)
                    {
                        // The vertical line likewise reaches half the source's top and bottom
                        // thickness past the slot.
                        addLine(verticalBorder, new Point(x, y - verticalBorder.Source.BorderThickness.Top/ 2), 
                                                new Point(x, y + _rows[r].CalcHeight + verticalBorder.Source.BorderThickness.Bottom / 2));
                    }

                    // x and y advance only inside the grid, so the extra last iteration stays at
                    // the table's right or bottom edge.
                    if (c < CellGrid.ColumnCount)
                        x += _columns[c].CalcWidth;
                }
                if (r < CellGrid.RowCount)
                    y += _rows[r].CalcHeight;
            }

            // The line coordinates are relative to the table, so the canvas is painted at the
            // table's origin.
            var o = this.Origin;
            context.Presenter.Paint(o.X, o.Y, true, canvas);
        }
    }
}
