/*
 * Row view that lays out nothing itself: Layout is empty, and size queries from its child cell
 * views are passed up to the parent view so cells measure against the table's space, with the base
 * sizing used only when there is no parent.
 */
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox {
	/// <summary>
	/// Visual representation of text <see cref="C1TableRow"/>.
	/// </summary>
	public class C1TableRowView : C1TextElementView {
		public C1TableRowView(C1RichTextViewManager viewManager, C1TextElement element) : base(viewManager, element) {
		}
		
		internal override Size GetChildAvailableSize(C1TextElementView child, double height) {
			return (Parent != null)
					? Parent.GetChildAvailableSize(child, height)
					: base.GetChildAvailableSize(child, height);
		}
		
		internal override Size GetChildContainerSize(C1TextElementView child, double height) {
			return (Parent != null) 
					? Parent.GetChildContainerSize(child, height)
					: base.GetChildContainerSize(child, height);
		}

		internal override void Layout(LayoutContext context) {
		}
	}
}
