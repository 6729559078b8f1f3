// Stand-in for Silverlight: whether an element is shown.
namespace System.Windows
{
    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1
    }
}
