/*
 * Builds a table's layout grid from its element tree and answers cell, border and spacing queries
 * on it. The constructor walks row groups, rows and cells in order. It places each cell in every
 * slot its spans cover and skips slots already taken by row spans from above. After each cell,
 * row, row group and finally the whole table, it offers the borders around that region, and each
 * edge keeps the side that ranks highest. Cells and borders share one jagged list of lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox {
	// doesn't rely on DependencyProperty changes
	class CellGrid {
		// odd "coordinates" are allocated for cells, even ones are for spacing.
		readonly List<List<object>> _grid = new List<List<object>>();
		List<C1TableCell> _colSpanCells = new List<C1TableCell>();

		public CellGrid(C1TextElement el) {
			int row = 0;

			foreach (var rowGroup in GroupSequences<C1TableRowGroup>(el.Children)) {
				int groupStart = row;

				foreach (var rowEntry in GroupSequences<C1TableRow>(rowGroup.Value)) {
					int col = 0;

					foreach (var cell in rowEntry.Value) {
						var tableCell = cell as C1TableCell;
						if (tableCell != null) {
							// Skips slots filled by an earlier row's RowSpan, so the cell starts
							// at the first free column.
							while (this[row, col] != null)
								col++;

							int i;
							// i ends as the number of columns really taken, because the span stops
							// at an occupied slot, e.g. ColumnSpan 3 meeting a taken slot at col+2
							// gives i = 2.
							for (i = 0; i < tableCell.ColumnSpan && this[row, col + i] == null; i++)
								for (int j = 0; j < tableCell.RowSpan; j++)
									this[row + j, col + i] = tableCell;

							if (i > 1)
								_colSpanCells.Add(tableCell);

							CollapseBorders(row, col, tableCell.RowSpan, i, cell);

							col += i;
						}
					}

					// The row competes as a region from column 0 through the last column filled.
					CollapseBorders(row, 0, 1, col, rowEntry.Key);
					row++;
				}

				// find the longest row in the row group
				int maxColSpan = 0;
				// A row list whose last cell is in column c, with its right border set, has length
				// 2c+3, so (Count - 1) / 2 gives c + 1; the bound check skips rows that stored
				// nothing.
				for(int j = groupStart; j < row && 2 * j + 1 < _grid.Count; j++)
					maxColSpan = Math.Max((_grid[2 * j + 1].Count - 1) / 2, maxColSpan);

				// treat the row group as a large cell spanning all rows crossing its lifetime and ColumnCount columns
				CollapseBorders(groupStart, 0, row - groupStart, maxColSpan, rowGroup.Key);
			}

			// The last stored row is the bottom border row 2R, so a Count of 2R+1 gives R; an
			// empty grid gives (0 - 1) / 2 = 0 by truncation.
			RowCount = (_grid.Count - 1) / 2;
			ColumnCount = _grid.Any() ? (_grid.Max(r => r.Count) - 1) / 2 : 0;
			CollapseBorders(0, 0, RowCount, ColumnCount, el);

			_colSpanCells = _colSpanCells.OrderBy(c => c.ColumnSpan).ToList();

		}

		public IEnumerable<C1TableCell> ColSpanCells {
			get {
				return _colSpanCells;
			}
		}

		public int RowCount {
			get;
			private set;
		}

		/// <summary>
		/// Number of columns, i.e., half the length of the longest row.
		/// </summary>
		public int ColumnCount {
			get;
			private set;
		}

		/// <summary>
		/// Coordinates of a cell in the coordinate grid: (row, column).
		/// </summary>
		/// <param name="row">row index, [0, <see cref="RowCount"/>).</param>
		/// <param name="col">column index, [0, <see cref="ColumnCount"/>).</param>
		/// <returns>the cell occupying this position in the grid or <c>null</c>.</returns>
		public C1TableCell this[int row, int col] {
			get {
				int r, c;
				FixCellCoord(row, col, out r, out c);
				return RawGet(r, c) as C1TableCell;
			}
			private set {
				int r, c;
				FixCellCoord(row, col, out r, out c);
				RawSet(r, c, value);
			}
		}

		public bool Find(C1TableCell cell, out int cellRow, out int cellCol) {
			for (int row = 0; row < RowCount; row++)
				for (int col = 0; col < ColumnCount; col++)
					if (this[row, col] == cell) {
						cellRow = row;
						cellCol = col;
						return true;
					}
			cellRow = cellCol = 0;
			return false;
		}

		/// <summary>
		/// Walks outward while neighbours hold the same cell to find its full span, then takes the
		/// largest value along each side. Collapsed borders give half the winning thickness, shared
		/// with the neighbour; otherwise a side gets the full spacing next to an empty slot or the
		/// table edge and half next to another cell, e.g. Width 4 gives Left 4 in the first column
		/// and 2 between cells.
		/// </summary>
		public Thickness GetCellSpacing(bool collapse, Size spacing, int row, int col) {
			C1TableCell cell = this[row, col];

			int rowStart = row, rowEnd = row;
			int colStart = col, colEnd = col;

			for(; cell == this[rowStart - 1, col]; rowStart--)
				;
			for(; cell == this[rowEnd + 1, col]; rowEnd++)
				;
			for(; cell == this[row, colStart - 1]; colStart--)
				;
			for(; cell == this[row, colEnd + 1]; colEnd++)
				;

			Func<int, int, int, int, double> sideSpacing = (r, c, dr, dc) => collapse ? GetBorder(r, c, r + dr, c + dc).Thickness / 2 : (dr == 0 ? spacing.Width : spacing.Height) * (this[r + dr, c + dc] == null ? 1 : 0.5);

			Thickness ret = new Thickness();
			for(int i = rowStart; i <= rowEnd; i++) {
				ret.Left = Math.Max(ret.Left, sideSpacing(i, colStart, 0, -1));
				ret.Right = Math.Max(ret.Right, sideSpacing(i, colEnd, 0, 1));
			}

			for(int j = colStart; j <= colEnd; j++) {
				ret.Top = Math.Max(ret.Top, sideSpacing(rowStart, j, -1, 0));
				ret.Bottom = Math.Max(ret.Bottom, sideSpacing(rowEnd, j, 1, 0));
			}

			return ret;
		}

		/// <summary>
		/// Two slots of one spanned cell have no border between them, so null comes back; otherwise
		/// the stored winning side, or null if none was offered.
		/// </summary>
		public BorderSide GetBorder(int row1, int col1, int row2, int col2) {
			C1TableCell cell = this[row1, col1];
			if (cell != null && cell == this[row2, col2])
				return null;

			int r, c;
			FixBorderCoord(row1, col1, row2, col2, out r, out c);
			return RawGet(r, c) as BorderSide;
		}

		void CollapseBorders(int rowStart, int colStart, int rowSpan, int colSpan, C1TextElement source) {
			for (int i = rowStart; i < rowStart + rowSpan; i++) {
				CollapseBorder(i, colStart, i, colStart - 1, new BorderSide(source, Dock.Left));
				CollapseBorder(i, colStart + colSpan - 1, i, colStart + colSpan, new BorderSide(source, Dock.Right));
			}

			for (int j = colStart; j < colStart + colSpan; j++) {
				CollapseBorder(rowStart, j, rowStart - 1, j, new BorderSide(source, Dock.Top));
				CollapseBorder(rowStart + rowSpan - 1, j, rowStart + rowSpan, j, new BorderSide(source, Dock.Bottom));
			}
		}

		/// <summary>
		/// Replaces the stored side only when the new one ranks strictly higher, so on a full tie
		/// the side offered first stays.
		/// </summary>
		void CollapseBorder(int row1, int col1, int row2, int col2, BorderSide border) {
			int r, c;
			FixBorderCoord(row1, col1, row2, col2, out r, out c);
			BorderSide oldBorder = RawGet(r, c) as BorderSide;
			if (oldBorder == null || border.CompareTo(oldBorder) > 0)
				RawSet(r, c, border);
		}

		void RawSet(int row, int col, object value) {
			while (_grid.Count <= row)
				_grid.Add(new List<object>());

			List<object> rowList = _grid[row];
			while (rowList.Count <= col)
				rowList.Add(null);

			rowList[col] = value;
		}

		/// <summary>
		/// Reads outside the stored range, negative indices included, return null, which stops the
		/// span walks in GetCellSpacing at the table edges.
		/// </summary>
		object RawGet(int row, int col) {
			if (row >= 0 && row < _grid.Count) {
				var rowList = _grid[row];
				if (col >= 0 && col < rowList.Count)
					return rowList[col];
			}

			return null;
		}

		static void FixCellCoord(int row, int col, out int outRow, out int outCol) {
			outRow = row * 2 + 1;
			outCol = col * 2 + 1;
		}

		static void FixBorderCoord(int row1, int col1, int row2, int col2, out int outRow, out int outCol) {
			outRow = row1 + row2 + 1;
			outCol = col1 + col2 + 1;
		}

		/// <summary>
		/// Only two neighbouring non-T elements may share a group, so each T stands alone; a group
		/// led by a T yields it with its children, and any other run is wrapped in a new T.
		/// </summary>
		static IEnumerable<KeyValuePair<T, IEnumerable<C1TextElement>>> GroupSequences<T>(IEnumerable<C1TextElement> els) where T : C1TextElement, new() {
			return Algorithms.GroupSequences<C1TextElement>(els, (e1, e2) => !(e1 is T) && !(e2 is T))
				.Select(group => group.First() is T
					? new KeyValuePair<T, IEnumerable<C1TextElement>>(group.First() as T, group.First().Children)
					: new KeyValuePair<T, IEnumerable<C1TextElement>>(new T(), group));
		}
	}

	class BorderSide : IComparable<BorderSide> {
		static readonly List<Type> _typePrecedence = new List<Type> { typeof(C1Table), typeof(C1TableRowGroup), typeof(C1TableRow), typeof(C1TableCell) };

		public BorderSide(C1TextElement source, Dock side) {
			Source = source;
			Side = side;

			switch(Side) {
				case Dock.Left:
					Thickness = Source.BorderThickness.Left;
					break;
				case Dock.Right:
					Thickness = Source.BorderThickness.Right;
					break;
				case Dock.Top:
					Thickness = Source.BorderThickness.Top;
					break;
				case Dock.Bottom:
					Thickness = Source.BorderThickness.Bottom;
					break;
			}
		}

		public C1TextElement Source {
			get;
			private set;
		}

		public Dock Side {
			get;
			private set;
		}

		public double Thickness {
			get;
			private set;
		}

		/// <summary>
		/// Thicker ranks first; at equal thickness cells outrank rows, rows outrank groups and
		/// groups outrank the table, with an unlisted type (index -1) lowest; at equal type the
		/// element starting earlier in the document ranks higher.
		/// </summary>
		public int CompareTo(BorderSide other) {
			// compare thicknesses
			int c = Thickness.CompareTo(other.Thickness);
			if (c != 0)
				return c;

			// compare types
			c = _typePrecedence.IndexOf(Source.GetType()).CompareTo(_typePrecedence.IndexOf(other.Source.GetType()));
			if (c != 0)
				return c;

			// compare TextPointers
			// more top and to left of the tree has precendence
			return -Source.ContentStart.CompareTo(other.Source.ContentStart);
		}
	}
}
