/*
 * Converts between CSS-style declaration text, a dictionary of style values keyed by
 * HtmlStyleAttribute, and the properties of a C1TextElement. Parse(string) splits the text into
 * declarations and hands each one to ParseStyleAttribute, which turns lengths into pixels (points
 * times 4/3) through TryParseLength. Parse(C1TextElement) reads an element's explicitly set style
 * keys into the same dictionary. Apply writes the dictionary back onto an element, and ToString
 * renders it as declarations with lengths in points. Values are stored as typed objects (Color,
 * Thickness, bool, double, enums) and cast back by Apply and ToString, so whatever stores a key
 * must use the type those readers cast to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Media.Imaging;


namespace C1.Silverlight.RichTextBox.Documents
{
	/// <summary>
	/// HtmlStyle defines a set of attributes that can appear in an HTML <c>style</c> attribute.
	/// 
	/// HtmlStyle derives from <see cref="Dictionary&lt;HtmlStyleAttribute, object&gt;"/>.
	/// </summary>
	internal class HtmlStyle : Dictionary<HtmlStyleAttribute, object>
	{
		/// <summary>
		/// Separators used when splitting multi-value declarations such as margin, border and
		/// border-spacing.
		/// </summary>
		internal static readonly char[] WHITESPACE = new char[] { ' ', '\t', '\r', '\n' };

		#region Construct and Parse
		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlStyle"/> class.
		/// </summary>
		public HtmlStyle()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlStyle"/> class.
		/// </summary>
		/// <param name="styleDef">Style definition.</param>
		public HtmlStyle(string styleDef)
		{
			// A null or empty definition leaves the style empty, because the parse loop does not
			// run.
			Parse(styleDef);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlStyle"/> class.
		/// </summary>
		/// <param name="e"><see cref="C1TextElement"/>.</param>
		public HtmlStyle(C1TextElement e)
		{
			Parse(e);
		}

		/// <summary>
		/// Parses <c>styleDef</c>, concatenates the style definitions in this style.
		/// </summary>
		/// <param name="styleDef">HTML Style definition.</param>
		public void Parse(string styleDef)
		{
			// The pattern is anchored at the start of the remaining text. It takes a name up to
			// the first colon, then a value made of unquoted characters or whole quoted runs (so a
			// ';' inside quotes does not end it), then a ';' or the end of the text. Because the
			// colon is required, each match consumes at least one character.
			Regex rx = new Regex(@"^
                (?<name>[^:]*) :
                (?<value>([^;'""] | ""[^""]*"" | '[^']*')*)
                (;|$)", RegexOptions.IgnorePatternWhitespace);

			while (!string.IsNullOrEmpty(styleDef))
			{
				Match m = rx.Match(styleDef);
				// Text that no longer fits name:value (for example, a trailing fragment with no
				// colon) stops parsing; declarations already read are kept.
				if (!m.Success)
					return;
				// Only the name is lowercased, so value comparisons in the parsers below are
				// case-sensitive unless they lowercase the value themselves.
				var name = m.Groups["name"].Value.Trim().ToLower();
				// Surrounding quotes are stripped after trimming. For example, the value  'Courier
				// New'  becomes Courier New.
				var value = m.Groups["value"].Value.Trim().Trim(new char[] { '\'', '\"' }).Trim();
				ParseStyleAttribute(name, value);

				// Drops the consumed declaration. For "color:red; font-size:12pt", the next pass
				// sees " font-size:12pt", and trimming handles the leading space.
				styleDef = styleDef.Substring(m.Length);
			}
		}

		/// <summary>
		/// Parses <c>element</c>, concatenates the style definitions in this style.
		/// </summary>
		/// <param name="e">
		/// Element whose style definition is to be concatenated with this style.
		/// </param>
		public void Parse(C1TextElement e)
		{
			// Only properties present in the element's Style keys are read, so inherited or
			// default values produce no entries.
			foreach (StyleProperty sp in e.Style.Keys)
			{
				if (sp == C1TextElement.BackgroundProperty)
				{
					// Only solid brushes can be written as a single colour; any other brush type
					// is skipped.
					var gr = e.Background as SolidColorBrush;
					if (gr != null)
					{
						this[HtmlStyleAttribute.BackgroundColor] = gr.Color;
					}
				}
				else if (sp == C1TextElement.ForegroundProperty)
				{
					var gr = e.Foreground as SolidColorBrush;
					if (gr != null)
					{
						this[HtmlStyleAttribute.Color] = gr.Color;
					}
				}
				else if (sp == C1TextElement.FontFamilyProperty)
				{
					this[HtmlStyleAttribute.FontFamily] = e.FontFamily.ToString();
				}
				else if (sp == C1TextElement.FontSizeProperty)
				{
					this[HtmlStyleAttribute.FontSize] = e.FontSize;
				}
				else if (sp == C1TextElement.FontWeightProperty)
				{
					// Weight becomes a flag: any weight other than Normal is stored as true and
					// later written back as bold.
					this[HtmlStyleAttribute.FontWeight] = (e.FontWeight != FontWeights.Normal);
				}
				else if (sp == C1TextElement.FontStyleProperty)
				{
					// Any non-Normal style becomes true and is written back as italic.
					this[HtmlStyleAttribute.FontStyle] = (e.FontStyle != FontStyles.Normal);
				}
				else if (sp == C1TextElement.TextDecorationsProperty)
				{
					if (e.TextDecorations != null)
					{
						// Only an underline is recorded. If the element has no underline, no
						// TextDecoration entry is added at all.
						foreach (var td in e.TextDecorations)
						{
							if (td.Location == C1TextDecorationLocation.Underline)
							{
								this[HtmlStyleAttribute.TextDecoration] = true;
								break;
							}
						}
					}
				}
				else if (sp == C1TextElement.MarginProperty)
				{
					this[HtmlStyleAttribute.Margin] = e.Margin;
				}
				else if (sp == C1TextElement.PaddingProperty)
				{
					this[HtmlStyleAttribute.Padding] = e.Padding;
				}
				else if (sp == C1TextElement.BorderThicknessProperty)
				{
					this[HtmlStyleAttribute.Border] = e.BorderThickness;
				}
				else if (sp == C1TextElement.BorderBrushProperty)
				{
					var gr = e.BorderBrush as SolidColorBrush;
					if (gr != null)
					{
						this[HtmlStyleAttribute.BorderColor] = gr.Color;
					}
				}
				else if (sp == C1Block.TextIndentProperty)
				{
					this[HtmlStyleAttribute.TextIndent] = e.GetValue<object>(sp);
				}
				else if (sp == C1TextElement.VerticalAlignmentProperty)
				{
					this[HtmlStyleAttribute.VerticalAlign] = e.VerticalAlignment;
				}
				else if (sp == C1Block.TextAlignmentProperty)
				{
					var block = e as C1Block;
					if (block != null)
					{
						this[HtmlStyleAttribute.TextAlignment] = block.TextAlignment;
					}
				}
				else if (sp == C1TextElement.CursorProperty)
				{
					this[HtmlStyleAttribute.Cursor] = e.Cursor;
				}
				else if (sp == C1List.MarkerStyleProperty)
				{
					var list = e as C1List;
					if (list != null)
					{
						this[HtmlStyleAttribute.MarkerStyle] = list.MarkerStyle;
					}
				}
				else if (sp == C1List.MarkerImageProperty)
				{
					// The marker image is kept only when it is a BitmapImage with a non-empty
					// source URI, since ToString can only write it as a url(...).
					var bi = e.GetValue<BitmapSource>(sp) as BitmapImage;
					if (bi != null && bi.UriSource != null &&
						!string.IsNullOrEmpty(bi.UriSource.ToString()))
					{
						this[HtmlStyleAttribute.ListStyleImage] = bi.UriSource;
					}
				}
				else if (sp == C1Table.BorderCollapseProperty)
				{
					this[HtmlStyleAttribute.BorderCollapse] = e.GetValue<object>(sp);
				}
				else if (sp == C1Table.BorderSpacingProperty)
				{
					this[HtmlStyleAttribute.BorderSpacing] = e.GetValue<object>(sp);
				}
			}
		}
		#endregion Construct and Parse

		#region Public
		/// <summary>
		/// Merges definition of <c>style</c> into this style.
		/// 
		/// Copies all properties of <c>style</c> into this style, overriding
		/// properties already defined in this style.
		/// </summary>
		/// <param name="style">
		/// Style definition to be merged into this style.
		/// </param>
		public void MergeWith(HtmlStyle style)
		{
			// A null style is ignored. For keys present in both styles, the incoming value
			// replaces this style's value.
			if(style != null)
			{
				foreach (var n in style.Keys)
					this[n] = style[n];
			}
		}

		/// <summary>
		/// Applies the attributes in this style to an element.
		/// </summary>
		/// <param name="e">Element to receive the attributes in this style.</param>
		public void Apply(C1TextElement e)
		{
			// Each case casts to the type that ParseStyleAttribute or Parse(C1TextElement) stores
			// for that key. Keys with no case here are not applied in this loop.
			foreach (HtmlStyleAttribute s in this.Keys)
			{
				switch (s)
				{
				case HtmlStyleAttribute.TextAlignment:
					var block = e as C1Block;
					if (block != null)
					{
						block.TextAlignment = (C1TextAlignment)this[s];
					}
					break;
				case HtmlStyleAttribute.MarkerStyle:
					var list = e as C1List;
					if (list != null)
					{
						list.MarkerStyle = (TextMarkerStyle)this[s];
					}
					break;
				case HtmlStyleAttribute.VerticalAlign:
					e.VerticalAlignment = (C1VerticalAlignment)this[s];
					break;
				case HtmlStyleAttribute.Margin:
					e.Margin = (Thickness)this[s];
					break;
				case HtmlStyleAttribute.Padding:
					e.Padding = (Thickness)this[s];
					break;
				case HtmlStyleAttribute.TextIndent:
					// Text indent is stored as a pixel length by TryParseLength, so it is set
					// directly as a double.
					e.SetValue<double>(C1Block.TextIndentProperty, (double)this[s]);
					break;
				case HtmlStyleAttribute.FontFamily:
					e.FontFamily = new FontFamily((string)this[s]);
					break;
				case HtmlStyleAttribute.FontSize:
					e.FontSize = (double)this[s];
					break;
				case HtmlStyleAttribute.FontStyle:
					e.FontStyle = (((bool)this[s]) ? FontStyles.Italic : FontStyles.Normal);
					break;
				case HtmlStyleAttribute.FontWeight:
					e.FontWeight = (((bool)this[s]) ? FontWeights.Bold : FontWeights.Normal);
					break;
				case HtmlStyleAttribute.TextDecoration:
					// A false flag (for example, from text-decoration:line-through) clears the
					// decorations instead of leaving them as they were.
					e.TextDecorations = (((bool)this[s]) ? C1TextDecorations.Underline : null);
					break;
				case HtmlStyleAttribute.Color:
					e.Foreground = new SolidColorBrush((Color)this[s]);
					break;
				case HtmlStyleAttribute.BackgroundColor:
					e.Background = new SolidColorBrush((Color)this[s]);
					break;
				case HtmlStyleAttribute.Border:
					e.BorderThickness = (Thickness)this[s];
					break;
				case HtmlStyleAttribute.BorderColor:
					e.BorderBrush = new SolidColorBrush((Color)this[s]);
					break;
				case HtmlStyleAttribute.Cursor:
					e.Cursor = (Cursor)this[s];
					break;
				case HtmlStyleAttribute.BorderSpacing:
					e.SetValue<object>(C1Table.BorderSpacingProperty, this[s]);
					break;
				case HtmlStyleAttribute.BorderCollapse:
					e.SetValue<object>(C1Table.BorderCollapseProperty, this[s]);
					break;
				case HtmlStyleAttribute.ListStyleImage:
					// Any failure while creating the image is swallowed, so a bad URI leaves the
					// marker image unchanged.
					try
					{
						e.SetValue<BitmapImage>(C1List.MarkerImageProperty,
							new BitmapImage((Uri)this[s]));
					}
					catch
					{
					}
					break;
				}
			}
			object o;
			// Line height is handled after the loop so that a font size in the same style has
			// already been applied. For example, line-height 24px with font-size 16px gives a
			// LineHeight of 1.5.
			if (this.TryGetValue(HtmlStyleAttribute.LineHeight, out o))
			{
				e.LineHeight = (double)o / e.FontSize;
			}
			// check for border with no appecified brush:
			var th = e.BorderThickness;
			// Runs after all attributes are applied, so it sees the final thickness and brush. A
			// visible border with no solid, non-transparent brush takes the foreground brush.
			if (th.Left != 0 || th.Top != 0 || th.Right != 0 || th.Bottom != 0)
			{
				var b = e.BorderBrush as SolidColorBrush;
				if (b == null || b.Color == Colors.Transparent)
					e.BorderBrush = e.Foreground;
			}
		}

		/// <summary>
		/// Gets a string containing an HTML style definition for
		/// the styles in this object.
		/// </summary>
		/// <returns>HTML style definition string.</returns>
		public override string ToString()
		{
			// Declarations are written in the dictionary's key order. Keys without a case below,
			// such as line height, width and height, produce no output.
			var sb = new StringBuilder();
			foreach (var s in this.Keys)
			{
				switch (s)
				{
				case HtmlStyleAttribute.BackgroundColor:
					sb.AppendFormat("background-color:{0};",
						ColorTranslator.ToHtml((Color)this[s]));
					break;
				case HtmlStyleAttribute.Color:
					sb.AppendFormat("color:{0};",
						ColorTranslator.ToHtml((Color)this[s]));
					break;
				case HtmlStyleAttribute.FontFamily:
					sb.AppendFormat("font-family:'{0}';", this[s]);
					break;
				case HtmlStyleAttribute.FontSize:
					// Stored sizes are pixels. Dividing by 4/3 gives points, so 16 becomes
					// "font-size:12pt;".
					double size = (double)this[s] / POINT_TO_PIXEL;
					sb.AppendFormat(CultureInfo.InvariantCulture, "font-size:{0:0.##}pt;", size);
					break;
				case HtmlStyleAttribute.FontWeight:
					sb.Append("font-weight:" + ((bool)this[s]? "bold": "normal") + ";");
					break;
				case HtmlStyleAttribute.FontStyle:
					sb.Append("font-style:" + ((bool)this[s]? "italic": "normal") + ";");
					break;
				case HtmlStyleAttribute.TextDecoration:
					sb.Append("text-decoration:" + ((bool)this[s]? "underline"
						: "none") + ";");
					break;
				case HtmlStyleAttribute.Margin:
					WriteThickness(sb, "margin", (Thickness)this[s]);
					break;
				case HtmlStyleAttribute.Padding:
					WriteThickness(sb, "padding", (Thickness)this[s]);
					break;
				case HtmlStyleAttribute.Border:
					// The border colour is taken from BorderColor, then from the text Color, then
					// defaults to black.
					Color c = (this.ContainsKey(HtmlStyleAttribute.BorderColor)
						? (Color)this[HtmlStyleAttribute.BorderColor]
						: (this.ContainsKey(HtmlStyleAttribute.Color)
							? (Color)this[HtmlStyleAttribute.Color]
							: Colors.Black));
					WriteBorder(sb, (Thickness)this[s], c);
					break;
				case HtmlStyleAttribute.TextIndent:
					sb.AppendFormat(CultureInfo.InvariantCulture, "text-indent:{0}px;",
						Math.Round((double)this[s]));
					break;
				case HtmlStyleAttribute.VerticalAlign:
					sb.AppendFormat("vertical-align:{0};", this[s].ToString().ToLower());
					break;
				case HtmlStyleAttribute.TextAlignment:
					sb.AppendFormat("text-align:{0};", this[s].ToString().ToLower());
					break;
				case HtmlStyleAttribute.Cursor:
					sb.AppendFormat("cursor:{0};", CursorTranslator.ToHtml((Cursor)this[s]));
					break;
				case HtmlStyleAttribute.MarkerStyle:
					sb.AppendFormat("list-style-type:{0};",
						MarkerStyleTranslator.ToHtml((TextMarkerStyle)this[s]));
					break;
				case HtmlStyleAttribute.ListStyleImage:
					sb.AppendFormat("list-style-image:url({0});", this[s]);
					break;
				case HtmlStyleAttribute.BorderCollapse:
					// The flag comes from ParseStyleAttribute, which is true only for the value
					// "collapse".
					sb.AppendFormat("border-collapse:{0};", ((bool)this[s] ? "collapse" : "separate"));
					break;
				case HtmlStyleAttribute.BorderSpacing:
					sb.AppendFormat("border-spacing:{0} {1};",
						((Size)this[s]).Width + "px", ((Size)this[s]).Height + "px");
					break;
				}
			}
			return sb.ToString();
		}
		#endregion Public

		#region Fonts
		/// <summary>
		/// 72 points and 96 pixels both make an inch, so pixels = points × 4/3. This is used both
		/// when parsing lengths and when writing them out.
		/// </summary>
		internal const double POINT_TO_PIXEL = 4.0 / 3.0;
		internal const int DEFAULT_SPACE_AFTER = 10;

		/// <summary>
		/// Converts the old (HTML 2.0) FONT SIZE attribute to new values (using STYLE).
		/// </summary>
		/// <param name="size">
		/// Font size specified with the <c>size</c> attribute of the <c>font</c> tag.
		/// </param>
		/// <returns>Converted font size.</returns>
		public static string ConvertOldFontSize(string size)
		{
			int n;
			// Requires a leading digit, so signed or relative sizes such as "+1" are returned
			// unchanged.
			if (!string.IsNullOrEmpty(size) && char.IsDigit(size, 0) && int.TryParse(size, out n))
			{
				// Sizes 1 to 7 map to the numbers shown, whose point equivalents appear in the
				// inline notes. For example, "3" returns "12". Any other number, such as "9",
				// comes back as its own digits.
				switch (Math.Abs(n))
				{
				case 1:
					n = 8 /* 6pt */;
					break;
				case 2:
					n = 10 /* 7.5pt */;
					break;
				case 3:
					n = 12 /* 9pt */;
					break;
				case 4:
					n = 14 /* 10.5pt */;
					break;
				case 5:
					n = 18 /* 13.5pt */;
					break;
				case 6:
					n = 24 /* 18pt */;
					break;
				case 7:
					n = 36 /* 27pt */;
					break;
				}
				size = n.ToString();
			}
			return size;
		}
		#endregion Fonts

		#region Writing
		private static void WriteThickness(StringBuilder sb, string name, Thickness t)
		{
			// simple case:
			if (t.Left == t.Top && t.Left == t.Right && t.Left == t.Bottom)
			{
				WriteThicknessSide(sb, name, t.Left);
				return;
			}
			WriteThicknessSide(sb, name + "-left", t.Left);
			WriteThicknessSide(sb, name + "-top", t.Top);
			WriteThicknessSide(sb, name + "-right", t.Right);
			WriteThicknessSide(sb, name + "-bottom", t.Bottom);
		}

		private static void WriteThicknessSide(StringBuilder sb, string name, double width)
		{
			// Negative sides are omitted. A width of 20 pixels is written as "15pt".
			if (width >= 0)
			{
				double val = width / POINT_TO_PIXEL;
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1:0.##}pt;", name, val);
			}
		}

		private static void WriteBorder(StringBuilder sb, Thickness t, Color color)
		{
			// simple case:
			if (t.Left == t.Top && t.Left == t.Right && t.Left == t.Bottom)
			{
				WriteBorderSide(sb, "border", t.Left, color);
				return;
			}
			WriteBorderSide(sb, "border-left", t.Left, color);
			WriteBorderSide(sb, "border-top", t.Top, color);
			WriteBorderSide(sb, "border-right", t.Right, color);
			WriteBorderSide(sb, "border-bottom", t.Bottom, color);
		}

		private static void WriteBorderSide(StringBuilder sb, string name, double width, Color c)
		{
			// Zero-width sides are omitted, so a thickness of (2,0,2,0) writes only the left and
			// right borders, each as "solid 1.5pt" followed by the colour.
			if (width != 0)
			{
				double val = width / POINT_TO_PIXEL;
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:solid {1:0.##}pt {2};",
					name, val, ColorTranslator.ToHtml(c));
			}
		}
		#endregion Writing

		#region Parsing
		/// <summary>
		/// Names arrive lowercased. Colours and lengths are stored only when they parse, while font
		/// and alignment values always store whatever their parser returns.
		/// </summary>
		private void ParseStyleAttribute(string name, string value)
		{
			double length;
			Color color;
			switch (name)
			{
			case "background-color":
				if (ColorTranslator.TryParse(value, out color))
					this[HtmlStyleAttribute.BackgroundColor] = color;
				break;
			case "color":
				if (ColorTranslator.TryParse(value, out color))
					this[HtmlStyleAttribute.Color] = color;
				break;
			case "font-family":
				this[HtmlStyleAttribute.FontFamily] = ParseFontFamily(value);
				break;
			case "font-size":
				this[HtmlStyleAttribute.FontSize] = ParseFontSize(value);
				break;
			case "font-style":
				this[HtmlStyleAttribute.FontStyle] = ParseFontStyle(value);
				break;
			case "font-weight":
				this[HtmlStyleAttribute.FontWeight] = ParseFontWeight(value);
				break;
			case "text-decoration":
				this[HtmlStyleAttribute.TextDecoration] = ParseTextDecoration(value);
				break;
			case "text-align":
				this[HtmlStyleAttribute.TextAlignment] = ParseTextAlignment(value);
				break;
			case "vertical-align":
				this[HtmlStyleAttribute.VerticalAlign] = ParseInlineAlignment(value);
				break;
			case "width":
				if (TryParseLength(value, out length))
					this[HtmlStyleAttribute.Width] = length;
				break;
			case "height":
				if (TryParseLength(value, out length))
					this[HtmlStyleAttribute.Height] = length;
				break;
			case "line-height":
				if (TryParseLength(value, out length))
					this[HtmlStyleAttribute.LineHeight] = length;
				break;
			case "cursor":
				var cursor = CursorTranslator.FromHtml(value);
				if (cursor != null)
					this[HtmlStyleAttribute.Cursor] = cursor;
				break;
			case "list-style-type":
				TextMarkerStyle marker;
				if (MarkerStyleTranslator.TryParse(value, out marker))
					this[HtmlStyleAttribute.MarkerStyle] = marker;
				break;
			case "list-style-image":
				Uri uri;
				if (TryParseUrl(value, out uri))
					this[HtmlStyleAttribute.ListStyleImage] = uri;
				break;
			case "border-collapse":
				// Any value other than exactly "collapse" stores false, which ToString writes as
				// "separate".
				this[HtmlStyleAttribute.BorderCollapse] = (value == "collapse");
				break;
			case "border-spacing":
				this[HtmlStyleAttribute.BorderSpacing] = ParseBorderSpacing(value);
				break;
			case "text-indent":
				if (TryParseLength(value, out length))
					this[HtmlStyleAttribute.TextIndent] = length;
				break;
			default:
				// Prefix checks cover the per-side forms, such as margin-left and padding-top.
				// border-color is tested before the general border prefix so that it is not read
				// as a border shorthand.
				if (name.StartsWith("margin"))
				{
					this[HtmlStyleAttribute.Margin] = ParseThickness(HtmlStyleAttribute.Margin, name, value);
				}
				else if (name.StartsWith("padding"))
				{
					this[HtmlStyleAttribute.Padding] = ParseThickness(HtmlStyleAttribute.Padding, name, value);
				}
				else if (name.StartsWith("border-color"))
				{
					if (ColorTranslator.TryParse(value, out color))
						this[HtmlStyleAttribute.BorderColor] = color;
				}
				else if (name.StartsWith("border"))
				{
					ParseBorder(name, value);
				}
				break;
			}
		}

		private bool TryParseUrl(string value, out Uri uri)
		{
			uri = null;
			try
			{
				// Accepts url(...) with optional single or double quotes and surrounding spaces.
				// For example, url('a.png') yields a.png. The URI may be relative or absolute.
				var m = Regex.Match(value.Trim(), @"^url\(\s*('|"")?(?<url>.*?)('|"")?\s*\)$");
				if (m.Success)
				{
					uri = new Uri(m.Groups["url"].Value, UriKind.RelativeOrAbsolute);
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		private Thickness ParseThickness(HtmlStyleAttribute att, string name, string value)
		{
			// Starts from any thickness already stored, so "margin:10px" followed by
			// "margin-left:5px" combine into one thickness.
			var t = this.ContainsKey(att) ? (Thickness)this[att] : new Thickness();
			double length;

			// single side:
			int dash = name.IndexOf('-');
			// A dash in the name means a single-side property. For example, "margin-top" sets only
			// Top, and an unknown suffix returns the thickness unchanged.
			if (dash > -1)
			{
				if (TryParseLength(value, out length))
				{
					switch (name.Substring(dash + 1))
					{
					case "top":
						t.Top = length;
						break;
					case "right":
						t.Right = length;
						break;
					case "bottom":
						t.Bottom = length;
						break;
					case "left":
						t.Left = length;
						break;
					}
				}
				return t;
			}

			// all sides:
			var parts = value.Split(WHITESPACE, StringSplitOptions.RemoveEmptyEntries);
			// Four or more values are taken in top, right, bottom, left order. Any of them that
			// fails to parse leaves that side as it was.
			if (parts.Length >= 4)
			{
				if (TryParseLength(parts[0], out length))
					t.Top = length;
				if (TryParseLength(parts[1], out length))
					t.Right = length;
				if (TryParseLength(parts[2], out length))
					t.Bottom = length;
				if (TryParseLength(parts[3], out length))
					t.Left = length;
			}
			else if (parts.Length > 0 && TryParseLength(value, out length))
			{
				t.Top = t.Right = t.Bottom = t.Left = length;
			}
			return t;
		}

		private void ParseBorder(string name, string values)
		{
			double width = double.NaN;
			Color color = Colors.Transparent;
			bool hasColor = false;
			// Each token is a width keyword, a length or a colour. When several widths are given,
			// the last one wins. Tokens that are neither a length nor a parsed colour are ignored.
			foreach (string part in values.Split(WHITESPACE))
			{
				switch (part)
				{
				case "thick":
					// The keyword widths are taken as already in pixels and are not converted.
					width = 6;
					break;
				case "medium":
					width = 4;
					break;
				case "thin":
					width = 2;
					break;
				default:
					double length;
					Color c;
					if (TryParseLength(part, out length))
					{
						width = length;
					}
					else if (ColorTranslator.TryParse(part, out c))
					{
						color = c;
						hasColor = true;
					}
					break;
				}
			}
			if (hasColor)
			{
				this[HtmlStyleAttribute.BorderColor] = color;
			}
			// NaN marks that no width was given, so a colour-only declaration leaves the stored
			// border thickness untouched.
			if (!double.IsNaN(width))
			{
				// border-width and border-top-width name the same sides as border and border-top.
				name = name.Replace("-width", string.Empty);
				int dash = name.IndexOf('-');
				// With no side left in the name (border or border-width), all four sides get the
				// width.
				if (dash < 0)
				{
					this[HtmlStyleAttribute.Border] = new Thickness(width);
					return;
				}
				// Per-side widths update the existing border thickness, so border-top and
				// border-left declarations accumulate.
				var t = this.ContainsKey(HtmlStyleAttribute.Border)
					? (Thickness)this[HtmlStyleAttribute.Border]
					: new Thickness();
				switch (name.Substring(dash + 1))
				{
				case "top":
					t.Top = width;
					break;
				case "right":
					t.Right = width;
					break;
				case "bottom":
					t.Bottom = width;
					break;
				case "left":
					t.Left = width;
					break;
				}
				this[HtmlStyleAttribute.Border] = t;
			}
		}

		private static Size ParseBorderSpacing(string value)
		{
			var parts = value.Split(WHITESPACE);
			double width = 0;
			double height = 0;
			// A single value is used for both directions. For example, "4px" gives a size of 4 by
			// 4.
			if (parts.Length >= 1)
			{
				TryParseLength(parts[0], out width);
				height = width;
			}
			if (parts.Length >= 2)
			{
				// If the second value fails to parse, the failed parse sets the height to 0
				// instead of keeping the first value.
				TryParseLength(parts[1], out height);
			}
			return new Size(width, height);
		}

		private static string ParseFontFamily(string value)
		{
			var families = value.Split(new char[] { ',' });
			// Only the first family in the list is kept, without its quotes, because the element
			// takes a single family name.
			return families[0].Trim().Trim(new char[] { '\'', '\"' });
		}

		private static double ParseFontSize(string s)
		{
			// Relative sizes are measured from a fixed 16px (12pt), not from any inherited size.
			double size = 16;
			switch (s.ToLower())
			{
			case "xx-small":
				return 10.666666666666666 /* 8pt */;
			case "x-small":
				return 13.333333333333332 /* 10pt */;
			case "small":
				return 16 /* 12pt */;
			case "medium":
				return 18.666666666666664 /* 14pt */;
			case "large":
				return 24 /* 18pt */;
			case "x-large":
				return 32 /* 24pt */;
			case "xx-large":
				return 48 /* 36pt */;
			case "larger":
				// "larger" and "smaller" step 2px from the 16px base; "smaller" never goes below
				// 4px.
				return size + 2;
			case "smaller":
				return Math.Max(4, size - 2);
			}
			double length;
			if (!TryParseLength(s, out length))
				return size;
			// A leading sign makes the size relative: each unit adds or removes 2px. For example,
			// "+1" gives 18 and "-2" gives 12, with a floor of 4.
			switch (s[0])
			{
			case '+':
				return size + 2 * length;
			case '-':
				return Math.Max(4, size - 2 * Math.Abs(length));
			}
			return length;
		}

		internal static bool TryParseLength(string s, out double value)
		{
			// split number from unit:
			int end = s.Length;
			// Walks back past trailing non-digits to split off the unit. For example, "1.5em"
			// splits into "1.5" and "em". An empty or all-letter string leaves nothing to parse
			// and returns false.
			while (end > 0 && !char.IsDigit(s[end - 1]))
				end--;

			var styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
				NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
				NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
			// Parsing uses the invariant culture, so '.' is always the decimal point whatever the
			// user's locale.
			if (!double.TryParse(s.Substring(0, end), styles, CultureInfo.InvariantCulture, out value))
				return false;

			// convert to points:
			switch (s.Substring(end).ToLower())
			{
			case "pt":
				break;
			case "cm":
				value *= 28.346456692913385;
				break;
			case "mm":
				value *= 2.834645669291339;
				break;
			case "pica":
				// A pica is 12pt. 'em' and 'ex' below are taken as a fixed 10pt each, not relative
				// to any inherited font size.
				value *= 12;
				break;
			case "em":
				value *= 10;
				break;
			case "ex":
				value *= 10;
				break;
			case "%":
				// A percentage is taken against a fixed 12pt, so 100% becomes 12pt, which is 16px.
				value *= 0.12;
				break;
			case "in":
				value *= 72;
				break;
			default:
				// pixels
				value *= 0.75;
				break;
			}

			// convert to pixels:
			value *= POINT_TO_PIXEL;
			return true;
		}

		private static bool ParseFontStyle(string s)
		{
			// The value is matched exactly and is case-sensitive; anything else means normal.
			return s == "italic" || s == "oblique";
		}

		private static bool ParseFontWeight(string s)
		{
			if (s.StartsWith("bold", StringComparison.OrdinalIgnoreCase))
				return true;
			// Names starting with "bold" (including "bolder"), or numbers whose first digit is 7
			// to 9 such as "700", count as bold. "600" and "1000" do not.
			return s.Length > 0 && char.IsDigit(s, 0) && s[0] >= '7';
		}

		private static bool ParseTextDecoration(string s)
		{
			// Only an exact "underline" is true, so "none" and "line-through" both store false.
			return s == "underline";
		}

		private static C1TextAlignment ParseTextAlignment(string s)
		{
			switch (s.ToLower())
			{
			case "right":
				return C1TextAlignment.Right;
			case "center":
				return C1TextAlignment.Center;
			case "justify":
				return C1TextAlignment.Justify;
			}
			// Unrecognised values, including "left", fall back to left alignment.
			return C1TextAlignment.Left;
		}

		private static C1VerticalAlignment ParseInlineAlignment(string s)
		{
			switch (s.ToLower())
			{
			case "baseline":
				return C1VerticalAlignment.Baseline;
			case "middle":
				return C1VerticalAlignment.Middle;
			case "bottom":
			case "text-bottom":
				return C1VerticalAlignment.Bottom;
			case "sub":
				return C1VerticalAlignment.Sub;
			case "top":
			case "text-top":
				return C1VerticalAlignment.Top;
			case "super":
				return C1VerticalAlignment.Super;
			default:
				// Unrecognised values fall back to baseline.
				return C1VerticalAlignment.Baseline;
			}
		}
		#endregion Parsing
	}
}
