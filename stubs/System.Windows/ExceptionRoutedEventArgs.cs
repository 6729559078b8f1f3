// Stand-in for Silverlight: the error behind a failed operation, such as an image load.
namespace System.Windows
{
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }
}
