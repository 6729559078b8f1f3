// Stand-in for Silverlight: the time of a key frame.
namespace System.Windows.Media.Animation
{
    public record struct KeyTime(TimeSpan TimeSpan)
    {
        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }
    }
}
