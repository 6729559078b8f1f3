// Stand-in for Silverlight: the keyboard state.
namespace System.Windows.Input
{
    public static class Keyboard
    {
        /// <summary>
        /// The modifier keys held down; a caller sends them here (read-only in Silverlight).
        /// </summary>
        public static ModifierKeys Modifiers { get; set; }
    }
}
