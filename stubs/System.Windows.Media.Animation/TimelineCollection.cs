// Stand-in for Silverlight: the animations of a storyboard.
using System.Collections.ObjectModel;

namespace System.Windows.Media.Animation
{
    public sealed class TimelineCollection : Collection<Timeline>
    {
    }
}
