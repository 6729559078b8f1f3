// Stand-in for Silverlight: the base of inline text elements.
namespace System.Windows.Documents
{
    public abstract class Inline : TextElement
    {
    }
}
