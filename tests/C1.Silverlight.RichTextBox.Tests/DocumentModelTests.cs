/*
 * Builds documents in code and checks their behaviour: text, formatting, positions and undo
 * history, read through C1TextRange, C1TextPointer and DocumentHistory. Each test assembles its
 * own C1Document from the static helpers, so no state passes between tests. Dump turns a subtree
 * into a string of element types, run texts, local style values and children. Comparing two dumps
 * shows whether an edit changed any of these, and EditingTests reuses it for the same
 * before-and-after checks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

namespace C1.Silverlight.RichTextBox.Tests
{
    /// <summary>
    /// The document model: building a tree, reading and replacing text, copy and paste, formatting,
    /// case changes, and positions that follow edits.
    /// </summary>
    public class DocumentModelTests
    {
        /// <summary>
        /// Adds the inlines in argument order, so the paragraph's children keep that order; with no
        /// arguments the paragraph is empty.
        /// </summary>
        static C1Paragraph Para(params C1Inline[] inlines)
        {
            var p = new C1Paragraph();
            foreach (var inline in inlines)
                p.Add(inline);
            return p;
        }

        /// <summary>
        /// A paragraph holding one run with the given text.
        /// </summary>
        static C1Paragraph Para(string text)
        {
            return Para(new C1Run { Text = text });
        }

        /// <summary>
        /// Blocks go into the new document in argument order, which fixes the order of their text
        /// in ContentRange.Text.
        /// </summary>
        static C1Document Doc(params C1Block[] blocks)
        {
            var doc = new C1Document();
            foreach (var block in blocks)
                doc.Add(block);
            return doc;
        }

        /// <summary>
        /// A table cell holding one paragraph with the given text; the caller still has to place it
        /// in a row, a row group and a table.
        /// </summary>
        static C1TableCell Cell(string text)
        {
            return new C1TableCell { Para(text) };
        }

        // The tree as text: element types, run texts and local style values.
        internal static string Dump(C1TextElement el)
        {
            // Only runs show their text, in quotes, and style values are joined without their
            // property keys. For example, a paragraph with one run "a" and no local style dumps as
            // C1Paragraph{}(C1Run'a'{}()).
            var run = el as C1Run;
            return el.GetType().Name + (run != null ? "'" + run.Text + "'" : "")
                + "{" + string.Join(",", el.Style.Select(kv => kv.Value)) + "}"
                + "(" + string.Join(" ", el.Children.Select(Dump)) + ")";
        }

        [Fact]
        public void TextOfADocumentBuiltInCode()
        {
            // The span holds "big", so the first paragraph reads "Hello big world" across three
            // inlines.
            var span = new C1Span();
            span.Children.Add(new C1Run { Text = "big" });
            var row = new C1TableRow();
            row.Children.Add(Cell("a"));
            row.Children.Add(Cell("b"));
            var group = new C1TableRowGroup { row };
            // Holds one block of each kind: paragraph, section, list, table, paragraph with a
            // hosted inline, and hosted block. The expected text therefore covers every kind of
            // block end.
            var doc = Doc(
                Para(new C1Run { Text = "Hello " }, span, new C1Run { Text = " world" }),
                new C1Section { Para("In section") },
                new C1List { new C1ListItem { Para("one") }, new C1ListItem { Para("two") } },
                new C1Table { group },
                Para(new C1Run { Text = "x" }, new C1InlineUIContainer { Child = new Border() }, new C1Run { Text = "y" }),
                new C1BlockUIContainer { Child = new Border() });

            // Every block end but the last one at the top gives '\n', hosted objects U+FFFC.
            Assert.Equal("Hello big world\nIn section\n\none\n\ntwo\n\n\na\n\nb\n\n\n\n\nx\ufffcy\n\ufffc", doc.ContentRange.Text);
            // Offsets count characters of Text: "Hello " fills 0 to 5 and "big" starts at 6.
            // Twelve characters from there end at "In", passing the paragraph's '\n' at 15.
            Assert.Equal("big world\nIn", new C1TextRange(doc, 6, 12).Text);
            // Offset 39 is the "a" that follows the list's closing newlines at 36 to 38. Its four
            // characters reach "b" past the ends of the paragraph and the cell.
            Assert.Equal("a\n\nb", new C1TextRange(doc, 39, 4).Text);
        }

        [Fact]
        public void SettingTextReplacesItAndTheRangeMovesOntoIt()
        {
            var doc = Doc(Para("Hello world"));
            // Offset 6, length 5 covers "world".
            var range = new C1TextRange(doc, 6, 5);
            // The new text is longer than the old one, yet afterwards the range spans exactly the
            // ten inserted characters.
            range.Text = "there, you";
            Assert.Equal("Hello there, you", doc.ContentRange.Text);
            Assert.Equal("there, you", range.Text);
        }

        [Fact]
        public void FragmentIsPastedInsideAParagraphAndIntoATableCell()
        {
            var doc = Doc(Para("Hello world"), Para("Say: !"));
            // Offset 6, length 5 is "world". It is made bold before its Fragment is taken, so the
            // copy carries the weight.
            var word = new C1TextRange(doc, 6, 5);
            word.FontWeight = FontWeights.Bold;
            // Offset 17 is the "!" of "Say: !", after "Hello world" (0 to 10), its '\n' (11) and
            // "Say: " (12 to 16). An empty range there inserts before it.
            var target = new C1TextRange(doc, 17, 0);
            target.Fragment = word.Fragment;
            Assert.Equal("Hello world\nSay: world!", doc.ContentRange.Text);
            Assert.Equal("world", target.Text);
            Assert.Equal(FontWeights.Bold, target.FontWeight);

            // Paragraphs pasted into a cell stay in the cell: the table is not split.
            var cell = Cell("cell");
            var row = new C1TableRow();
            row.Children.Add(cell);
            // Text is "cell", then newlines at 4 to 8 for the ends of the paragraph, cell, row,
            // group and table, then "One" from 9 and "Two" from 13.
            doc = Doc(new C1Table { new C1TableRowGroup { row } }, Para("One"), Para("Two"));
            // Offset 9, length 7 is "One\nTwo", the text of two paragraphs.
            var paragraphs = new C1TextRange(doc, 9, 7).Fragment;
            // Offset 2 falls between "ce" and "ll" inside the cell.
            new C1TextRange(doc, 2, 0).Fragment = paragraphs;
            // The document keeps its table and both source paragraphs, while the cell now holds
            // three paragraphs: "ceOne", "Two" and "ll".
            Assert.Equal(3, doc.Children.Count);
            Assert.Equal(3, cell.Children.Count);
            Assert.Equal("ceOne\nTwo\nll\n\n\n\n\nOne\nTwo", doc.ContentRange.Text);
        }

        [Fact]
        public void FormattingSetsCharactersOrBlocksAndMixedValuesReadAsUnknown()
        {
            var doc = Doc(Para("Hello world"), Para("Second"));
            var blue = new SolidColorBrush(Colors.Blue);
            var family = new FontFamily("Arial");
            // The first five characters, "Hello", get every character property.
            var chars = new C1TextRange(doc, 0, 5);
            chars.FontWeight = FontWeights.Bold;
            chars.FontStyle = FontStyles.Italic;
            chars.FontSize = 20;
            chars.FontFamily = family;
            chars.Foreground = blue;
            chars.InlineBackground = blue;
            chars.TextDecorations = C1TextDecorations.Underline;
            chars.InlineAlignment = C1VerticalAlignment.Super;
            // Formatting part of a run splits it at the range edge, leaving a formatted "Hello"
            // and a plain " world".
            var runs = doc.Children[0].Children.Cast<C1Run>().ToList();
            Assert.Equal(new[] { "Hello", " world" }, runs.Select(r => r.Text));
            Assert.Equal(FontWeights.Bold, runs[0].FontWeight);
            Assert.Equal(FontWeights.Normal, runs[1].FontWeight);
            Assert.Equal(new object[] { FontStyles.Italic, 20.0, family, blue, blue, C1TextDecorations.Underline, C1VerticalAlignment.Super },
                new object[] { chars.FontStyle, chars.FontSize, chars.FontFamily, chars.Foreground, chars.InlineBackground, chars.TextDecorations, chars.InlineAlignment });
            // A range inside a uniform run reads that run's value.
            Assert.Equal(FontWeights.Bold, new C1TextRange(doc, 1, 2).FontWeight);

            // The first paragraph's own content range; block properties set through it land on the
            // paragraph itself, as the asserts below show.
            var first = doc.Children[0].ContentRange;
            first.TextAlignment = C1TextAlignment.Center;
            first.Margin = new Thickness(1, 2, 3, 10);
            first.Padding = new Thickness(5);
            first.BorderThickness = new Thickness(1);
            first.BorderBrush = blue;
            first.BlockBackground = blue;
            var p = (C1Paragraph)doc.Children[0];
            Assert.Equal(new object[] { C1TextAlignment.Center, new Thickness(1, 2, 3, 10), new Thickness(5), new Thickness(1), blue, blue },
                new object[] { p.TextAlignment, p.Margin, p.Padding, p.BorderThickness, p.BorderBrush, p.Background });
            // BlockBackground went to the paragraph, so the run's Background is still the
            // InlineBackground set above.
            Assert.Same(blue, runs[0].Background);
            Assert.Null(((C1Block)doc.Children[1]).Background);

            // Offset 3, length 10 is "lo world\nSe", bold and plain text across both paragraphs,
            // so each mixed property reads null.
            var both = new C1TextRange(doc, 3, 10);
            Assert.Null(both.FontWeight);
            Assert.Null(both.Foreground);
            Assert.Null(both.TextAlignment);
            // Margin is compared side by side. Left, Top and Right differ between the paragraphs
            // and read NaN, while Bottom agrees and keeps 10.
            var margin = both.Margin;
            Assert.True(double.IsNaN(margin.Left) && double.IsNaN(margin.Top) && double.IsNaN(margin.Right));
            Assert.Equal(10, margin.Bottom);
        }

        [Fact]
        public void CaseChanges()
        {
            // The word "wOR" in the first run continues as "ld" in the second, and two spaces come
            // before "x".
            var doc = Doc(Para(new C1Run { Text = "hello wOR" }, new C1Run { Text = "ld  x" }), Para("new line"));
            doc.ContentRange.ToUppercase();
            Assert.Equal("HELLO WORLD  X\nNEW LINE", doc.ContentRange.Text);
            doc.ContentRange.ToLowercase();
            Assert.Equal("hello world  x\nnew line", doc.ContentRange.Text);
            var hello = new C1TextRange(doc, 0, 5);
            // Toggling the all-lowercase "hello" gives "HELLO", and the range still covers those
            // five characters.
            hello.ToggleCase();
            Assert.Equal("HELLO world  x\nnew line", doc.ContentRange.Text);
            Assert.Equal("HELLO", hello.Text);
            // A word that goes on in the next run is one word.
            doc.ContentRange.CapitalizeWords();
            // Only the "w" of "world" is capitalized, not the "l" that starts the second run. "X"
            // after the double space and "N" after the paragraph break each start a new word.
            Assert.Equal("Hello World  X\nNew Line", doc.ContentRange.Text);
        }

        [Fact]
        public void APointerFollowsEditsToTheSameText()
        {
            var doc = Doc(Para("Hello world"));
            var run = (C1Run)doc.Children[0].Children[0];
            // The pointer sits before the "w" of "world", at offset 6 of the run.
            var world = new C1TextPointer(run, 6);
            // The next four edits shift or split the text around the pointer: an insertion before
            // it, a bold split of "Hello", a new first paragraph, and removal of "Oh".
            run.Insert(0, "Oh, ");
            new C1TextRange(doc, 4, 5).FontWeight = FontWeights.Bold;
            doc.Children.Insert(0, Para("First"));
            run.Remove(0, 2);
            // Five characters from the pointer still read "world", so the pointer tracked every
            // shift.
            Assert.Equal("world", new C1TextRange(world, world.GetPositionAtOffset(5)).Text);
            Assert.Equal("First\n, Hello world", doc.ContentRange.Text);
        }

        [Fact]
        public void EveryPositionRoundTripsThroughItsOffsetInDocumentOrder()
        {
            // A paragraph, a one-item list and an empty paragraph, so the positions include run,
            // block and list tags as well as an empty block.
            var doc = Doc(Para("ab"), new C1List { new C1ListItem { Para("c") } }, new C1Paragraph());
            var start = doc.ContentStart;
            // Offsets outside the document give null rather than being clamped to its ends.
            Assert.Null(start.GetPositionAtOffset(-1));
            Assert.Null(doc.ContentEnd.GetPositionAtOffset(1));
            // Enumerate yields every position after the start, so the start is put in front to
            // make the full list.
            var positions = new[] { start }.Concat(start.Enumerate(LogicalDirection.Forward)).ToList();
            Assert.Equal(doc.ContentEnd, positions.Last());
            // The index in this list is the offset. Each position round-trips through
            // GetOffsetToPosition and GetPositionAtOffset, and the < comparison rises strictly
            // along the list.
            for (int i = 0; i < positions.Count; i++)
            {
                Assert.Equal(i, start.GetOffsetToPosition(positions[i]));
                Assert.Equal(positions[i], start.GetPositionAtOffset(i));
                Assert.True(i == 0 || positions[i - 1] < positions[i]);
            }
            // Between tags only, the caret goes forward: into the list item, not back into "ab".
            Assert.Equal("c", ((C1Run)doc.Children[1].Children[0].ContentStart.ClosestCaret.Element).Text);
            // An offset of Text lands just before its character, past the tags in between.
            var c = new C1TextRange(doc, 3, 0).Start;
            // In the Text, "ab" holds 0 and 1 and the paragraph's '\n' is 2, so offset 3 lands in
            // the run of "c".
            Assert.Equal("c", ((C1Run)c.Element).Text);
            // The first caret stop left of "c" is the end of "ab", across the block tags.
            Assert.Equal(doc.Children[0].Children[0].ContentEnd, c.EnumerateCarets(LogicalDirection.Backward).First());
        }

        [Fact]
        public void EachPrimitiveChangeIsUndoneAndRedone()
        {
            // Two paragraphs, so a block can be removed while the first paragraph still has text
            // to split and join.
            var doc = Doc(Para("Hello world"), Para("Two"));
            // The history records from here on. The selection getter returns the whole content,
            // and the setter ignores restored selections because only the tree is compared.
            var history = new DocumentHistory(doc, () => doc.ContentRange, r => { });
            var p = doc.Children[0];
            // The changes run in order on the same paragraph, each one after the previous one has
            // been redone. "Hello world" splits into "Hello" and " world", both go into a span and
            // back out, " world" becomes "!" and "Hello" becomes "Hi". Then the second paragraph
            // is removed, two properties change, and "Hi" and "!" join.
            var changes = new Action[]
            {
                () => p.Children[0].Split(5),
                () => p.Group(new C1Span(), 0, 2),
                () => p.Children[0].UnGroup(),
                () => ((C1Run)p.Children[1]).Text = "!",
                () => p.Children[0] = new C1Run { Text = "Hi" },
                () => doc.Remove(1, 1),
                () => p.FontSize = 30,
                () => p.ClearValue(C1TextElement.MarginProperty),
                () => p.Children[0].JoinSibling(),
            };
            // Each change must alter Dump, undo must bring back the exact earlier dump, and redo
            // the later one, so a change the history misses or restores only partly fails here.
            foreach (var change in changes)
            {
                var before = Dump(doc);
                change();
                var after = Dump(doc);
                Assert.NotEqual(before, after);
                history.Undo();
                Assert.Equal(before, Dump(doc));
                history.Redo();
                Assert.Equal(after, Dump(doc));
            }
        }
    }
}
