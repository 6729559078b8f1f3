// Stand-in for Silverlight: when a scroll bar shows (0 is neither Auto nor Visible).
namespace System.Windows.Controls
{
    public enum ScrollBarVisibility
    {
        Disabled = 0,
        Auto = 1,
        Hidden = 2,
        Visible = 3
    }
}
