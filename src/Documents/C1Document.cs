/*
 * Root text element whose children must be blocks. Blocks builds a new ProxyCollection over the
 * same Children list on each read, and Add appends a block to that list.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
	[System.Windows.Markup.ContentProperty("Blocks")]
	[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
	public class C1Document : C1TextElement
	{
		public ProxyCollection<C1Block> Blocks
		{
			get
			{
				return new ProxyCollection<C1Block>(Children);
			}
		}
	
		public override bool IsValidChild(System.Type type)
		{
			return typeof(C1Block).IsAssignableFrom(type);
		}

		public void Add(C1Block block)
		{
			Children.Add(block);
		}
	}
}
