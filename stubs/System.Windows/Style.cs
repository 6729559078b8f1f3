// Stand-in for Silverlight: a set of property values for elements of one type.
using System.Collections.ObjectModel;

namespace System.Windows
{
    public sealed class Style : DependencyObject
    {
        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public Collection<Setter> Setters { get; } = new Collection<Setter>();
    }
}
