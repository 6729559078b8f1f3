// Stand-in for Silverlight: a key frame reached in a straight line.
namespace System.Windows.Media.Animation
{
    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame
    {
    }
}
