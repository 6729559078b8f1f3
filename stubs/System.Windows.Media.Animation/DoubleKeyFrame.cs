// Stand-in for Silverlight: a number reached at a given time.
namespace System.Windows.Media.Animation
{
    public abstract class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
        public KeyTime KeyTime { get; set; }
    }
}
