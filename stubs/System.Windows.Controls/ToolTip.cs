// Stand-in for Silverlight: a tooltip, shown in a popup of its own while open.
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class ToolTip : ContentControl
    {
        private Popup _popup;

        public bool IsOpen
        {
            get { return _popup != null && _popup.IsOpen; }
            set
            {
                if (_popup == null)
                {
                    _popup = new Popup { Child = this };
                }
                _popup.IsOpen = value;
            }
        }
    }
}
