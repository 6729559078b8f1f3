using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace C1.Silverlight.RichTextBox.Documents
{
	/// <summary>
	/// Stylesheet is used to represent a collection of HTML styles.
	/// 
	/// The collection is indexed by HTML tag names.
	/// </summary>
	internal class StyleSheet : Dictionary<string, HtmlStyle>
	{
		// def stylesheet ------------------------------------------------

        const string _defaultSheet =
            "H1,H2,H3,H4,H5,H6 { font-weight:bold; }" +
            "H1 		       { font-size:24pt; }" +
            "H2                { font-size:18pt; }" +
            "H3,BIG 		   { font-size:14pt; }" +
            "H4 		       { font-size:12pt; }" +
            "H5			       { font-size:10pt; }" +
            "H6,SMALL		   { font-size:8pt; }" +
            "PRE,XMP,LISTING   { font-family:Courier New;font-size:10pt;white-space:pre; }" +
            "CODE,TT,KBD,SAMP  { font-family:Courier New;font-size:10pt; }" +
            "LISTING           { font-size:8pt; }" +
            "CENTER            { text-align:center; }" +
            "BLOCKQUOTE        { margin-left:30pt;margin-right:20pt;margin-bottom:10pt; }" +
            "OL,UL,DIR,MENU    { margin-left:30pt;margin-bottom:10pt; }" +
            "A                 { color:blue;text-decoration:underline; }" +
            "DL                { margin-left:0pt; }" +
            "DT                { margin-left:0pt;margin-bottom:0pt; }" +
            "DD                { margin-left:30pt;margin-bottom:0pt; }" +
            "B,STRONG          { font-weight:bold; }" +
            "I,EM,DFN          { font-style:italic; }" +
            "ADDRESS,CITE,VAR  { font-style:italic; }" +
            "U,INS             { text-decoration:underline; }" +
            "S,STRIKE,DEL      { text-decoration:line-through; }" +
			"SUP               { vertical-align:super;font-size:smaller; }" +
			"SUB               { vertical-align:sub;font-size:smaller; }";

		static Regex _rxComments = new Regex(@"/\*.*?\*/", RegexOptions.Singleline);

		#region Construct
		/// <summary>
		/// Initializes a new instance of the <see cref="StyleSheet"/> class.
		/// </summary>
		public StyleSheet()
			: base(StringComparer.OrdinalIgnoreCase)
		{
			// The defaults are loaded first, so sheets parsed later merge into them and override
			// matching properties. Names the parser does not know, such as white-space, are
			// dropped.
			ParseSheet(_defaultSheet);
		}
		#endregion Construct

		#region Public

		/// <summary>
		/// Gets the HTML style for an HTML tag.
		/// </summary>
		/// <param name="name">HTML tag name.</param>
		/// <returns>HTML style definition for the tag.</returns>
		public HtmlStyle GetStyle(string name)
		{
			HtmlStyle st = null;
			// A tag with no rule gives null, not an empty style.
			if (!this.TryGetValue(name, out st))
				return null;
			return st;
		}

		/// <summary>
		/// Parses <c>styleSheet</c>, merges style definitions into this stylesheet.
		/// </summary>
		/// <param name="styleSheet">
		/// Stylesheet containing style definitions to merge with this stylesheet.
		/// 
		/// Style properties for already-defined tags are concatenated, overriding
		/// the original property in the event of a conflict.
		/// </param>
		public void ParseSheet(string styleSheet)
		{
			ParseSheetInternal(styleSheet);
		}

		#endregion Public

		private void ParseSheetInternal(string styleSheet)
		{
			if (string.IsNullOrEmpty(styleSheet))
				return;

			// HtmlStyle syntax:
			//
			//   H1: { font-family:verdana; color:red; }

			// remove comments:
			styleSheet = _rxComments.Replace(styleSheet, string.Empty);

			int pos = 0;
			while (pos < styleSheet.Length)
			{
				// get tag names (split on commas):
				int end = styleSheet.IndexOf('{', pos);
				// A selector list without a following '{', or a block without its '}', ends
				// parsing. The rules parsed before it are kept.
				if (end < 0)
					return;
				var tags = styleSheet.Substring(pos, end - pos).Split(new char[] { ',' });
				for (var i = 0; i < tags.Length; i++)
					tags[i] = tags[i].Trim().ToLower();

				// get style definition(s):
				pos = end + 1;
				end = styleSheet.IndexOf('}', pos);
				if (end < 0)
					return;
				var styleDef = styleSheet.Substring(pos, end - pos);
				// One parsed style is shared by every tag in the list. MergeWith copies its
				// entries, so each tag keeps its own dictionary.
				var style = new HtmlStyle(styleDef);

				// apply style(s) to tags:
				foreach (var tag in tags)
				{
					HtmlStyle st;
					if (!this.TryGetValue(tag, out st))
					{
						st = new HtmlStyle();
						this[tag] = st;
					}
					// concatenate new style definition(s) with existing ones:
					st.MergeWith(style);
				}
				pos = end + 1;
			}
		}
	}
}
