// Stand-in for Silverlight: the base of animations.
namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public RepeatBehavior RepeatBehavior { get; set; }
    }
}
