// Stand-in for Silverlight: dependency-property identifiers.
namespace System.Windows
{
    /// <summary>
    /// Identifies a property by reference; keeps its name, type and metadata.
    /// </summary>
    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            Metadata = metadata;
            // Without a default in the metadata a value type defaults to default(T), others to null.
            DefaultValue = metadata != null && metadata.DefaultValue != UnsetValue ? metadata.DefaultValue
                : propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal object DefaultValue { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, defaultMetadata);
        }
    }
}
