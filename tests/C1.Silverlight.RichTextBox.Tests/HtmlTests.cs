using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Serialization;
using Xunit;

namespace C1.Silverlight.RichTextBox.Tests
{
    /// <summary>
    /// HTML import and export through C1TextRange.Html and HtmlFilter.
    /// </summary>
    public class HtmlTests
    {
        const string Sample =
            "<html><head><style><!-- .big { font-size:18pt; color:#f00 } --></style></head><body>" +
            "<p style='text-align:center;margin-left:15pt'>A <b>bold</b> <i>it</i> <u>un</u> <span class=big>big</span>" +
            " <span style='color:rgb(0,128,0);font-size:9pt'>g</span><script>x</script></p>" +
            "<p><a href='http://x.org/'>link</a></p>" +
            "<ol type='i'><li>one<li>two<ul><li>n</ul></ol><ul style='list-style-type:square'><li>three</ul>" +
            "<table border=1><tr><td>c1<td style='border:2px solid blue'>c2</tr></table>" +
            "</body>after";

        static C1Document Import(string html)
        {
            var doc = new C1Document();
            doc.ContentRange.Html = html;
            return doc;
        }

        static IEnumerable<C1TextElement> All(C1TextElement e)
        {
            // Pre-order walk, so First and the list order below follow document order: the ol,
            // then its nested ul, then the square ul.
            return new[] { e }.Concat(e.Children.SelectMany(All));
        }

        static C1Run Run(C1Document doc, string text)
        {
            // Throws if no run has exactly this text.
            return All(doc).OfType<C1Run>().First(r => r.Text == text);
        }

        static T First<T>(C1Document doc)
        {
            return All(doc).OfType<T>().First();
        }

        static Color ColorOf(Brush b)
        {
            // Throws unless the brush is a SolidColorBrush.
            return ((SolidColorBrush)b).Color;
        }

        // The tree with run texts and local style values (brushes by colour), to compare documents.
        static string Dump(C1TextElement e)
        {
            var run = e as C1Run;
            // Style values are sorted so their order doesn't matter, and brushes are shown by
            // colour because two imports never share brush instances.
            return e.GetType().Name + (run != null ? "'" + run.Text + "'" : "") + "{" +
                string.Join(",", e.Style.Values.Select(v => "" + (v is SolidColorBrush ? ColorOf((Brush)v) : v)).OrderBy(v => v)) +
                "}(" + string.Join(" ", e.Children.Select(Dump)) + ")";
        }

