// Stand-in for Silverlight: how the height of a text line is decided.
namespace System.Windows
{
    public enum LineStackingStrategy
    {
        MaxHeight = 0,
        BlockLineHeight = 1
    }
}
