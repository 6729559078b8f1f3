// Stand-in for Silverlight: the system clipboard, kept in memory.
namespace System.Windows
{
    public static class Clipboard
    {
        private static string _text = "";

        public static string GetText()
        {
            return _text;
        }

        public static void SetText(string text)
        {
            _text = text;
        }
    }
}