        [Fact]
        public void ImportBuildsElementsAndStyles()
        {
            var doc = Import(Sample);
            // Each block end gives a line break; the script and the text after the body are dropped.
            Assert.Equal("A bold it un big g\nlink\none\n\ntwo\nn\n\n\n\n\nthree\n\n\nc1\n\nc2\n\n\n", doc.ContentRange.Text);
            Assert.Equal(FontWeights.Bold, Run(doc, "bold").FontWeight);
            Assert.Equal(FontStyles.Italic, Run(doc, "it").FontStyle);
            Assert.Same(C1TextDecorations.Underline, Run(doc, "un").TextDecorations);
            // Points become pixels at 96/72: 18pt from the .big rule gives 24.
            Assert.Equal(24, Run(doc, "big").FontSize);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), ColorOf(Run(doc, "big").Foreground));
            Assert.Equal(Color.FromArgb(255, 0, 128, 0), ColorOf(Run(doc, "g").Foreground));
            // 9pt * 96 / 72 = 12.
            Assert.Equal(12, Run(doc, "g").FontSize);
            var p = First<C1Paragraph>(doc);
            Assert.Equal(C1TextAlignment.Center, p.TextAlignment);
            // 15pt * 96 / 72 = 20.
            Assert.Equal(20, p.Margin.Left);
            var link = First<C1Hyperlink>(doc);
            Assert.Equal("http://x.org/", link.NavigateUri.OriginalString);
            // The sample gives the link no colour, so blue comes from the import itself.
            Assert.Equal(Colors.Blue, ColorOf(link.Foreground));
            var lists = All(doc).OfType<C1List>().ToList();
            // The marker style is inherited, so the ul in the ol needs its own.
            Assert.Equal(new[] { TextMarkerStyle.LowerRoman, TextMarkerStyle.Disc, TextMarkerStyle.Square }, lists.Select(l => l.MarkerStyle));
            // Unclosed li tags end at the next li, so the nested ul belongs to the second item and
            // the ol keeps two items.
            Assert.Equal(2, lists[0].Children.Count);
            var cells = All(doc).OfType<C1TableCell>().ToList();
            Assert.Equal(new Thickness(1), First<C1Table>(doc).BorderThickness);
            // border=1 on the table reaches each cell unless the cell sets its own border.
            Assert.Equal(new[] { 1.0, 2 }, cells.Select(c => c.BorderThickness.Left));
            Assert.Equal(Colors.Blue, ColorOf(cells[1].BorderBrush));
        }

        [Fact]
        public void ExportWritesStylesInBothEncodings()
        {
            var doc = new C1Document { new C1Paragraph { new C1Run { Text = "a<b" }, new C1Run { Text = "bold", FontWeight = FontWeights.Bold } } };
            doc.Add(new C1List { new C1ListItem { new C1Paragraph { new C1Hyperlink { NavigateUri = new Uri("http://x.org"), Children = { new C1Run { Text = "x" } } } } } });

            var html = doc.ContentRange.Html;
            Assert.Contains("a&lt;b<span class=\"s1\">bold</span>", html);
            Assert.Contains(".s1 { font-weight:bold; }", html);
            Assert.Contains("<ul class=", html);
            Assert.Contains("<a href=\"http://x.org\">x</a>", html);

            html = new HtmlFilter().ConvertFromDocument(doc, HtmlEncoding.Inline);
            Assert.Contains("<span style=\"font-weight:bold;\">bold</span>", html);
            Assert.DoesNotContain("<style>", html);

            // Part of a document: only the selected text, still bold.
            html = new C1TextRange(doc, 4, 2).Html;
            // The text is "a<bbold", so offset 4 and length 2 select "ol" inside the bold run.
            Assert.Contains(">ol</span>", html);
            Assert.DoesNotContain("a&lt;b", html);
        }

        [Fact]
        public void RoundTripKeepsTextAndStyles()
        {
            var doc = Import(Sample);
            var again = Import(doc.ContentRange.Html);
            Assert.Equal(Dump(doc), Dump(again));
            // The inline encoding must give the same tree as the class-based one.
            Assert.Equal(Dump(doc), Dump(Import(new HtmlFilter().ConvertFromDocument(doc, HtmlEncoding.Inline))));
        }

        [Fact]
        public void ImageAndLineBreakAreVoidTags()
        {
            var doc = Import("<p>a<br>b<img src='i.png' width=20 hspace=5>c</p>");
            // The image is held as one U+FFFC character in the text.
            Assert.Equal("a\nb\uFFFCc", doc.ContentRange.Text);
            var ui = First<C1InlineUIContainer>(doc);
            Assert.Equal(20, ((Image)ui.Child).Width);
            Assert.Equal(5, ui.Margin.Left);
            Assert.Contains("a<br/>b<img src=\"i.png\" width=\"20\" class=", doc.ContentRange.Html);
        }

        [Fact]
        public void EmptyStyleBlockAndTagsAfterBodyLeakNothing()
        {
            // An empty style block took the next text as its sheet; the tag read after </body>
            // lent its attributes to the tags that had none.
            Assert.Equal("Hello", Import("<style></style><p>Hello</p>").ContentRange.Text);
            // StartIndex stays at its default of 1, so start=5 from after the body is not applied.
            Assert.Equal(1, First<C1List>(Import("<body><ol><li>a</ol></body><ol start=5>")).StartIndex);
        }

        [Fact]
        public void PicaAndArrowCursorAreReadBack()
        {
            var doc = Import("<p style='font-size:1pica;cursor:default'>x</p>");
            // 1pica = 12pt = 16px.
            Assert.Equal(16, doc.Children[0].FontSize);
            Assert.Same(Cursors.Arrow, Import(doc.ContentRange.Html).Children[0].Cursor);
        }

        [Fact]
        public void CommentsWithStarsOrQuotesAndLonghandStylesAreRead()
        {
            // A '*' in a sheet comment kept the comment, a quote in a comment showed it as text, a
            // quoted family kept a quote and border widths were dropped.
            var doc = Import("<style>/** a * b **/ p { color:#f00 }</style><p>a<!-- it's --> b</p>" +
                "<p style=\"font-family:'Times New Roman', serif;border-width:2px;border-top-width:3px\">c</p>");
            Assert.Equal("a b\nc", doc.ContentRange.Text);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), ColorOf(doc.Children[0].Foreground));
            Assert.Equal("Times New Roman", doc.Children[1].FontFamily.Source);
            // Thickness takes left, top, right, bottom: border-width sets all four to 2, then
            // border-top-width raises the top to 3.
            Assert.Equal(new Thickness(2, 3, 2, 2), doc.Children[1].BorderThickness);
        }

        [Fact]
        public void TableWidthsUseAPointUnderAnyCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes a comma as its decimal separator, so a culture-bound parse or
                // format would fail here.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var doc = Import("<table><tr><td width='12.5'>x</td></tr></table>");
                Assert.Equal(new C1TableLength(12.5), First<C1Table>(doc).Columns[0].Width);
                Assert.Contains("<col width=\"12.5\"/>", doc.ContentRange.Html);
            }
            finally
            {
                // Restored so other tests keep the culture they started with.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
