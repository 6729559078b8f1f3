// Stand-in for Silverlight: a run of text in a TextBlock.
namespace System.Windows.Documents
{
    public sealed class Run : Inline
    {
        public string Text { get; set; }
    }
}
