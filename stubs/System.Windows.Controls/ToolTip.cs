// Stand-in for Silverlight: a tooltip; IsOpen only records whether it is shown.
namespace System.Windows.Controls
{
    public class ToolTip : ContentControl
    {
        public bool IsOpen { get; set; }
    }
}
