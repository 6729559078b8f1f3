/*
 * A TextBox that skips normal handling of any key press whose current modifiers and key match an
 * entry in Filter, passing all other presses on.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace C1.Silverlight.RichTextBox {
  internal class FilteredTextBox : TextBox {
    public List<Shortcut> Filter {
      get;
      private set;
    }

    public FilteredTextBox() {
      Filter = new List<Shortcut>();
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      if (!Filter.Contains(new Shortcut(Keyboard.Modifiers, e.Key))) {
        base.OnKeyDown(e);
      }
    }
  }
}
