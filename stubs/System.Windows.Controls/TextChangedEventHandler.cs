// Stand-in for Silverlight: the handler of a text box's TextChanged event.
namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
}
