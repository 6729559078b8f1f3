// Stand-in for Silverlight: how often an animation repeats.
namespace System.Windows.Media.Animation
{
    public record struct RepeatBehavior
    {
        public static RepeatBehavior Forever { get { return new RepeatBehavior { IsForever = true }; } }

        internal bool IsForever { get; private set; }
    }
}
