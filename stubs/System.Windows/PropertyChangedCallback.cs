// Stand-in for Silverlight: the callback run when a dependency property changes.
namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
}
