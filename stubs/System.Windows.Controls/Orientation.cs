// Stand-in for Silverlight: the direction of a scroll bar or a stack.
namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical = 0,
        Horizontal = 1
    }
}
