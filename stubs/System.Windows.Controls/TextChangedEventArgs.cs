// Stand-in for Silverlight: arguments of a text box's TextChanged event.
namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public sealed class TextChangedEventArgs : RoutedEventArgs
    {
    }
}
