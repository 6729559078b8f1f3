/*
 * Handles left-button presses, pointer moves and pointer leave over the editor. A press either
 * asks for hyperlink navigation, or places the caret through MoveCaret (which also scrolls it into
 * view) and captures the mouse to start a drag. While the drag lasts, moves extend the selection
 * until the button is released. Outside a drag, moves track the hyperlink under the pointer to
 * open and close its address tooltip, and leaving the control closes it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    public partial class C1RichTextBox
    {
        private bool _dragging;
        private C1Hyperlink _hoveredLink;

        /// <summary>
        /// A click places the caret (Shift extends the selection) and starts a drag, unless it
        /// lands on a hyperlink that NavigationMode lets navigate.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            ToolTipHelper.CloseToolTip(e);
            if (_textBox != null)
                _textBox.Focus();
            // The press is marked handled even when it ends in navigation rather than in a caret
            // move.
            e.Handled = true;
            Point point = _viewManager.GetPointFromMouseEvent(this, e);
            C1TextElement element = _viewManager.GetElementFromPoint(point);
            if (ElementMouseLeftButtonDown != null)
                ElementMouseLeftButtonDown(element, e);
            C1Hyperlink link = GetHyperlink(element);
            // With OnControlKey, a plain click on a link falls through and places the caret as on
            // any text.
            if (link != null && (NavigationMode == NavigationMode.Always
                || (NavigationMode == NavigationMode.OnControlKey && (Keyboard.Modifiers & ModifierKeys.Control) != 0)))
            {
                if (RequestNavigate != null)
                    RequestNavigate(this, new RequestNavigateEventArgs(link));
                return;
            }
            MoveCaret(_viewManager.GetPositionFromPoint(point), (Keyboard.Modifiers & ModifierKeys.Shift) != 0);
            // The drag starts only if capture succeeds; without capture, later moves only update
            // the hover tooltip.
            _dragging = CaptureMouse();
        }

        /// <summary>
        /// A drag moves the selection's moving end; otherwise hovering a hyperlink shows its
        /// address as a tooltip.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point point = _viewManager.GetPointFromMouseEvent(this, e);
            if (_dragging)
            {
                // The anchor set by the press stays fixed, so the selection spans from the click
                // to the pointer.
                MoveCaret(_viewManager.GetPositionFromPoint(point), true);
                return;
            }
            C1Hyperlink link = GetHyperlink(_viewManager.GetElementFromPoint(point));
            // The tooltip is closed and reopened only when the pointer crosses to another link or
            // off one, not on every move.
            if (link != _hoveredLink)
            {
                if (_hoveredLink != null)
                    ToolTipHelper.OnMouseLeave();
                _hoveredLink = link;
                if (link != null)
                    ToolTipHelper.OnMouseEnter(link, link.NavigateUri);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            _dragging = false;
            ReleaseMouseCapture();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (_hoveredLink != null)
                ToolTipHelper.OnMouseLeave();
            _hoveredLink = null;
        }

        private static C1Hyperlink GetHyperlink(C1TextElement element)
        {
            // The element itself comes last, so a hyperlink element is returned over any hyperlink
            // parent.
            return element.GetParents().Concat(new[] { element }).OfType<C1Hyperlink>().LastOrDefault();
        }
    }
}
