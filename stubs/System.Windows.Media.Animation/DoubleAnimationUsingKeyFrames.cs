// Stand-in for Silverlight: animates a number through key frames.
namespace System.Windows.Media.Animation
{
    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleKeyFrameCollection KeyFrames { get; } = new DoubleKeyFrameCollection();
    }
}
