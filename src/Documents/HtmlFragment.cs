/*
 * Holds one node read by HtmlReader together with the style merged for it, as the unit HtmlParser
 * collects; ToString renders it for inspection.
 */
using System.Globalization;
using System.Text;
using System.Xml;

namespace C1.Silverlight.RichTextBox.Documents {
  /// <summary>
  /// Represent a tag or text in html
  /// </summary>
  public class HtmlFragment {
    HtmlNode _node;
    HtmlStyle _style;

    internal HtmlFragment(HtmlReader hr, HtmlStyle style) {
      // Keeps the node from hr.Clone() rather than the reader itself, which Parse goes on
      // advancing.
      _node = hr.Clone();
      _style = style;
    }

    public HtmlNode Node {
      get { return _node; }
    }

    public XmlNodeType NodeType {
      get {
        return _node.NodeType;
      }
    }

    internal HtmlStyle Style {
      get { return _style; }
    }

    public override string ToString() {
      if (Node.NodeType == XmlNodeType.Text || Node.NodeType == XmlNodeType.Whitespace) {
        return string.Format(CultureInfo.InvariantCulture, "'{0}'", Node.Value);
      }
      StringBuilder sb = new StringBuilder();
      if (Style != null) {
        foreach (HtmlStyleAttribute key in Style.Keys) {
          sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1};", key, Style[key]);
        }
      }
      // Elements print node type, name, IsDiv and each style key:value pair inside braces, while
      // text and whitespace nodes print only their value in single quotes.
      return string.Format(CultureInfo.InvariantCulture, "[{0}] <{1}> {2} {{ {3} }}", Node.NodeType, Node.Name, Node.IsDiv, sb.ToString());
    }
  }
}
