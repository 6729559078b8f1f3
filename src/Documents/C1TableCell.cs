/*
 * A table cell element whose children are block elements, reached through Blocks or Add, with
 * column and row spans stored as style properties that default to 1.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents {
  // <summary>
  // Represents a single cell in a table defined by a <see cref="C1Table"/> element.
  // </summary>
  [ContentProperty("Blocks")]
  [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
  public class C1TableCell : C1Block {

    //---------------------------------------------------------
    // Accessing
    //---------------------------------------------------------
    public ProxyCollection<C1Block> Blocks {
      // Each read builds a new ProxyCollection over Children rather than returning a stored
      // collection.
      get { return new ProxyCollection<C1Block>(Children); }
    }
    public override bool IsValidChild(Type type) {
      // Accepts C1Block and any type derived from it; every other child type is rejected.
      return typeof(C1Block).IsAssignableFrom(type);
    }

    public void Add(C1Block block) {
      Children.Add(block);
    }


    //---------------------------------------------------------
    // TableCell specified
    //---------------------------------------------------------
    public int ColumnSpan {
      get { return this.GetValue<int>(ColumnSpanProperty); }
      set { this.SetValue<int>(ColumnSpanProperty, value); }
    }
    public int RowSpan {
      get { return this.GetValue<int>(RowSpanProperty); }
      set { this.SetValue<int>(RowSpanProperty, value); }
    }
    /// <summary>
    /// Default span is 1, and the lambda maps any value below 1 to 1, so 0 or -2 becomes 1.
    /// </summary>
    public static readonly StyleProperty ColumnSpanProperty = new StyleProperty(1, v => Math.Max((int)v, 1), null, false, true);
    public static readonly StyleProperty RowSpanProperty = new StyleProperty(1, v => Math.Max((int)v, 1), null, false, true);


  }
}
