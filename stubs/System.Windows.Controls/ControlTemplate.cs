// Stand-in for Silverlight: the visual tree of a control, as written in XAML.
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public sealed class ControlTemplate
    {
        private readonly XElement _root;
        private readonly Assembly _assembly;

        internal ControlTemplate(XElement root, Assembly assembly)
        {
            _root = root;
            _assembly = assembly;
        }

        /// <summary>
        /// Creates a new tree of elements and records the named ones.
        /// </summary>
        internal FrameworkElement LoadContent(Dictionary<string, DependencyObject> names)
        {
            return GenericXaml.Create(_root, _assembly, names);
        }
    }
}
