// Stand-in for Silverlight: the base of arguments of routed events.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }
}
