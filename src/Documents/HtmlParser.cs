/*
 * Turns an HTML string into a flat, ordered list of fragments, one per kept text run, start tag or
 * end tag, each start tag carrying a style merged from the page's style sheet and its attributes.
 * Parse walks HtmlReader once, feeding text inside style elements into a shared StyleSheet and
 * leaving out script and namespace content. BuildStyle runs as each start tag is read, so it only
 * sees sheet rules parsed before that tag. Content before body is discarded, and reading stops
 * after the closing body tag.
 */
using System.Xml;
using System.Globalization;

namespace C1.Silverlight.RichTextBox.Documents {
  class HtmlParser {
    public HtmlFragmentList Parse(string html) {
      // prepare
      StyleSheet styleSheet = new StyleSheet();
      HtmlFragmentList hfl = new HtmlFragmentList();

      // parse
      HtmlReader hr = new HtmlReader(html);
      // styling and scripting are plain flags rather than counters, so nested elements of the same
      // kind are not tracked.
      bool end = false;
      bool styling = false;
      bool scripting = false;
      // Read runs before end is tested, so after the closing body tag one more node is read but
      // never processed.
      while (hr.Read() && !end) {
        HtmlStyle style;
        switch (hr.NodeType) {
          case XmlNodeType.Comment:
          case XmlNodeType.Text:
          case XmlNodeType.Whitespace:
            // Text and comments up to the closing style tag are parsed as the style sheet (a sheet
            // is often wrapped in a comment) instead of being added. Other comments are dropped.
            if (styling) {
              styleSheet.ParseSheet(hr.Value);
            } else if (!scripting && hr.NodeType != XmlNodeType.Comment) {
              // Text and whitespace fragments carry a null style.
              hfl.Add(new HtmlFragment(hr, null));
            }
            break;

          case XmlNodeType.Element:
            switch (hr.CompleteName) {
              case "body":
                // Everything gathered before body is dropped; the body start fragment itself is
                // then added below.
                hfl.Clear();
                break;

              case "style":
                // The style start tag is still added as a fragment; only its content goes to the
                // sheet.
                styling = true;
                break;

              case "?xml:namespace":
              case "script":
                // Set before the check below, so the script start tag itself is not added, nor
                // anything until its end tag.
                scripting = true;
                break;
            }

            // merge style
            if (!scripting) {
              // Built here, a start tag's style uses only sheet rules from style blocks earlier in
              // the document.
              style = BuildStyle(hr, styleSheet);
              hfl.Add(new HtmlFragment(hr, style));
            }
            break;

          case XmlNodeType.EndElement:
            switch (hr.CompleteName) {
              case "?xml:namespace":
              case "script":
                // Cleared before the check below, so the closing script tag is added even though
                // its start tag was not.
                scripting = false;
                break;

              case "style":
                // The sheet ends here, also for an empty style block.
                styling = false;
                break;

              case "head":
                // Drops head content; the closing head fragment is then added, and a later body
                // tag clears it again.
                hfl.Clear();
                break;

              case "body":
                // The closing body fragment is still added; the loop exits on its next test.
                end = true;
                break;
            }
            if (!scripting) {
              hfl.Add(new HtmlFragment(hr, null));
            }
            break;
        }
      }
      return hfl;
    }

