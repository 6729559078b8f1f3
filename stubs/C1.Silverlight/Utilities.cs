// Stand-in for the maker's shared library: TextHelper.cs imports this namespace but uses nothing
// from it, so it only has to exist.
namespace C1.Silverlight.Utilities
{
    internal static class NamespacePlaceholder
    {
    }
}
