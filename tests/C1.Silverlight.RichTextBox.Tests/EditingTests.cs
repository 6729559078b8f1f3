/*
 * Tests the editing operations on C1TextRange and C1TextPointer, and their undo through
 * DocumentHistory. Each test builds a document from the helpers, runs one edit, and checks the
 * resulting tree, the text or the returned caret. The history tests create a DocumentHistory on
 * the document before editing so the edit is recorded. They then compare DocumentModelTests.Dump
 * before the edit, after undo and after redo. Where the history gets a selection getter and
 * setter, undo and redo also restore the selection through the setter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

namespace C1.Silverlight.RichTextBox.Tests
{
    /// <summary>
    /// The editing operations of EditExtensions and their undo through DocumentHistory.
    /// </summary>
    public class EditingTests
    {
        /// <summary>
        /// One paragraph with a single run per string, in order.
        /// </summary>
        static C1Document Doc(params string[] texts)
        {
            var doc = new C1Document();
            foreach (var t in texts)
                doc.Add(new C1Paragraph { new C1Run { Text = t } });
            return doc;
        }

        /// <summary>
        /// A list item holding one paragraph with one run of the given text.
        /// </summary>
        static C1ListItem Item(string text)
        {
            return new C1ListItem { new C1Paragraph { new C1Run { Text = text } } };
        }

        /// <summary>
        /// The run at the given child index of a block; the cast throws if that child is not a run.
        /// </summary>
        static C1Run Run(C1TextElement block, int index = 0)
        {
            return (C1Run)block.Children[index];
        }

        [Fact]
        public void DeleteJoinsBlocksAndLeavesACaretRun()
        {
            var doc = Doc("Hello", "World");
            // Offset 3, length 5 in "Hello\nWorld" is "lo\nWo", which crosses the paragraph break,
            // so the two paragraphs merge into one.
            new C1TextRange(doc, 3, 5).Delete();
            Assert.Equal("Helrld", doc.ContentRange.Text);
            Assert.Single(doc.Children);

            var list = new C1List { Item("ab"), Item("cd") };
            doc = new C1Document { list };
            // Runs from after "a" in the first item to after "c" in the second; the items merge as
            // paragraphs do, and the list keeps one item.
            new C1TextRange(new C1TextPointer(Run(list.Children[0].Children[0]), 1),
                new C1TextPointer(Run(list.Children[1].Children[0]), 1)).Delete();
            Assert.Single(list.Children);

            doc = Doc("Hi");
            var run = Run(doc.Children[0]);
            run.FontWeight = FontWeights.Bold;
            // Removing all of a run's text leaves the run in place, empty and still bold, and the
            // returned caret sits inside it.
            var caret = run.ContentRange.Delete();
            var left = Assert.IsType<C1Run>(Assert.Single(doc.Children[0].Children));
            Assert.Equal("", left.Text);
            Assert.Equal(FontWeights.Bold, left.FontWeight);
            Assert.Same(left, caret.Element);
        }

        [Fact]
        public void HardLineBreakSplitsParagraphOrLeavesEmptyListItem()
        {
            var doc = Doc("Hello");
            // Offset 2 of "Hello" splits it into "He" and "llo". The returned caret is at offset 0
            // of the new paragraph's run.
            var caret = new C1TextPointer(Run(doc.Children[0]), 2).InsertHardLineBreak();
            Assert.Equal("He\nllo", doc.ContentRange.Text);
            Assert.Same(Run(doc.Children[1]), caret.Element);
            Assert.Equal(0, caret.Offset);

            var list = new C1List { Item("a"), Item("") };
            doc = new C1Document { list };
            // A hard break in the list's last, empty item takes that item out and puts a paragraph
            // after the list instead.
            Run(list.Children[1].Children[0]).ContentStart.InsertHardLineBreak();
            Assert.Single(list.Children);
            Assert.Equal(2, doc.Children.Count);
            Assert.IsType<C1Paragraph>(doc.Children[1]);
        }

        [Fact]
        public void SoftLineBreakStaysInParagraph()
        {
            var doc = Doc("Hello");
            // The soft break is a '\n' inside the run itself, so no new block appears, and the
            // caret comes back after it, at offset 3.
            var caret = new C1TextPointer(Run(doc.Children[0]), 2).InsertSoftLineBreak();
            Assert.Single(doc.Children);
            Assert.Equal("He\nllo", Run(doc.Children[0]).Text);
            Assert.Equal(3, caret.Offset);
        }

        [Fact]
        public void ReplaceTextNormalizesNewlinesAndUsesStyledRun()
        {
            var doc = Doc("Hello");
            var range = new C1TextRange(doc, 1, 3);
            // Both "\r\n" and "\r" become '\n', and the range ends up covering the normalized
            // text.
            range.Text = "a\r\nb\rc";
            Assert.Equal("Ha\nb\nco", doc.ContentRange.Text);
            Assert.Equal("a\nb\nc", range.Text);

            // An empty range at offset 1 of the first run, between "H" and "a".
            var caret = new C1TextRange(new C1TextPointer(Run(doc.Children[0]), 1));
            // The weight set on the empty range reaches the inserted "X" through StyledRun. "X"
            // becomes its own bold run at index 1, while "H" before it stays normal.
            caret.FontWeight = FontWeights.Bold;
            caret.ReplaceText("X", caret.StyledRun);
            var para = doc.Children[0];
            Assert.Equal("HXa\nb\nco", doc.ContentRange.Text);
            Assert.Equal(FontWeights.Bold, Run(para, 1).FontWeight);
            Assert.Equal(FontWeights.Normal, Run(para, 0).FontWeight);
        }

        [Fact]
        public void TypingIntoEmptyParagraphStaysInIt()
        {
            var doc = Doc("a");
            // A paragraph with no run at all.
            var para = new C1Paragraph();
            doc.Add(para);
            // Text set at its start goes into a new run inside it, not into the "a" paragraph or a
            // new block.
            new C1TextRange(para.ContentStart).Text = "X";
            Assert.Equal("X", Run(para).Text);
            Assert.Equal(2, doc.Children.Count);
        }

        [Fact]
        public void InsertInlineSplitsRun()
        {
            var doc = Doc("Hello");
            var para = doc.Children[0];
            var inline = new C1Run { Text = "X" };
            // Offset 2 of "Hello" splits the run around the inserted inline into "He", "X" and
            // "llo".
            new C1TextPointer(Run(para), 2).InsertInline(inline);
            Assert.Equal("HeXllo", doc.ContentRange.Text);
            Assert.Equal(3, para.Children.Count);
            Assert.Same(inline, para.Children[1]);
        }

        [Fact]
        public void HyperlinksWrapRangeWithoutNesting()
        {
            var doc = Doc("Hello world");
            var para = doc.Children[0];
            // Offset 6, length 5 is "world". The link takes its place as the paragraph's second
            // child, after "Hello ".
            new C1TextRange(doc, 6, 5).MakeHyperlink(new Uri("http://a.example/"));
            var link = Assert.IsType<C1Hyperlink>(para.Children[1]);
            // The run inside the new link gets a blue foreground and an underline.
            Assert.Equal(Colors.Blue, ((SolidColorBrush)Run(link).Foreground).Color);
            Assert.Same(C1TextDecorations.Underline, Run(link).TextDecorations);

            // A span between the runs goes into the new link, which holds no other link.
            var span = new C1Span();
            // The span goes between "Hello " and the link. The new range runs from the start of
            // "Hello " to the end of the link's run.
            span.Children.Add(new C1Run { Text = "big " });
            para.Children.Insert(1, span);
            var all = new C1TextRange(Run(para).ContentStart, Run(link).ContentEnd);
            all.MakeHyperlink(new Uri("http://b.example/"));
            // The new link replaces everything in the paragraph and the old link does not survive
            // inside it, so one hyperlink remains, carrying the second address.
            link = Assert.IsType<C1Hyperlink>(Assert.Single(para.Children));
            Assert.Equal("http://b.example/", link.NavigateUri.ToString());
            Assert.Single(doc.ContentRange.Elements.OfType<C1Hyperlink>());
            Assert.Equal("Hello big world", doc.ContentRange.Text);

            // RemoveHyperlinks on the same range leaves no hyperlink anywhere in the document.
            all.RemoveHyperlinks();
            Assert.Empty(doc.ContentRange.Elements.OfType<C1Hyperlink>());
        }

        [Fact]
        public void MakeListAndUndoList()
        {
            var doc = Doc("a", "b");
            // Runs from the start of "a" to the end of "b", so both paragraphs are covered.
            var range = new C1TextRange(Run(doc.Children[0]).ContentStart, Run(doc.Children[1]).ContentEnd);
            range.MakeList(TextMarkerStyle.Decimal);
            var list = Assert.IsType<C1List>(Assert.Single(doc.Children));
            Assert.Equal(TextMarkerStyle.Decimal, list.MarkerStyle);
            // Each paragraph becomes its own list item.
            Assert.All(list.Children, c => Assert.IsType<C1Paragraph>(Assert.Single(Assert.IsType<C1ListItem>(c).Children)));

            // UndoList on the same range turns the items back into top-level paragraphs with the
            // same text.
            range.UndoList();
            Assert.All(doc.Children, c => Assert.IsType<C1Paragraph>(c));
            Assert.Equal("a\nb", doc.ContentRange.Text);
        }

        [Theory]
        [InlineData("Delete")]
        [InlineData("HardBreak")]
        [InlineData("SoftBreak")]
        [InlineData("ReplaceText")]
        [InlineData("InsertInline")]
        [InlineData("MakeHyperlink")]
        [InlineData("RemoveHyperlinks")]
        [InlineData("MakeList")]
        [InlineData("UndoList")]
        public void HistoryUndoesAndRedoesEachEdit(string edit)
        {
            // Text is "Hello\nworldlink\nin list": the link follows "world" in the second
            // paragraph, and the list comes last.
            var doc = Doc("Hello", "world");
            var item = Item("in list");
            doc.Add(new C1List { item });
            var link = new C1Hyperlink { NavigateUri = new Uri("http://a.example/") };
            link.Children.Add(new C1Run { Text = "link" });
            doc.Children[1].Children.Add(link);
            var history = new DocumentHistory(doc, () => doc.ContentRange, r => { });
            var before = DocumentModelTests.Dump(doc);
            // Offset 3, length 5 is "lo\nwo", across the first paragraph break.
            var range = new C1TextRange(doc, 3, 5);
            var pos = new C1TextPointer(Run(doc.Children[0]), 2);
            // The group makes the edit one step, however many primitive changes it takes, so that
            // the single Undo below restores the tree.
            using (new DocumentHistoryGroup(history))
            {
                switch (edit)
                {
                    case "Delete": range.Delete(); break;
                    case "HardBreak": pos.InsertHardLineBreak(); break;
                    case "SoftBreak": pos.InsertSoftLineBreak(); break;
                    case "ReplaceText": range.Text = "X"; break;
                    case "InsertInline": pos.InsertInline(new C1Run { Text = "X" }); break;
                    case "MakeHyperlink": range.MakeHyperlink(new Uri("http://b.example/")); break;
                    case "RemoveHyperlinks": link.ContentRange.RemoveHyperlinks(); break;
                    case "MakeList": range.MakeList(); break;
                    case "UndoList": item.ContentRange.UndoList(); break;
                }
            }
            var after = DocumentModelTests.Dump(doc);
            Assert.NotEqual(before, after);
            history.Undo();
            Assert.Equal(before, DocumentModelTests.Dump(doc));
            history.Redo();
            Assert.Equal(after, DocumentModelTests.Dump(doc));
        }

        [Fact]
        public void HistoryGroupsRestoresSelectionAndReportsState()
        {
            var doc = Doc("Hello");
            // Offset 1, length 3 is "ell".
            var selection = new C1TextRange(doc, 1, 3);
            // Undo and redo hand their saved selection to the setter, which updates the local
            // variable that the asserts read.
            var history = new DocumentHistory(doc, () => selection, r => selection = r);
            int changes = 0;
            history.HistoryChanged += (s, e) => changes++;

            // Outside a group the edit is recorded at once: "Hello" becomes "Hio" and the
            // selection covers "i".
            selection.Text = "i";
            Assert.True(history.CanUndo);
            Assert.True(changes > 0);
            // The two edits between BeginGroup and EndGroup form one step, so a single Undo below
            // reverts both.
            history.BeginGroup();
            selection.Text = "ELL";
            selection.Text = "ell";
            history.EndGroup();

            // Undo returns to "Hio" with the selection on "i", as it was before the group.
            history.Undo();
            Assert.Equal("Hio", doc.ContentRange.Text);
            Assert.Equal("i", selection.Text);
            Assert.True(history.CanRedo);
            history.Redo();
            Assert.Equal("Hello", doc.ContentRange.Text);
            Assert.Equal("ell", selection.Text);

            // Clear empties both the undo and the redo history.
            history.Clear();
            Assert.False(history.CanUndo);
            Assert.False(history.CanRedo);
        }

        [Fact]
        public void EmptyGroupKeepsSelectionOfLastEdit()
        {
            var doc = Doc("Hello");
            var selection = new C1TextRange(Run(doc.Children[0]).ContentEnd);
            var history = new DocumentHistory(doc, () => selection, r => selection = r);
            // Typing "!" at the end of "Hello" records one step, after which the selection covers
            // "!".
            using (new DocumentHistoryGroup(history))
                selection.Text = "!";
            // The later empty group adds no step of its own. Undo and Redo below therefore act on
            // the "!" edit, and Redo restores its selection instead of this caret at the start.
            selection = new C1TextRange(doc.ContentStart);
            using (new DocumentHistoryGroup(history)) { }
            history.Undo();
            history.Redo();
            Assert.Equal("!", selection.Text);
        }

        [Fact]
        public void SettingDocumentTextWithCaretInsideIsRecorded()
        {
            var doc = Doc("Hello");
            var selection = new C1TextRange(new C1TextPointer(Run(doc.Children[0]), 2));
            var history = new DocumentHistory(doc, () => selection, r => selection = r);
            // The replaced range contains the selection's caret at offset 2 of "Hello", and the
            // edit is still recorded.
            doc.ContentRange.Text = "X";
            Assert.Equal("X", doc.ContentRange.Text);
            // Undoing until nothing is left restores "Hello", however many steps the edit took.
            while (history.CanUndo)
                history.Undo();
            Assert.Equal("Hello", doc.ContentRange.Text);
        }

        [Fact]
        public void TableColumnAddIsUndoneAndRedone()
        {
            var table = new C1Table();
            var doc = new C1Document { table };
            var history = new DocumentHistory(doc, () => doc.ContentRange, r => { });
            // Adding a column to the table's Columns collection is recorded by the history like a
            // tree edit.
            table.Columns.Add(new C1TableColumn());
            history.Undo();
            Assert.Empty(table.Columns);
            history.Redo();
            Assert.Single(table.Columns);
        }
    }
}
