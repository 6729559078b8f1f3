// Stand-in for Silverlight: the key frames of a number animation.
using System.Collections.ObjectModel;

namespace System.Windows.Media.Animation
{
    public sealed class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
    }
}
