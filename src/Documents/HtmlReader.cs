/*
 * Pull-style HTML tokenizer: each Read call moves through the text and loads the current node's
 * name, namespace, attributes, value and type into the reader itself, which is an HtmlNode.
 * Callers read those properties after Read returns true, and Clone keeps a copy before the next
 * Read overwrites them. ReadInternal reads either a tag, which ends at the first unquoted '>' or
 * at "-->" for a comment, or a run of text up to the next '<'. A self-closing tag, br or hr is
 * followed on the next call by a synthetic EndElement. Read tracks pre, script and style to decide
 * whitespace collapsing and entity decoding, and records namespace prefixes declared by
 * ?xml:namespace tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Browser;
using System.Xml;


namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a node read by the HTML parser.
    /// </summary>
    public class HtmlNode
    {
        /// <summary>
        /// NodeType stays None until the reader parses a node into it.
        /// </summary>
        public HtmlNode()
        {
            Attributes = new NameValueCollection();
            NodeType = XmlNodeType.None;
        }

        public string Name { get; set; }
        public string Namespace { get; set; }
        public string Value { get; set; }
        public NameValueCollection Attributes { get; set; }
        public XmlNodeType NodeType { get; set; }

        /// <summary>
        /// The name comparison is case-sensitive, so it relies on the parser having lowercased
        /// Name.
        /// </summary>
        public bool IsDiv
        {
            get
            {
                return IsDivTag(Name);
            }
        }

        public string CompleteName
        {
            get
            {
                // With Namespace "o" and Name "p" this yields "o:p"; with no namespace it is just
                // the name.
                return String.IsNullOrEmpty(Namespace) ? Name : Namespace + ":" + Name;
            }
        }

        /// <summary>
        /// Gives a snapshot that later Read calls, which overwrite the reader's own properties, do
        /// not change.
        /// </summary>
        public HtmlNode Clone()
        {
            // The memberwise copy shares the attribute collection, so it is copied to keep the
            // clone independent.
            HtmlNode node = (HtmlNode)this.MemberwiseClone();
            node.Attributes = new NameValueCollection();
            foreach (string key in Attributes.Keys)
            {
                node.Attributes[key] = Attributes[key];
            }
            return node;
        }

        private static bool IsDivTag(string name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                switch (name)
                {
                    case "div":
                    case "hr":
                    case "body":
                    case "p":
                    case "center":
                    case "pre":
                    case "blockquote":
                    case "h1":
                    case "h2":
                    case "h3":
                    case "h4":
                    case "h5":
                    case "h6":
                    case "table":
                    case "tr":
                    case "td":
                    case "tbody":
                    case "tfoot":
                    case "thead":
                    case "dl":
                    case "dd":
                    case "dt":
                    case "ul":
                    case "ol":
                    case "li":
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Implements HTML parser.
    /// </summary>
    internal class HtmlReader : HtmlNode
    {
        private const string COMMENT_TAG = "!--";
        private static Regex _rxWhiteSpace = new Regex(@"\s+");
        /// <summary>
        /// Splits a tag body into the name (the first non-whitespace run) and the rest as
        /// attributes, which may span lines; it does not match when nothing follows the name, such
        /// as "br/".
        /// </summary>
        private static Regex _rxTag = new Regex(@"(\S+)\s+(.*)$", RegexOptions.Singleline);
        private static char[] _whiteSpace = new char[] { ' ', '\t', '\n', '\r' };
        private static char[] _whiteSpaceEquals = new char[] { ' ', '\t', '\n', '\r', '='};
        private string _html;
        /// <summary>
        /// Index of the next unread character; it is set to Int32.MaxValue at the end so further
        /// reads keep returning false.
        /// </summary>
        private int _position;
        /// <summary>
        /// Set inside pre, where whitespace runs are kept as they are.
        /// </summary>
        private bool _preformatted = false;
        /// <summary>
        /// Set inside script or style, where text is not entity-decoded.
        /// </summary>
        private bool _rawInput = false;
        /// <summary>
        /// Set after a block tag, br or hr, so that leading whitespace of the following text is
        /// dropped.
        /// </summary>
        private bool _trimStart = false;
        /// <summary>
        /// Set when the node just read closes itself, so the next read returns its EndElement.
        /// </summary>
        private bool _closeElement = false;
        private bool _skipWhiteSpace = false;
        /// <summary>
        /// Maps each declared prefix to its namespace, used to split prefixed tag names.
        /// </summary>
        private Dictionary<string, string> _namespaces = new Dictionary<string, string>();

        public HtmlReader(Stream stream)
        {
            // Disposing the StreamReader also closes the underlying stream, so the caller's stream
            // is closed after construction.
            using (StreamReader sr = new StreamReader(stream))
            {
                SetHtml(sr.ReadToEnd());
            }
        }

        public HtmlReader(string html)
        {
            SetHtml(html);
        }

        public bool Read()
        {
            if (ReadInternal())
            {
                // Only names without a namespace reach these cases, apart from the literal
                // "?xml:namespace", whose prefix is never stored as a namespace.
                switch (this.CompleteName.ToLower())
                {
                    case "pre":
                        // Becomes true on the start tag and false on any end tag with the same
                        // name.
                        _preformatted = this.NodeType == XmlNodeType.Element;
                        break;
                    case "script":
                    case "style":
                        _rawInput = this.NodeType == XmlNodeType.Element;
                        break;
                    // For a tag like ?xml:namespace prefix="o" ns="x", later tags named o:p get
                    // Name "p" and Namespace "x".
                    case "?xml:namespace":
                        string prefix = this.Attributes["prefix"];
                        string ns = this.Attributes["ns"];
                        if (!String.IsNullOrEmpty(prefix) && !String.IsNullOrEmpty(ns))
                        {
                            _namespaces[prefix] = ns;
                        }
                        break;
                }
                return true;
            }
            return false;
        }

        public bool SkipWhiteSpace
        {
            get { return _skipWhiteSpace; }
            set { _skipWhiteSpace = value; }
        }

        private void SetHtml(string html)
        {
            // Line breaks are reduced to single '\n' characters before any scanning.
            _html = html.Replace("\r\n", "\n");
        }

        private bool ReadInternal()
        {
            // The synthetic end element keeps the Name and Attributes of the start tag, because
            // ParseTag is not called again here.
            if (_closeElement)
            {
                _closeElement = false;
                this.NodeType = XmlNodeType.EndElement;
                return true;
            }

            //Parse empty tag initially
            ParseTag(String.Empty);

            Value = String.Empty;
            // At the end of input the node is reset and the position is pinned, so every later
            // call also returns false.
            if (_position >= _html.Length)
            {
                //Set Empty Node
                ParseTag(String.Empty);
                _position = Int32.MaxValue;
                return false;
            }

            int end;
            // A '<' with no closing '>' does not form a tag and is read below as part of the text.
            if (_html[_position] == '<')
            {
                //Check if Tag, or comment
                // Quotes in a comment's text quote nothing, so they must not hide its closing ">".
                end = String.CompareOrdinal(_html, _position + 1, COMMENT_TAG, 0, COMMENT_TAG.Length) == 0
                    ? _html.IndexOf('>', _position + 1)
                    : IndexOfUnquoted(_html, '>', _position + 1);
                if (end > -1)
                {
                    //Parse Tag Node
                    string tag = _html.Substring(_position + 1, end - _position - 1);
                    // A comment runs to "-->" rather than to the first '>'; for "<!--a-->" at 0,
                    // commentEnd is 5, Value is "a" and reading resumes at 8.
                    if (tag.StartsWith(COMMENT_TAG))
                    {
                        //Parse Comment
                        int commentEnd = _html.IndexOf("-->", _position + 1);
                        if (commentEnd > -1)
                        {
                            tag = COMMENT_TAG;
                            end = commentEnd + 2;
                            Value = _html.Substring(_position + 4, commentEnd - _position - 4);
                        }
                    }
                    ParseTag(tag);
                    // Resumes after the tag's closing '>'.
                    _position = end + 1;

                    //Set Indenting Flag
                    _trimStart = this.IsDiv || (this.Name == "br" || this.Name == "hr");

                    return true;
                }
            }
            // The search starts one past _position, so a '<' that did not form a tag stays in the
            // text; with "a<b" and no '>', the text read at that '<' is "<b".
            end = _html.IndexOf('<', _position + 1);
            if (end < 0)
            {
                end = _html.Length;
            }
            SetText(_html.Substring(_position, end - _position));
            _position = end;
            _trimStart = false;
            // With SkipWhiteSpace set, text that is only whitespace is skipped by reading the next
            // node through Read, so pre, script and namespace tracking still runs.
            return !_skipWhiteSpace || Value.Trim().Length > 0 || Read();
        }

        private void SetText(string value)
        {
            // The type is decided on the raw text, before trimming or collapsing.
            NodeType = value.Trim().Length > 0 ? XmlNodeType.Text : XmlNodeType.Whitespace;
            if (_trimStart)
            {
                value = value.TrimStart();
            }
            if (!_preformatted)
            {
                // Whitespace runs collapse to one space, so "a \n\t b" becomes "a b".
                value = _rxWhiteSpace.Replace(value, " ");
            }
            if (!_rawInput)
            {
                // Entities are decoded here, so "&amp;" becomes "&".
                value = HttpUtility.HtmlDecode(value);
            }
            Value = value;
        }

        /// <summary>
        /// Returns the first chrFind outside quotes, or -1. Single quotes inside double quotes do
        /// not toggle, and double quotes inside single quotes do not either, so in a tag like a
        /// title="x&gt;y"&gt; the second '&gt;' is found.
        /// </summary>
        private static int IndexOfUnquoted(string str, char chrFind, int start)
        {
            bool bQuoted = false;
            bool bDoubleQuoted = false;
            for (int i = start; i < str.Length; i++)
            {
                if (str[i] == chrFind)
                {
                    if (!bQuoted && !bDoubleQuoted)
                    {
                        return i;
                    }
                }
                else switch (str[i])
                    {
                        case '\'':
                            if (!bDoubleQuoted) bQuoted = !bQuoted;
                            break;
                        case '"':
                            if (!bQuoted) bDoubleQuoted = !bDoubleQuoted;
                            break;
                    }
            }
            return -1;
        }

        /// <summary>
        /// Resets the node, leaving it empty when tag is empty, then sets the lowercased name, the
        /// node type and the attributes from the tag body.
        /// </summary>
        private void ParseTag(string tag)
        {
            //Reset values
            this.Name = String.Empty;
            this.Namespace = String.Empty;
            this.Attributes.Clear();
            this.NodeType = XmlNodeType.None;
            _closeElement = false;

            if (tag.Length > 0)
            {
                //Match Tag Value and Attributes
                Match matchTag = _rxTag.Match(tag);
                // Without a split, the whole tag is the name minus trailing slashes, so "br/"
                // gives "br".
                this.Name = matchTag.Success ? matchTag.Groups[1].Value.ToLower() : tag.ToLower().TrimEnd(new char[] {'/'});

                //Extract Value
                if (this.Name == COMMENT_TAG)
                {
                    //Comment Tag
                    this.Name = String.Empty;
                    this.NodeType = XmlNodeType.Comment;
                }
                else if (this.Name.StartsWith("/"))
                {
                    //End Tag
                    this.NodeType = XmlNodeType.EndElement;
                    this.Name = this.Name.Substring(1);
                }
                else
                {
                    this.NodeType = XmlNodeType.Element;
                    // A trailing '/' or the names br and hr mark the element as closing itself.
                    _closeElement = tag.TrimEnd().EndsWith("/") || this.Name == "br" || this.Name == "hr";
                }
                // A prefix is stripped only when it was declared; otherwise the colon stays in
                // Name and Namespace stays empty.
                int pos = this.Name.IndexOf(':');
                if (pos >= 0)
                {
                    string prefix = this.Name.Substring(0, pos);
                    string ns;
                    if (_namespaces.TryGetValue(prefix, out ns))
                    {
                        this.Namespace = ns;
                        this.Name = this.Name.Substring(pos + 1);
                    }
                }

                if (matchTag.Success && matchTag.Groups.Count > 2)
                {
                    //Process any matched Attributes
                    string strAtts = matchTag.Groups[2].Value.Trim();
                    // Attributes are parsed only when the tag regex split a rest off the name.
                    ParseAttributes(strAtts);
                }
            }
        }

        /// <summary>
        /// Parse string of attributes, into Collection
        /// </summary>
        private void ParseAttributes(string atts)
        {
            // Walks name[=value] pairs; for a=1 b="x y" c it stores a as "1", b as "x y" and c as
            // null.
            for (int iPos = 0; iPos < atts.Length; )
            {
                //Trim leading whitespaces
                while (iPos < atts.Length - 1 && Char.IsWhiteSpace(atts, iPos))
                {
                    iPos++;
                }

                //Find next whitespace or equals to get attribute name
                int iPosEnd = atts.IndexOfAny(_whiteSpaceEquals, iPos);
                if (iPosEnd < 0)
                {
                    iPosEnd = atts.Length;
                }
                string attName = atts.Substring(iPos, iPosEnd - iPos);

                // A trailing '/' is stripped so that a name written directly before "/>" is kept
                // clean.
                attName = attName.TrimEnd('/').ToLower();

                //Find start of next non whitespace char
                iPos = iPosEnd;
                while (iPos < atts.Length - 1 && char.IsWhiteSpace(atts, iPos))
                {
                    iPos++;
                }

                //Parse Attribute Value if any
                string attVal = null;
                // An attribute without '=' gets a null value.
                if (iPos < atts.Length && atts[iPos] == '=')
                {
                    //Found Value
                    iPos++;

                    //Find start of value
                    while (iPos < atts.Length - 1 && Char.IsWhiteSpace(atts, iPos))
                    {
                        iPos++;
                    }
                    if (iPos < atts.Length)
                    {
                        //Double or Single Quote?
                        char chrFind = atts[iPos];
                        if (chrFind == '\'' || chrFind == '\"')
                        {
                            iPosEnd = atts.IndexOf(chrFind, iPos + 1);
                            if (iPosEnd < 0)
                            {
                                iPosEnd = atts.Length;
                            }
                            attVal = atts.Substring(iPos + 1, iPosEnd - iPos - 1);
                        }
                        else
                        {
                            iPosEnd = atts.IndexOfAny(_whiteSpace, iPos + 1);
                            if (iPosEnd < 0)
                            {
                                iPosEnd = atts.Length;
                            }
                            // An unquoted value ends at whitespace and loses any trailing '/'.
                            attVal = atts.Substring(iPos, iPosEnd - iPos).TrimEnd('/');
                        }
                        // Steps past the closing quote or the whitespace that ended the value.
                        iPos = iPosEnd + 1;
                    }
                }
                // A repeated name keeps its last value because the indexer overwrites.
                Attributes[attName] = attVal;
            }
        }
   }
}
