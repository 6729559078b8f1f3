// Stand-in for Silverlight: only here so that the namespace exists; nothing uses it.
namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
    }
}
