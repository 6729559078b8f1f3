// Stand-in for Silverlight: the named cursors, one instance each.
namespace System.Windows.Input
{
    /// <summary>
    /// Lacks Silverlight's None and Eraser cursors.
    /// </summary>
    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor("Arrow");
        public static readonly Cursor Hand = new Cursor("Hand");
        public static readonly Cursor IBeam = new Cursor("IBeam");
        public static readonly Cursor SizeNS = new Cursor("SizeNS");
        public static readonly Cursor SizeWE = new Cursor("SizeWE");
        public static readonly Cursor Stylus = new Cursor("Stylus");
        public static readonly Cursor Wait = new Cursor("Wait");
    }
}
