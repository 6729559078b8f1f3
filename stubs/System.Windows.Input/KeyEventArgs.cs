// Stand-in for Silverlight: arguments of key events.
namespace System.Windows.Input
{
    public sealed class KeyEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Made by a caller sending a key, as the host would.
        /// </summary>
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }
}
