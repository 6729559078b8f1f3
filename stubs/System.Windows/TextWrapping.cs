// Stand-in for Silverlight: text wrapping (values as in Silverlight, so 0 is neither).
namespace System.Windows
{
    public enum TextWrapping
    {
        NoWrap = 1,
        Wrap = 2
    }
}
