// Stand-in for Silverlight: where an element sits in the width given to it.
namespace System.Windows
{
    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3
    }
}
