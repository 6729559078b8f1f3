// Stand-in for the maker's shared library: checks the parts a control template provides.
using System;

namespace C1.Silverlight
{
    public static class ApplyTemplateHelper
    {
        /// <summary>
        /// Adds a line to errors when a required child is missing or a child has the wrong type.
        /// </summary>
        public static void VerifyTemplateChild(Type expectedType, string kind, string name, object child, bool required, ref string errors)
        {
            if (child == null && required)
            {
                errors += string.Format("Missing {0} '{1}' of type {2}.\n", kind, name, expectedType.Name);
            }
            else if (child != null && !expectedType.IsInstanceOfType(child))
            {
                errors += string.Format("The {0} '{1}' is a {2}, not a {3}.\n", kind, name, child.GetType().Name, expectedType.Name);
            }
        }
    }
}
