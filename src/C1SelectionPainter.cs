/*
 * Paints the caret or the selection highlight one line at a time. PaintInline walks the line's
 * fragments, keeps the leaf fragments that intersect Selection, and derives a horizontal start and
 * end and a vertical top and height. Paint then draws either a 2-unit black caret with a looping
 * opacity blink, when start equals end, or a filled polygon below the text. Only the most recent
 * caret storyboard is kept; starting a new one stops the last. The single-argument Paint draws
 * nothing, so all drawing goes through PaintInline.
 */
using System;
using System.Windows;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace C1.Silverlight.RichTextBox
{
	internal class C1SelectionPainter : IRichTextPainter
	{
		public C1TextRange Selection { get; set; }
		public bool PaintCaret { get; set; }
		public bool PaintSelection { get; set; }
		public Brush Background { get; set; }
		private Storyboard _caretBlink;

		public C1SelectionPainter()
		{
			Background = new SolidColorBrush(Colors.Black);
			PaintCaret = PaintSelection = true;
		}

		public void Paint(C1PaintingContext context)
		{
		}

		public void PaintInline(C1PaintingContext context, C1Line line)
		{
			// With no selection nothing is painted.
			if (Selection == null)
				return;

			// Infinite sentinels mark that no intersecting fragment has been found yet; start
			// keeps its sentinel until the first match.
			double start = double.PositiveInfinity;
			double end = double.NegativeInfinity;

			double height = 0;
			double top = 0;

			foreach (var fragment in line.Fragments)
			{
				C1TextRange range = new C1TextRange(fragment.Start, fragment.End);
				if (fragment.Element.IsLeaf && range.Intersects(Selection))
				{
					// A caret at the start of the next line whose direction is not Backward is
					// drawn on that line, not at the end of this one.
					if (line.Next != null && Selection.Start == line.Next.Start && Selection.Start.LogicalDirection != LogicalDirection.Backward)
						continue;
					// An empty selection at the end of the previous line whose direction is not
					// Forward stays with that line.
					if (line.Previous != null && Selection.Start == line.Previous.End && Selection.Start.LogicalDirection != LogicalDirection.Forward && Selection.IsEmpty)
						continue;

					if (start == double.PositiveInfinity)
					{
						// The first matching fragment sets the caret's top, height and left edge;
						// when the selection starts inside that fragment, the text width up to the
						// selection offset is added.
						top = fragment.RelativeTop;
						height = fragment.Height;
						start = fragment.RelativeLeft;
						if (Selection.Start.Element == fragment.Element)
						{
							start += fragment.Measure(fragment.Start.Offset, Selection.Start.Offset);
						}
						end = start;
					}

					// A non-empty selection uses the full line height from top 0, and end moves to
					// the selection end inside the fragment or else to the fragment's right edge.
					if (!Selection.IsEmpty)
					{
						top = 0;
						height = line.Height;
						end = fragment.RelativeLeft;
						if (Selection.End.Element == fragment.Element && Selection.End.Offset < fragment.End.Offset)
						{
							end += fragment.Measure(fragment.Start.Offset, Selection.End.Offset);
						}
						else
						{
							end += fragment.Width;
						}
					}
				}
			}

			if (start == double.PositiveInfinity)
				return;

			// When a non-empty selection runs past the end of the last line, the highlight gets 10
			// extra units on the right.
			if (Selection.End > line.End && line.Next == null && !Selection.IsEmpty)
				end += 10;

			Paint(context, line, start, end, height, top);
		}

		private void Paint(C1PaintingContext context, C1Line line, double start, double end, double height, double top)
		{

			// If start equals end but PaintCaret is false, the else branch still runs and draws a
			// zero-width polygon when PaintSelection is set.
			if (start == end && PaintCaret)
			{
				Line caret = new Line
				{
					Stroke = new SolidColorBrush(Colors.Black),
					StrokeThickness = 2,
					X1 = Math.Round(start),
					X2 = Math.Round(start),
					Y1 = top,
					Y2 = top + height
				};
				context.PaintInline(line, 0, 0, C1PaintLayer.AboveText, caret);

				// Blink cycle of 1 second: visible to 0.4, fades out by 0.5, hidden to 0.9, back
				// on at 1, repeated until the caret is painted again.
				Storyboard anim = new Storyboard
				{
					Children =
					{
						new DoubleAnimationUsingKeyFrames
						{
							KeyFrames =
							{
								new LinearDoubleKeyFrame { Value = 1, KeyTime = TimeSpan.FromSeconds(0) },
								new LinearDoubleKeyFrame { Value = 1, KeyTime = TimeSpan.FromSeconds(0.4) },
								new LinearDoubleKeyFrame { Value = 0, KeyTime = TimeSpan.FromSeconds(0.5) },
								new LinearDoubleKeyFrame { Value = 0, KeyTime = TimeSpan.FromSeconds(0.9) },
								new LinearDoubleKeyFrame { Value = 1, KeyTime = TimeSpan.FromSeconds(1) }
							}
						}
					},
					RepeatBehavior = RepeatBehavior.Forever
				};
				Storyboard.SetTarget(anim, caret);
				Storyboard.SetTargetProperty(anim, new PropertyPath("Opacity"));
				// Stopping the previous storyboard keeps only one blink running across repaints.
				if (_caretBlink != null)
					_caretBlink.Stop();
				_caretBlink = anim;
				anim.Begin();
			}
			else if (PaintSelection)
			{
				// A rectangle with rounded top and bottom edges; start and end are used unrounded.
				Polygon polygon = new Polygon
				{
					Fill = Background,
					IsHitTestVisible = false,
					Points = new PointCollection
					{
						new System.Windows.Point(start, Math.Round(top)),
						new System.Windows.Point(start, Math.Round(top + height)),
						new System.Windows.Point(end, Math.Round(top + height)),
						new System.Windows.Point(end, Math.Round(top)),
					}
				};
				context.PaintInline(line, 0, 0, C1PaintLayer.BelowText, polygon);
			}
		}

		#region IRichTextPainter Members

		public event EventHandler<RichTextPainterChangeEventArgs> PainterChanged;

		#endregion
	}

	/// <summary>
	/// Event data carrying the text range a painter change applies to.
	/// </summary>
	public class RichTextPainterChangeEventArgs : EventArgs
	{
		public C1TextRange Range { get; private set; }

		public RichTextPainterChangeEventArgs(C1TextRange range)
		{
			Range = range;
		}
	}
}
