// Stand-in for Silverlight: the plug-in host of the application.
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows.Interop
{
    /// <summary>
    /// The Send methods are stand-in hooks: a caller sends input as the browser would, with the
    /// given modifier keys held and the pointer in root-visual coordinates. After each, one turn of
    /// the message loop runs (Dispatcher.ProcessQueue).
    /// </summary>
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();

        public void SendKey(Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            Send(modifiers, () => InputManager.KeyDown(key));
        }

        public void SendText(string text)
        {
            Send(ModifierKeys.None, () => InputManager.TextInput(text));
        }

        public void SendMouseLeftButtonDown(Point position, ModifierKeys modifiers = ModifierKeys.None)
        {
            Send(modifiers, () => InputManager.Mouse(position, (e, args) => (e as Controls.Control)?.OnMouseLeftButtonDown(args)));
        }

        public void SendMouseLeftButtonUp(Point position)
        {
            Send(ModifierKeys.None, () => InputManager.Mouse(position, (e, args) => (e as Controls.Control)?.OnMouseLeftButtonUp(args)));
        }

        public void SendMouseRightButtonDown(Point position)
        {
            Send(ModifierKeys.None, () => InputManager.Mouse(position, (e, args) => e.RaiseMouseRightButtonDown(args)));
        }

        public void SendMouseMove(Point position)
        {
            Send(ModifierKeys.None, () => InputManager.Mouse(position, (e, args) => (e as Controls.Control)?.OnMouseMove(args)));
        }

        private static void Send(ModifierKeys modifiers, Action deliver)
        {
            Keyboard.Modifiers = modifiers;
            deliver();
            Keyboard.Modifiers = ModifierKeys.None;
            Dispatcher.Current.ProcessQueue();
        }
    }
}
