// Stand-in for Silverlight: a group of animations on a target. Nothing animates in the
// stand-in, so Begin does nothing.
namespace System.Windows.Media.Animation
{
    public sealed class Storyboard : Timeline
    {
        public TimelineCollection Children { get; } = new TimelineCollection();

        public static void SetTarget(Timeline element, DependencyObject value)
        {
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
        }

        public void Begin()
        {
        }
    }
}
