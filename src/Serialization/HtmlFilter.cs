using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox.Serialization
{
    /// <summary>
    /// Converts HTML into a <see cref="C1Document"/> and a document back into HTML.
    /// </summary>
    public class HtmlFilter
    {
        // While importing: the open elements, innermost last, and the start tag that opened each
        // (null for a paragraph opened to hold loose text).
        private List<C1TextElement> _elements;
        private List<HtmlNode> _tags;
        // While exporting: the generated class name of each distinct style text.
        private Dictionary<string, string> _classes;
        private HtmlEncoding _encoding;

        /// <summary>
        /// Builds a document from HTML; each element gets the merged style of its tag.
        /// </summary>
        public C1Document ConvertToDocument(string html)
        {
            var document = new C1Document();
            _elements = new List<C1TextElement> { document };
            _tags = new List<HtmlNode> { null };
            foreach (var fragment in new HtmlParser().Parse(html))
            {
                var node = fragment.Node;
                switch (fragment.NodeType)
                {
                    case XmlNodeType.Text:
                    case XmlNodeType.Whitespace:
                        // Whitespace between blocks opens no paragraph.
                        if (node.Value.Length > 0 && OpenInline(node.Value.Trim().Length > 0))
                            Top.Children.Add(new C1Run { Text = node.Value });
                        break;
                    case XmlNodeType.Element:
                        StartElement(node, fragment.Style);
                        break;
                    case XmlNodeType.EndElement:
                        // Closes the innermost element of that tag name and all inside it; an end
                        // tag with no open element is ignored.
                        for (int i = _tags.Count - 1; i > 0; i--)
                        {
                            if (_tags[i] != null && _tags[i].Name == node.Name)
                            {
                                Close(i);
                                break;
                            }
                        }
                        break;
                }
            }
            return document;
        }

        /// <summary>
        /// Writes a document as HTML, with styles in a style sheet of generated classes or inline.
        /// </summary>
        public string ConvertFromDocument(C1Document document, HtmlEncoding encoding)
        {
            _encoding = encoding;
            _classes = new Dictionary<string, string>();
            var body = new StringBuilder();
            Write(body, document);
            var sb = new StringBuilder("<html>");
            if (_classes.Count > 0)
            {
                sb.Append("<head><style>");
                foreach (var c in _classes)
                    sb.AppendFormat("\n.{0} {{ {1} }}", c.Value, c.Key);
                sb.Append("\n</style></head>");
            }
            return sb.Append(body).Append("</html>").ToString();
        }

        #region Import

        private C1TextElement Top
        {
            get { return _elements[_elements.Count - 1]; }
        }

        private void Close(int index)
        {
            _elements.RemoveRange(index, _elements.Count - index);
            _tags.RemoveRange(index, _tags.Count - index);
        }

        private void Open(HtmlNode tag, C1TextElement element)
        {
            Top.Children.Add(element);
            _elements.Add(element);
            _tags.Add(tag);
        }

        /// <summary>
        /// Makes the innermost element one that holds inlines, opening a paragraph in a block
        /// container when create is true; false if there is no such place.
        /// </summary>
        private bool OpenInline(bool create)
        {
            if (Top.IsValidChild(typeof(C1Run)))
                return true;
            if (!create || !Top.IsValidChild(typeof(C1Paragraph)))
                return false;
            Open(null, new C1Paragraph());
            return true;
        }

        private void StartElement(HtmlNode node, HtmlStyle style)
        {
            C1TextElement e;
            switch (node.Name)
            {
                case "body":
                    style.Apply(_elements[0]);
                    return;
                case "br":
                    if (OpenInline(true))
                        Top.Children.Add(new C1Run { Text = "\n" });
                    return;
                case "col":
                    int t = _elements.FindLastIndex(el => el is C1Table);
                    if (t > 0)
                        SetColumnWidth((C1Table)_elements[t], ((C1Table)_elements[t]).Columns.Count, node.Attributes["width"]);
                    return;
                case "html":
                case "head":
                case "title":
                case "style":
                case "meta":
                case "link":
                case "hr":
                    return;
                case "img":
                    if (node.Attributes["src"] == null)
                        return;
                    var image = new Image { Source = new BitmapImage(new Uri(node.Attributes["src"], UriKind.RelativeOrAbsolute)) };
                    object size;
                    if (style.TryGetValue(HtmlStyleAttribute.Width, out size))
                        image.Width = (double)size;
                    if (style.TryGetValue(HtmlStyleAttribute.Height, out size))
                        image.Height = (double)size;
                    e = new C1InlineUIContainer { Child = image };
                    break;
                case "p":
                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "h5":
                case "h6":
                case "pre":
                case "dt":
                case "dd":
                case "address":
                    e = new C1Paragraph();
                    break;
                case "ul":
                case "ol":
                    var list = new C1List();
                    // The default sheet has no marker rule, and the marker style is inherited, so a
                    // ul in an ol sets its own; a type or list-style-type overrides this.
                    list.MarkerStyle = node.Name == "ol" ? TextMarkerStyle.Decimal : TextMarkerStyle.Disc;
                    int start;
                    if (int.TryParse(node.Attributes["start"], out start))
                        list.StartIndex = start;
                    e = list;
                    break;
                case "li":
                    e = new C1ListItem();
                    break;
                case "table":
                    e = new C1Table();
                    break;
                case "thead":
                case "tbody":
                case "tfoot":
                    e = new C1TableRowGroup();
                    break;
                case "tr":
                    e = new C1TableRow();
                    break;
                case "td":
                case "th":
                    e = new C1TableCell();
                    break;
                case "a":
                    var href = node.Attributes["href"];
                    e = href == null ? new C1Span() : new C1Hyperlink { NavigateUri = new Uri(href, UriKind.RelativeOrAbsolute) };
                    break;
                default:
                    e = node.IsDiv ? new C1Section() : new C1Span();
                    break;
            }

            if (e is C1Block)
            {
                // Closes what cannot hold the block, such as an open paragraph or an unclosed li,
                // tr or td before the next one.
                while (_elements.Count > 1 && !Accepts(Top, e))
                    Close(_elements.Count - 1);
            }
            else if (!OpenInline(true))
            {
                return;
            }
            Open(node, e);
            if (e is C1Table || e is C1TableCell)
                SetTableAttributes(node, e);
            // Added to the tree first, so the style sees inherited values (font size for line
            // height, foreground for the border brush).
            style.Apply(e);
            if (e is C1InlineUIContainer)
                Close(_elements.Count - 1);
        }

        /// <summary>
        /// List items, rows and cells go only into lists and table parts.
        /// </summary>
        private static bool Accepts(C1TextElement parent, C1TextElement child)
        {
            return parent.IsValidChild(child.GetType()) &&
                (!(child is C1ListItem || child is C1TableRow || child is C1TableCell) ||
                parent is C1List || parent is C1Table || parent is C1TableRowGroup || parent is C1TableRow);
        }

        /// <summary>
        /// The legacy border, cellspacing and cellpadding of a table, and a cell's span and width.
        /// A table border draws a one pixel border around each of its cells, as in HTML.
        /// </summary>
        private void SetTableAttributes(HtmlNode node, C1TextElement e)
        {
            int t = _elements.FindLastIndex(el => el is C1Table);
            // A cell outside any table keeps only its style.
            if (t < 0)
                return;
            var table = (C1Table)_elements[t];
            var attributes = _tags[t].Attributes;
            double border, spacing, padding;
            bool hasBorder = double.TryParse(attributes["border"], out border) && border > 0;
            if (e is C1Table)
            {
                if (hasBorder)
                    e.BorderThickness = new Thickness(border);
                if (double.TryParse(attributes["cellspacing"], out spacing))
                    table.BorderSpacing = new Size(spacing, spacing);
                return;
            }
            var cell = (C1TableCell)e;
            if (hasBorder)
                cell.BorderThickness = new Thickness(1);
            if (double.TryParse(attributes["cellpadding"], out padding))
                cell.Padding = new Thickness(padding);
            int span;
            if (int.TryParse(node.Attributes["colspan"], out span))
                cell.ColumnSpan = span;
            if (int.TryParse(node.Attributes["rowspan"], out span))
                cell.RowSpan = span;
            // The column index counts the spans of the cells before it in the row.
            SetColumnWidth(table, cell.Parent.Children.Take(cell.Index).OfType<C1TableCell>().Sum(c => c.ColumnSpan), node.Attributes["width"]);
        }

        /// <summary>
        /// Sets the width ("120" or "50%") of a column that has none yet, adding Auto columns up to it.
        /// </summary>
        private static void SetColumnWidth(C1Table table, int index, string width)
        {
            if (width == null)
                return;
            while (table.Columns.Count <= index)
                table.Columns.Add(new C1TableColumn());
            if (table.Columns[index].Width.IsAuto)
                table.Columns[index].Width = (C1TableLength)new C1TableLengthConverter().ConvertFrom(width);
        }

        #endregion Import

        #region Export

        private void Write(StringBuilder sb, C1TextElement e)
        {
            var css = new HtmlStyle(e).ToString();
            var run = e as C1Run;
            if (run != null && css.Length == 0)
            {
                WriteText(sb, run.Text);
                return;
            }
            var tag = GetTagName(e);
            sb.Append('<').Append(tag);
            WriteAttributes(sb, e);
            if (css.Length > 0 && _encoding == HtmlEncoding.Inline)
            {
                sb.AppendFormat(" style=\"{0}\"", css);
            }
            else if (css.Length > 0)
            {
                string name;
                if (!_classes.TryGetValue(css, out name))
                    _classes[css] = name = "s" + _classes.Count;
                sb.AppendFormat(" class=\"{0}\"", name);
            }
            if (tag == "img")
            {
                sb.Append("/>");
                return;
            }
            sb.Append('>');
            if (run != null)
                WriteText(sb, run.Text);
            if (e is C1Table)
            {
                foreach (var column in ((C1Table)e).Columns)
                    sb.AppendFormat("<col width=\"{0}\"/>", column.Width);
            }
            if (e is C1BlockUIContainer)
            {
                sb.Append("<img");
                WriteImage(sb, ((C1BlockUIContainer)e).Child);
                sb.Append("/>");
            }
            foreach (var child in e.Children)
                Write(sb, child);
            sb.Append("</").Append(tag).Append('>');
            // A line break after each block; the reader drops whitespace after block tags.
            if (e is C1Block)
                sb.Append('\n');
        }

        private static string GetTagName(C1TextElement e)
        {
            if (e is C1Document)
                return "body";
            if (e is C1Paragraph)
                return "p";
            if (e is C1List)
                // The numbered marker styles follow the bullets in TextMarkerStyle.
                return ((C1List)e).MarkerStyle >= TextMarkerStyle.LowerRoman ? "ol" : "ul";
            if (e is C1ListItem)
                return "li";
            if (e is C1Table)
                return "table";
            if (e is C1TableRowGroup)
                return "tbody";
            if (e is C1TableRow)
                return "tr";
            if (e is C1TableCell)
                return "td";
            if (e is C1Hyperlink)
                return "a";
            if (e is C1InlineUIContainer)
                return "img";
            return e is C1Block ? "div" : "span";
        }

        private static void WriteAttributes(StringBuilder sb, C1TextElement e)
        {
            var link = e as C1Hyperlink;
            if (link != null && link.NavigateUri != null)
                sb.AppendFormat(" href=\"{0}\"", link.NavigateUri.OriginalString);
            var list = e as C1List;
            if (list != null && list.StartIndex != 1)
                sb.AppendFormat(" start=\"{0}\"", list.StartIndex);
            var cell = e as C1TableCell;
            if (cell != null && cell.ColumnSpan > 1)
                sb.AppendFormat(" colspan=\"{0}\"", cell.ColumnSpan);
            if (cell != null && cell.RowSpan > 1)
                sb.AppendFormat(" rowspan=\"{0}\"", cell.RowSpan);
            // An inline container is written as the img tag of its image.
            if (e is C1InlineUIContainer)
                WriteImage(sb, ((C1InlineUIContainer)e).Child);
        }

        /// <summary>
        /// The src and size of a hosted image; other hosted content writes nothing.
        /// </summary>
        private static void WriteImage(StringBuilder sb, FrameworkElement child)
        {
            var image = child as Image;
            var source = image == null ? null : image.Source as BitmapImage;
            if (source == null || source.UriSource == null)
                return;
            sb.AppendFormat(" src=\"{0}\"", source.UriSource.OriginalString);
            if (!double.IsNaN(image.Width))
                sb.AppendFormat(CultureInfo.InvariantCulture, " width=\"{0}\"", image.Width);
            if (!double.IsNaN(image.Height))
                sb.AppendFormat(CultureInfo.InvariantCulture, " height=\"{0}\"", image.Height);
        }

        private static void WriteText(StringBuilder sb, string text)
        {
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    sb.Append("<br/>");
                sb.Append(HttpUtility.HtmlEncode(lines[i]));
            }
        }

        #endregion Export
    }
}
