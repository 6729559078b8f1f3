// Stand-in for Silverlight: the base of bindings. The stand-in never stores a binding.
namespace System.Windows.Data
{
    public abstract class BindingExpressionBase
    {
    }
}
