// Stand-in for Silverlight: the base of pixel effects.
namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject
    {
    }
}
