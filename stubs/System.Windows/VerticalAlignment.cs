// Stand-in for Silverlight: where an element sits in the height given to it.
namespace System.Windows
{
    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Stretch = 3
    }
}
