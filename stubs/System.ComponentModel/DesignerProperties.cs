// Stand-in for Silverlight: design-time state; the stand-in never runs in a designer.
using System.Windows;

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(DependencyObject element)
        {
            return false;
        }
    }
}
