// Stand-in for Silverlight: the plug-in settings.
namespace System.Windows.Interop
{
    public class Settings
    {
        /// <summary>
        /// False unless a caller sets it (Silverlight reads it from the page).
        /// </summary>
        public bool Windowless { get; set; }
    }
}
