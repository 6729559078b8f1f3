namespace C1.Silverlight.RichTextBox.Documents
{
	/// <summary>
	/// Case change applied to generated text.
	/// </summary>
	enum TextTransform
	{
		None,
		Uppercase,
		Lowercase,
		Capitalize
	}
}
