// Stand-in for Silverlight: only here so that the namespace exists; nothing uses it.
namespace System.Windows.Ink
{
    public class Stroke : DependencyObject
    {
    }
}
