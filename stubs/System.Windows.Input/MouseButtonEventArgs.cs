// Stand-in for Silverlight: arguments of mouse button events.
namespace System.Windows.Input
{
    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point position)
            : base(position)
        {
        }

        public bool Handled { get; set; }
    }
}
