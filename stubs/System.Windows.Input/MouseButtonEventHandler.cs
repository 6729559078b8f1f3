// Stand-in for Silverlight: the handler of mouse button events.
namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