    /// <summary>
    /// Merges, in this order, the sheet rule for the tag name, for the class, for the id, then
    /// styles built from presentational attributes, and last the inline style attribute; empty
    /// names and values are skipped.
    /// </summary>
    static HtmlStyle BuildStyle(HtmlReader hr, StyleSheet styleSheet) {
      // prepare
      HtmlStyle mergedStyle = new HtmlStyle();

      // merge element's own style with inherit value
      string elementName = hr.Name;
      if (!string.IsNullOrEmpty(elementName)) {
        // element
        HtmlStyle elementStyle = styleSheet.GetStyle(elementName);
        mergedStyle.MergeWith(elementStyle);
      }
      string classValue = hr.Attributes["class"];
      if (!string.IsNullOrEmpty(classValue)) {
        // class
        HtmlStyle classStyle = styleSheet.GetStyle("." + classValue);
        mergedStyle.MergeWith(classStyle);
      }
      string idValue = hr.Attributes["id"];
      if (!string.IsNullOrEmpty(idValue)) {
        // id
        HtmlStyle idStyle = styleSheet.GetStyle("#" + idValue);
        mergedStyle.MergeWith(idStyle);
      }

      // merge with tag attribute
      if (hr.Attributes.Count > 0) {
        // Presentational attributes are rewritten as CSS text and parsed by HtmlStyle, e.g. a font
        // tag with face="Arial" and color="red" gives "font-family:Arial;color:red;".
        if (elementName == "font") {
          // convert old style attrubutes
          string face = hr.Attributes["face"];
          string color = hr.Attributes["color"];
          // The legacy size value goes through ConvertOldFontSize, and font-size is added only if
          // that returns non-null.
          string size = HtmlStyle.ConvertOldFontSize(hr.Attributes["size"]);

          string styleValue = string.Empty;
          if (face != null) {
            styleValue += string.Format(CultureInfo.InvariantCulture, "font-family:{0};", face);
          }
          if (size != null) {
            styleValue += string.Format(CultureInfo.InvariantCulture, "font-size:{0};", size);
          }
          if (color != null) {
            styleValue += string.Format(CultureInfo.InvariantCulture, "color:{0};", color);
          }
          if (styleValue.Length > 0) {
            var fontStyle = new HtmlStyle(styleValue);
            mergedStyle.MergeWith(fontStyle);
          }
        } else if (elementName == "img") {
          string width = hr.Attributes["width"];
          string height = hr.Attributes["height"];
          string hspace = hr.Attributes["hspace"];
          string vspace = hr.Attributes["vspace"];
          string border = hr.Attributes["border"];

          string styleValue = string.Empty;
          if (width != null) {
            styleValue += string.Format(CultureInfo.InvariantCulture, "width:{0};", width);
          }
          if (height != null) {
            styleValue += string.Format(CultureInfo.InvariantCulture, "height:{0};", height);
          }
          if (hspace != null) {
            // hspace and vspace set only the left and top margins; border="2" becomes
            // "border:solid 2;".
            styleValue += string.Format(CultureInfo.InvariantCulture, "margin-left:{0};", hspace);
          }
          if (vspace != null) {
            styleValue += string.Format(CultureInfo.InvariantCulture, "margin-top:{0};", vspace);
          }
          if (border != null) {
            styleValue += string.Format(CultureInfo.InvariantCulture, "border:solid {0};", border);
          }
          if (styleValue.Length > 0) {
            var imgStyle = new HtmlStyle(styleValue);
            mergedStyle.MergeWith(imgStyle);
          }
        } else if (elementName == "ol" || elementName == "ul") {
          string typeValue = hr.Attributes["type"];
          if (typeValue != null) {
            string styleValue = string.Format(CultureInfo.InvariantCulture, "list-style-type:{0}", typeValue);
            var listStyle = new HtmlStyle(styleValue);
            mergedStyle.MergeWith(listStyle);
          }
        } else if (elementName == "body") {
          string bgColorValue = hr.Attributes["bgColor"];
          if (bgColorValue != null) {
            string styleValue = string.Format(CultureInfo.InvariantCulture, "background-color:{0}", bgColorValue);
            var bodyStyle = new HtmlStyle(styleValue);
            mergedStyle.MergeWith(bodyStyle);
          }
        } else {
          // Every other element maps its align attribute to text-align, e.g. align="center" gives
          // "text-align:center".
          string alignValue = hr.Attributes["align"];
          if (alignValue != null) {
            string styleValue = string.Format(CultureInfo.InvariantCulture, "text-align:{0}", alignValue);
            var alignStyle = new HtmlStyle(styleValue);
            mergedStyle.MergeWith(alignStyle);
          }
        }
      }

      // merge with style attribute
      string styleAttribute = hr.Attributes["style"];
      // The inline style attribute is merged after the sheet and attribute styles.
      if (styleAttribute != null && styleAttribute.Length > 0) {
        var elementStyle = new HtmlStyle(styleAttribute);
        mergedStyle.MergeWith(elementStyle);
      }

      // done
      return mergedStyle;
    }
  }
}
