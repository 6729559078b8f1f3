/*
 * Ordered list of fragments that HtmlParser.Parse returns.
 */
using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox.Documents {
  public class HtmlFragmentList : List<HtmlFragment> {
  }
}
