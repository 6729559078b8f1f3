// Stand-in for Silverlight: arguments of a text box's TextChanged event.
namespace System.Windows.Controls
{
    public sealed class TextChangedEventArgs : RoutedEventArgs
    {
    }
}
