// Stand-in for Silverlight: the running application, with its root visual and host.
using System.Windows.Interop;

namespace System.Windows
{
    public class Application
    {
        private static Application _current;
        private UIElement _rootVisual;

        public Application()
        {
            _current = this;
        }

        /// <summary>
        /// The application; one is made on first use if none was constructed.
        /// </summary>
        public static Application Current
        {
            get { return _current ?? new Application(); }
        }

        public SilverlightHost Host { get; } = new SilverlightHost();

        /// <summary>
        /// The root of the visual tree that layout passes lay out (a caller sets it, as the host would).
        /// </summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                _rootVisual = value;
                LayoutManager.NewRoot(value);
            }
        }
    }
}
