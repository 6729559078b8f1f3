// Stand-in for Silverlight: keyboard keys (with Silverlight's values).
namespace System.Windows.Input
{
    /// <summary>
    /// Holds only a subset of Silverlight's keys.
    /// </summary>
    public enum Key
    {
        None = 0,
        Back = 1,
        Enter = 3,
        Alt = 6,
        Space = 9,
        PageUp = 10,
        PageDown = 11,
        End = 12,
        Home = 13,
        Left = 14,
        Up = 15,
        Right = 16,
        Down = 17,
        Insert = 18,
        Delete = 19,
        C = 32,
        V = 51,
        X = 53,
        Y = 54,
        Z = 55
    }
}
