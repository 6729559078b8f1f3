/*
 * Flows child elements left to right in rows, starting a new row when the next child would
 * overflow the available width. Measure and arrange share one Layout pass: measure gives each
 * child unbounded space and reports the total size, and arrange places each child at its row
 * offset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System;

namespace C1.Silverlight.RichTextBox
{
	public class C1PagesPanel : Panel
	{
		protected override Size MeasureOverride(Size availableSize)
		{
			// During measure, the wrap width comes from the nearest ScrollPresenter ancestor when
			// there is one, rather than from the measure constraint.
			var parent = this.GetAllParents().FirstOrDefault(el => (el is ScrollPresenter)) as ScrollPresenter;

			return (Layout(parent != null ? parent.AvailableWidth : availableSize.Width, true));
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			return Layout(finalSize.Width, false);
		}

		private Size Layout(double availableWidth, bool measure)
		{
			double top = 0;
			double desiredWidth = 0;
			Size currentRowSize = new Size();
			for(int i = 0; i < Children.Count; i++)
			{
				UIElement child = Children[i];
				if(measure)
					child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				// A row breaks only if it already holds something, so a child wider than the whole
				// width still gets its own row. Example: width 100 and children 60 then 50 wide
				// put the second child on a new row.
				if(currentRowSize.Width + child.DesiredSize.Width > availableWidth && currentRowSize.Width > 0)
				{
					top += currentRowSize.Height;
					desiredWidth = Math.Max(desiredWidth, currentRowSize.Width);
					currentRowSize = new Size();
				}
				if(!measure)
					child.Arrange(new Rect(new Point(currentRowSize.Width, top), child.DesiredSize));
				currentRowSize.Width += child.DesiredSize.Width;
				currentRowSize.Height = Math.Max(currentRowSize.Height, child.DesiredSize.Height);
			}
			// Width is the widest row and height is the sum of all row heights.
			return new Size(Math.Max(desiredWidth, currentRowSize.Width), top + currentRowSize.Height);
		}
	}
}
