namespace C1.Silverlight.RichTextBox.Documents
{
	/// <summary>
	/// Holds the root element and the transform that maps positions from this generation to the next.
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
