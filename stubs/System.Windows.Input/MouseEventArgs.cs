// Stand-in for Silverlight: arguments of mouse events.
namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point _position;

        /// <summary>
        /// Made by a caller sending mouse input, with the pointer in root coordinates.
        /// </summary>
        public MouseEventArgs(Point position)
        {
            _position = position;
        }

        /// <summary>
        /// The pointer in the element's coordinates (through its arranged offsets), or in root
        /// coordinates for null.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null)
            {
                return _position;
            }
            Point offset = relativeTo.GetRootOffset(out _);
            return new Point(_position.X - offset.X, _position.Y - offset.Y);
        }
    }
}
