// Stand-in for Silverlight: a mouse cursor, named as Silverlight names it.
namespace System.Windows.Input
{
    public sealed class Cursor
    {
        private readonly string _name;

        internal Cursor(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
