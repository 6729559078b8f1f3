// Stand-in for Silverlight: a font style, compared by value.
namespace System.Windows
{
    public record struct FontStyle
    {
        internal FontStyle(int style)
        {
            Style = style;
        }

        internal int Style { get; }
    }
}
