// Stand-in for Silverlight: a control that shows one piece of content.
namespace System.Windows.Controls
{
    public class ContentControl : Control
    {
        public object Content { get; set; }
    }
}
