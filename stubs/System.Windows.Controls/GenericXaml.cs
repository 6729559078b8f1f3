// Stand-in for Silverlight: reads default styles from an assembly's themes/generic.xaml.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    /// <summary>
    /// Knows just what the files use: a ResourceDictionary of Styles with a TargetType and a
    /// Template setter holding a ControlTemplate; elements of this stand-in (or clr-namespace
    /// types) with x:Name and attributes of simple types, attached ones such as Canvas.Left, and
    /// Thickness; child elements of panels.
    /// </summary>
    internal static class GenericXaml
    {
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] FrameworkNamespaces = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes", "System.Windows" };
        private static readonly Dictionary<Assembly, XDocument> _themes = new Dictionary<Assembly, XDocument>();

        /// <summary>
        /// The template of the style for the type, or null.
        /// </summary>
        internal static ControlTemplate FindTemplate(Type type)
        {
            XDocument theme = Load(type.Assembly);
            XElement template = theme == null ? null : theme.Root.Elements(Presentation + "Style")
                .Where(style => ResolveType(style, (string)style.Attribute("TargetType"), type.Assembly) == type)
                .SelectMany(style => style.Elements(Presentation + "Setter"))
                .Where(setter => (string)setter.Attribute("Property") == "Template")
                .SelectMany(setter => setter.Descendants(Presentation + "ControlTemplate"))
                .FirstOrDefault();
            return template == null ? null : new ControlTemplate(template.Elements().First(), type.Assembly);
        }

        internal static FrameworkElement Create(XElement element, Assembly assembly, Dictionary<string, DependencyObject> names)
        {
            Type type = ResolveType(element.Name, assembly);
            FrameworkElement result = (FrameworkElement)Activator.CreateInstance(type, true);
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name.LocalName == "Name")
                {
                    result.Name = attribute.Value;
                    names[attribute.Value] = result;
                }
                else if (attribute.Name.LocalName.Contains('.'))
                {
                    // An attached property: the owner type's static <Name>Property field.
                    string[] parts = attribute.Name.LocalName.Split('.');
                    Type owner = ResolveType(element, parts[0], assembly);
                    DependencyProperty property = (DependencyProperty)owner.GetField(parts[1] + "Property").GetValue(null);
                    result.SetValue(property, Convert(attribute.Value, property.PropertyType));
                }
                else
                {
                    // An attribute that names no public property of the type gives a null
                    // PropertyInfo and so a NullReferenceException, not the XamlParseException
                    // that Silverlight's parser throws.
                    PropertyInfo property = type.GetProperty(attribute.Name.LocalName);
                    property.SetValue(result, Convert(attribute.Value, property.PropertyType));
                }
            }
            // Each child element is added to the Children of a Panel, so a child of any other
            // element, such as a Border's Child or a ContentControl's content, throws here, where
            // Silverlight sets the content property; a property element such as
            // Grid.RowDefinitions fails as an unknown type.
            foreach (XElement child in element.Elements())
            {
                ((Panel)result).Children.Add(Create(child, assembly, names));
            }
            return result;
        }

        private static object Convert(string value, Type type)
        {
            if (type == typeof(Thickness))
            {
                double[] sides = value.Split(',', ' ').Where(s => s.Length > 0).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return sides.Length == 1 ? new Thickness(sides[0]) : sides.Length == 2 ? new Thickness(sides[0], sides[1], sides[0], sides[1])
                    : new Thickness(sides[0], sides[1], sides[2], sides[3]);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }

        /// <summary>
        /// A type written as "prefix:Name" in an attribute.
        /// </summary>
        private static Type ResolveType(XElement context, string name, Assembly assembly)
        {
            int colon = name.IndexOf(':');
            XNamespace ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(name.Substring(0, colon));
            return ResolveType(ns + name.Substring(colon + 1), assembly);
        }

        /// <summary>
        /// The presentation namespace means a type of this stand-in; "clr-namespace:N;assembly=A"
        /// a type N.Name in A, or in the XAML file's assembly.
        /// </summary>
        private static Type ResolveType(XName name, Assembly assembly)
        {
            if (name.Namespace == Presentation)
            {
                return FrameworkNamespaces.Select(ns => typeof(Control).Assembly.GetType(ns + "." + name.LocalName)).First(t => t != null);
            }
            string[] parts = name.NamespaceName.Substring("clr-namespace:".Length).Split(';');
            if (parts.Length > 1)
            {
                assembly = Assembly.Load(parts[1].Substring("assembly=".Length));
            }
            return assembly.GetType(parts[0] + "." + name.LocalName, true);
        }

        private static XDocument Load(Assembly assembly)
        {
            XDocument theme;
            if (!_themes.TryGetValue(assembly, out theme))
            {
                string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("themes.generic.xaml", StringComparison.OrdinalIgnoreCase));
                if (resource != null)
                {
                    using (Stream stream = assembly.GetManifestResourceStream(resource))
                    {
                        theme = XDocument.Load(stream);
                    }
                }
                _themes[assembly] = theme;
            }
            return theme;
        }
    }
}
