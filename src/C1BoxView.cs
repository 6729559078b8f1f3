/*
 * Wraps one content view in a box made from its element's margin, border and padding. Layout
 * places each child at an origin shifted by the left and top margin, border and padding, and grows
 * the desired size by the whole box on both axes; a collapsed element puts children at zero and
 * adds no box. Painting draws one Border inside the margins when a background or border brush is
 * set, then paints the children over it. Child available and container sizes are shrunk by the box
 * so the content lays out inside it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox
{
	public class C1BoxView : C1TextElementView
	{
		public C1BoxView(C1TextElementView content)
			: base(content.ViewManager, content.Element)
		{
			Expand = true;
			Content = content;

			AddInternalChild(content);
		}
		/// <summary>
		/// When true, the painted border fills the container size at this view's origin instead of
		/// only the desired size.
		/// </summary>
		internal bool Expand { get; set; }

		private Thickness Margin
		{
			get { return Element.Margin.MakePositive(); }
		}

		private Thickness Padding
		{
			get { return Element.Padding.MakePositive(); }
		}

		private Thickness Border
		{
			get { return Element.BorderThickness.MakePositive(); }
		}

		/// <summary>
		/// Content's minimum width plus the full horizontal box, so the box never squeezes its
		/// content below its own minimum.
		/// </summary>
		internal override double MinimumWidth
		{
			get
			{
				return Content.MinimumWidth + HorizontalBox;
			}
		}

		internal override double PreferredWidth
		{
			get
			{
				return Content.PreferredWidth + HorizontalBox;
			}
		}

		internal override void Layout(LayoutContext context)
		{
			if (!Element.IsCollapsed)
			{

				Point relativeOrigin = new Point(
					Margin.Left + Border.Left + Padding.Left, Margin.Top + Border.Top + Padding.Top);
				Size desired = new Size();

				foreach (C1TextElementView child in Children)
				{
					// The origin is handed over as a deferred function; each closure captures the
					// local computed before the loop.
					child.DeferredRelativeOrigin = () => relativeOrigin;
					child.Layout(context);
					desired = new Size(
						Math.Max(desired.Width, child.DesiredSize.Width),
						Math.Max(desired.Height, child.DesiredSize.Height));
				}

				// Example: children up to 100x40 with margin 2, border 1 and padding 3 on every
				// side give 112x52.
				DesiredSize = AddBox(desired);
			}
			else
			{
				Size desired = new Size();

				Point relativeOrigin = new Point();
				foreach (C1TextElementView child in Children)
				{
					child.DeferredRelativeOrigin = () => relativeOrigin;
					child.Layout(context);
					desired = new Size(
						Math.Max(desired.Width, child.DesiredSize.Width),
						Math.Max(desired.Height, child.DesiredSize.Height));
				}

				// Collapsed elements report only their children's size, with no margin, border or
				// padding.
				DesiredSize = desired;
			}
		}

		internal override void PaintOverride(C1PaintingContext context)
		{
			Brush background = Element.Background;
			Brush borderBrush = Element.BorderBrush;

			// With neither brush set, nothing is drawn for the box itself and only the children
			// are painted.
			if (background != null || borderBrush != null)
			{
				Size containerSize = Expand ? GetContainerSize(Origin.Y) : DesiredSize;
				Point origin = Origin;

				// The Border starts after the margin and its size excludes both margins, clamped
				// at zero; a 200-wide container with 10 on each side gives 180.
				context.Presenter.Paint(origin.X + Margin.Left, origin.Y + Margin.Top, true, new Border
				{
					BorderThickness = Border,
					CornerRadius = Element.CornerRadius,
					BorderBrush = borderBrush,
					Background = background,
					Width = Math.Max(0, containerSize.Width - Margin.Left - Margin.Right),
					Height = Math.Max(0, containerSize.Height - Margin.Top - Margin.Bottom),
				});

			}

			foreach (var child in Children)
			{
				child.Paint(context);
			}
		}

		internal override Size GetChildAvailableSize(C1TextElementView child, double height)
		{
			Size size = base.GetChildAvailableSize(child, height);
			// Only the width loses the horizontal box here; the height passes through unchanged,
			// unlike GetChildContainerSize, which trims both axes.
			return new Size(Math.Max(size.Width - HorizontalBox, 0), size.Height);
		}

		internal override Size GetChildContainerSize(C1TextElementView child, double height)
		{
			Size size = base.GetChildContainerSize(child, height);
			return new Size(Math.Max(size.Width - HorizontalBox, 0), Math.Max(size.Height - VerticalBox, 0));
		}

		private double HorizontalBox
		{
			get
			{
				// Sum of all six left and right insets, used for the minimum and preferred widths,
				// the child sizes and AddBox.
				return Margin.Left + Border.Left + Padding.Left + Padding.Right + Border.Right + Margin.Right;
			}
		}

		private double VerticalBox
		{
			get
			{
				return Margin.Top + Border.Top + Padding.Top + Padding.Bottom + Border.Bottom + Margin.Bottom;
			}
		}

		private Size AddBox(Size size)
		{
			return new Size(size.Width + HorizontalBox, size.Height + VerticalBox);
		}
	}
}
