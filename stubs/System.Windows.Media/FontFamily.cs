// Stand-in for Silverlight: a font family, equal to another of the same name.
namespace System.Windows.Media
{
    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }

        public override bool Equals(object o)
        {
            FontFamily other = o as FontFamily;
            return other != null && other.Source == Source;
        }

        public override int GetHashCode()
        {
            return Source == null ? 0 : Source.GetHashCode();
        }

        public override string ToString()
        {
            return Source;
        }
    }
}
