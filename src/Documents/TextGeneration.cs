namespace C1.Silverlight.RichTextBox.Documents
{
	/// <summary>
	/// Holds the root element and the case change for text generated from it.
	/// </summary>
	internal class TextGeneration
	{
		public C1TextElement Root { get; private set; }
		public TextTransform Transform;

		public TextGeneration(C1TextElement root)
		{
			Root = root;
		}
	}
}
