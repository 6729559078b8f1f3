// Stand-in for Silverlight: a font weight, compared by its numeric weight.
namespace System.Windows
{
    public record struct FontWeight
    {
        internal FontWeight(int weight)
        {
            Weight = weight;
        }

        internal int Weight { get; }
    }
}
