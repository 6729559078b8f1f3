// Stand-in for the maker's shared library: the side of a rectangle.
namespace C1.Silverlight
{
    public enum Dock
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
