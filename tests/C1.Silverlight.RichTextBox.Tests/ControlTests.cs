using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

public class ControlTests
{
    private static SilverlightHost Host
    {
        get { return Application.Current.Host; }
    }

    /// <summary>
    /// Shows a control of the given size as the root visual, with the text or HTML loaded,
    /// focused and laid out as the host would.
    /// </summary>
    private static C1RichTextBox Show(string html, double width = 300, double height = 200)
    {
        // Width and Height are set before the control becomes the root, so the layout pass
        // measures the root at exactly that size rather than unbounded.
        var rtb = new C1RichTextBox { Width = width, Height = height };
        Application.Current.RootVisual = rtb;
        if (html != null)
            rtb.Html = html;
        // Runs the work the control queued on its dispatcher, so the loaded content is laid out
        // and painted before the test reads the visual tree.
        rtb.Dispatcher.ProcessQueue();
        rtb.Focus();
        return rtb;
    }

    /// <summary>
    /// Yields every visual descendant depth first, each child before its own children; the element
    /// passed in is not itself included.
    /// </summary>
    private static IEnumerable<DependencyObject> Descendants(DependencyObject element)
    {
        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(element, i);
            yield return child;
            foreach (var d in Descendants(child))
                yield return d;
        }
    }

    /// <summary>
    /// The text painted on each line canvas, top to bottom.
    /// </summary>
    private static List<string> PaintedLines(UIElement root)
    {
        // Each Canvas counts as a line: its direct TextBlock texts are joined and trailing
        // whitespace is trimmed. Canvases left empty, such as ones holding only other canvases,
        // are dropped. For example, TextBlocks "Hello " and "world" give "Hello world".
        return Descendants(root).OfType<Canvas>()
            .Select(c => string.Concat(c.Children.OfType<TextBlock>().Select(t => t.Text)).TrimEnd())
            .Where(t => t.Length > 0).ToList();
    }

    /// <summary>
    /// The painted horizontal lines (underlines) as (left, right, thickness).
    /// </summary>
    private static List<(double, double, double)> Underlines(UIElement root)
    {
        // A Line with equal Y1 and Y2 is horizontal; its X1, X2 and StrokeThickness are returned
        // in the line's own coordinates, not the root's.
        return Descendants(root).OfType<System.Windows.Shapes.Line>().Where(l => l.Y1 == l.Y2)
            .Select(l => (l.X1, l.X2, l.StrokeThickness)).ToList();
    }

    /// <summary>
    /// Where the caret is painted.
    /// </summary>
    private static List<Point> Carets(UIElement root)
    {
        // A Line with equal X1 and X2 is vertical. Its first point is mapped through
        // TransformToVisual(null), the sum of arranged offsets up to the root of its tree.
        return Descendants(root).OfType<System.Windows.Shapes.Line>().Where(l => l.X1 == l.X2)
            .Select(l => l.TransformToVisual(null).Transform(new Point(l.X1, l.Y1))).ToList();
    }

    // Text is 16 px high and 8 px a character; paragraphs start at y = 0, 30, 60 ...
    private static Point At(int column, int paragraph)
    {
        // The extra 1 px right and 8 px down put the point inside the character cell rather than
        // on its edge: At(5, 0) is (41, 8) and At(0, 1) is (1, 38).
        return new Point(column * 8 + 1, paragraph * 30 + 8);
    }

    [Fact]
    public void LoadsAndShowsADocument()
    {
        // The bold run stays on its paragraph's line, so each paragraph paints as one line.
        var rtb = Show("<p>Hello <b>world</b></p><p>Second</p>");
        Assert.Equal(new[] { "Hello world", "Second" }, PaintedLines(rtb));
    }

    [Fact]
    public void TypedTextReplacesTheSelection()
    {
        var rtb = Show("<p>abc</p>");
        Host.SendText("xy");
        // "xy" went in at the start, leaving the caret before "a"; Shift+Right selects "a", which
        // "Z" then replaces, giving "xyZbc".
        Host.SendKey(Key.Right, ModifierKeys.Shift);
        Host.SendText("Z");
        Assert.Equal("xyZbc", rtb.Text.TrimEnd());
        Assert.Equal(new[] { "xyZbc" }, PaintedLines(rtb));
    }

    /// <summary>
    /// Enter comes with the caret after "ab". A hard break splits the paragraph into two blocks,
    /// and a soft one keeps one block with a line break; both paint "ab" over "xycd". Default
    /// splits on a plain Enter, Shift makes it soft, HardLineBreak makes Shift+Enter hard and
    /// SoftLineBreak makes a plain Enter soft.
    /// </summary>
    [Theory]
    [InlineData(ReturnMode.Default, ModifierKeys.None, true)]
    [InlineData(ReturnMode.Default, ModifierKeys.Shift, false)]
    [InlineData(ReturnMode.HardLineBreak, ModifierKeys.Shift, true)]
    [InlineData(ReturnMode.SoftLineBreak, ModifierKeys.None, false)]
    public void ReturnBreaksTheLineByReturnMode(ReturnMode mode, ModifierKeys modifiers, bool hard)
    {
        var rtb = Show("<p>abcd</p>");
        rtb.ReturnMode = mode;
        Host.SendKey(Key.Right);
        Host.SendKey(Key.Right);
        Host.SendKey(Key.Enter, modifiers);
        Host.SendText("x");
        Host.SendText("y");
        Assert.Equal(new[] { "ab", "xycd" }, PaintedLines(rtb));
        Assert.Equal(hard ? 2 : 1, rtb.Document.Blocks.Count);
    }

    [Fact]
    public void BackAndDeleteRemoveACharacterOrJoinParagraphs()
    {
        var rtb = Show("<p>ab</p><p>cd</p>");
        Host.SendMouseLeftButtonDown(At(0, 1));
        Host.SendMouseLeftButtonUp(At(0, 1));
        // The click left the caret before "cd". Back joins the paragraphs into "abcd" with the
        // caret after "b", and Delete then removes "c".
        Host.SendKey(Key.Back);
        Host.SendKey(Key.Delete);
        Assert.Equal(new[] { "abd" }, PaintedLines(rtb));
        // Back now removes the "b" before the caret, leaving "ad".
        Host.SendKey(Key.Back);
        Assert.Equal("ad", rtb.Text.TrimEnd());
    }

    [Fact]
    public void CaretKeysMoveAndShiftExtendsTheSelection()
    {
        var rtb = Show("<p>abcdef</p><p>ghijkl</p>");
        Host.SendKey(Key.End);
        Host.SendKey(Key.Left);
        // End puts the caret after the sixth character (x 48), and Left moves it back to x 40.
        Assert.Equal(new[] { new Point(40, 0) }, Carets(rtb));
        // Each move paints a new caret, and only the newest one blinks.
        int blinking = System.Windows.Media.Animation.Storyboard.RunningCount;
        Host.SendKey(Key.Down);
        Assert.Equal(new[] { new Point(40, 30) }, Carets(rtb));
        Assert.Equal(blinking, System.Windows.Media.Animation.Storyboard.RunningCount);
        Host.SendKey(Key.Home, ModifierKeys.Shift);
        Assert.Equal("ghijk", rtb.Selection.Text);
        // While the selection is not empty, no caret is painted; the selection is painted as a
        // single Polygon.
        Assert.Empty(Carets(rtb));
        Assert.Single(Descendants(rtb).OfType<System.Windows.Shapes.Polygon>());
        Host.SendKey(Key.Up, ModifierKeys.Shift);
        // Shift+Up moves the active end to the start of the first paragraph, so the selection
        // spans the paragraph break, read as "\n".
        Assert.Equal("abcdef\nghijk", rtb.Selection.Text);
        // Right without Shift collapses the selection to its end after "k", so Shift+Right then
        // selects only "l".
        Host.SendKey(Key.Right);
        Host.SendKey(Key.Right, ModifierKeys.Shift);
        Assert.Equal("l", rtb.Selection.Text);
    }

    [Fact]
    public void EndKeepsTheCaretOnAWrappedLine()
    {
        // At width 100 the first line holds "aaaa bbbb". End stops after its ninth character (9 ×
        // 8 = x 72), before the space, instead of at the next line's start.
        var rtb = Show("<p>aaaa bbbb cccc</p>", 100);
        Host.SendKey(Key.End);
        Assert.Equal(new[] { new Point(72, 0) }, Carets(rtb));
        Host.SendKey(Key.Home, ModifierKeys.Shift);
        Assert.Equal("aaaa bbbb", rtb.Selection.Text);
    }

    [Fact]
    public void EndAndAClickStayOnALineBrokenInsideAWord()
    {
        // The first line shows "abcdefghijkl" and breaks inside the word.
        var rtb = Show("<p>abcdefghijklmnopqrstuvwxyz</p>", 100);
        // Twelve 8 px characters fill 96 px. End stops after "l" at x 96, and "!" is inserted
        // there, at offset 12.
        Host.SendKey(Key.End);
        Assert.Equal(new[] { new Point(96, 0) }, Carets(rtb));
        Host.SendText("!");
        Assert.Equal("abcdefghijkl!mnopqrstuvwxyz", rtb.Text.TrimEnd());
        rtb = Show("<p>abcdefghijklmnopqrstuvwxyz</p>", 100);
        // A click at x 99, beyond the first line's last character, keeps the caret on that line at
        // x 96. Down then reaches x 96 on the next line, 20 px lower.
        Host.SendMouseLeftButtonDown(new Point(99, 8));
        Host.SendMouseLeftButtonUp(new Point(99, 8));
        Assert.Equal(new[] { new Point(96, 0) }, Carets(rtb));
        Host.SendKey(Key.Down);
        Assert.Equal(new[] { new Point(96, 20) }, Carets(rtb));
        Host.SendKey(Key.Up);
        Host.SendKey(Key.End);
        Host.SendKey(Key.Home, ModifierKeys.Shift);
        Assert.Equal("abcdefghijkl", rtb.Selection.Text);
        // Right collapses the selection to offset 12, after "l", which is where "?" goes.
        Host.SendKey(Key.Right);
        Host.SendText("?");
        Assert.Equal("abcdefghijkl?mnopqrstuvwxyz", rtb.Text.TrimEnd());
    }

    [Fact]
    public void HomeStaysOnALineFlowedAgainAfterTheLineAboveIsReused()
    {
        var rtb = Show("<p>aaaa bbbb cccc dddd eeee ffff</p>", 100);
        // (17, 28) falls on the second line (lines in a paragraph are 20 px apart), after its
        // second character.
        Host.SendMouseLeftButtonDown(new Point(17, 28));
        Host.SendMouseLeftButtonUp(new Point(17, 28));
        // A change on the third line flows the second again from the first line's end.
        new C1TextRange(rtb.Document, 25, 0).Text = "z";
        rtb.Dispatcher.ProcessQueue();
        // Home must go to the start of the line the caret was left on, x 0, y 20.
        Host.SendKey(Key.Home);
        Assert.Equal(new[] { new Point(0, 20) }, Carets(rtb));
    }

    [Fact]
    public void ClickPlacesTheCaretAndDragSelects()
    {
        var rtb = Show("<p>Hello world</p><p>Second</p>");
        // The press at At(6, 0) leaves an empty selection after "Hello ". Dragging to At(3, 1) and
        // releasing gives "world\nSec", and the move after the release leaves that selection
        // unchanged.
        Host.SendMouseLeftButtonDown(At(6, 0));
        Assert.True(rtb.Selection.IsEmpty);
        Host.SendMouseMove(At(3, 1));
        Host.SendMouseLeftButtonUp(At(3, 1));
        Host.SendMouseMove(At(5, 1));
        Assert.Equal("world\nSec", rtb.Selection.Text);
    }

    [Fact]
    public void UndoAndRedoKeysRevertEachUserEdit()
    {
        var rtb = Show("<p>ab</p>");
        // The text sent in one call and the Enter are one undo step each: the first undo removes
        // the break and the second removes both characters. After the redo, "z" goes in at the
        // caret after "xy".
        Host.SendText("xy");
        Host.SendKey(Key.Enter);
        Host.SendKey(Key.Z, ModifierKeys.Control);
        Assert.Equal("xyab", rtb.Text.TrimEnd());
        Host.SendKey(Key.Z, ModifierKeys.Control);
        Assert.Equal("ab", rtb.Text.TrimEnd());
        Host.SendKey(Key.Y, ModifierKeys.Control);
        Assert.Equal("xyab", rtb.Text.TrimEnd());
        Host.SendText("z");
        Assert.Equal("xyzab", rtb.Text.TrimEnd());
    }

    [Fact]
    public void ReplacingTheContentIsOneUndoStep()
    {
        var rtb = Show("<p>one <b>two</b></p><p>three</p>");
        Host.SendText("x");
        Host.SendKey(Key.Z, ModifierKeys.Control);
        Assert.Equal("one two\nthree", rtb.Text.TrimEnd());
        // After "x" is undone, the next undo reverts the HTML load itself, which leaves no text
        // and nothing more to undo.
        Host.SendKey(Key.Z, ModifierKeys.Control);
        Assert.Equal("", rtb.Text.TrimEnd());
        Assert.False(rtb.History.CanUndo);
    }

    [Theory]
    [InlineData(ClipboardMode.PlainText)]
    [InlineData(ClipboardMode.RichText)]
    public void CopyCutAndPasteByClipboardMode(ClipboardMode mode)
    {
        var rtb = Show("<p>ab<b>cd</b>ef</p>");
        rtb.ClipboardMode = mode;
        // Offset 2 with length 2 selects the bold "cd".
        rtb.Selection = new C1TextRange(rtb.Document, 2, 2);
        Host.SendKey(Key.C, ModifierKeys.Control);
        // Only in PlainText mode is the clipboard text exactly "cd".
        Assert.Equal(mode == ClipboardMode.PlainText, Clipboard.GetText() == "cd");
        Host.SendKey(Key.X, ModifierKeys.Control);
        Assert.Equal("abef", rtb.Text.TrimEnd());
        Host.SendKey(Key.End);
        Host.SendKey(Key.V, ModifierKeys.Control);
        Assert.Equal("abefcd", rtb.Text.TrimEnd());
        // The paste after "abef" put "cd" at offsets 4 and 5; it stays bold only when RichText
        // mode carried the formatting.
        var pasted = new C1TextRange(rtb.Document, 4, 2);
        Assert.Equal(mode == ClipboardMode.RichText ? FontWeights.Bold : FontWeights.Normal, pasted.FontWeight);
    }

    /// <summary>
    /// At(5, 0) lies inside "there" (columns 3 to 7). Always raises RequestNavigate on a click,
    /// OnControlKey raises it only with Control held, and Never does not raise it even with
    /// Control.
    /// </summary>
    [Theory]
    [InlineData(NavigationMode.Never, ModifierKeys.Control, false)]
    [InlineData(NavigationMode.Always, ModifierKeys.None, true)]
    [InlineData(NavigationMode.OnControlKey, ModifierKeys.None, false)]
    [InlineData(NavigationMode.OnControlKey, ModifierKeys.Control, true)]
    public void HyperlinkClickNavigatesByNavigationMode(NavigationMode mode, ModifierKeys modifiers, bool navigates)
    {
        var rtb = Show("<p>go <a href='http://example.org/'>there</a></p>");
        rtb.NavigationMode = mode;
        var links = new List<Uri>();
        rtb.RequestNavigate += (s, e) => links.Add(e.Hyperlink.NavigateUri);
        Host.SendMouseLeftButtonDown(At(5, 0), modifiers);
        Host.SendMouseLeftButtonUp(At(5, 0));
        Assert.Equal(navigates ? 1 : 0, links.Count);
        // The caret moves into the link only when the click does not navigate.
        Assert.Equal(navigates ? "" : "go th", new C1TextRange(rtb.Document.ContentStart, rtb.Selection.Start).Text);
    }

    /// <summary>
    /// Reports every "helo" in the text as (start, length). Enabled is always true, and
    /// DictionaryChanged subscriptions are dropped, so it never raises. It keeps the replace
    /// callback the control passes to ShowSuggestionsMenu, so a test can pick a suggestion.
    /// </summary>
    private class SpellChecker : ISpellChecker
    {
        public Action<string> Replace;
        public bool Enabled { get { return true; } }
        public event EventHandler DictionaryChanged { add { } remove { } }

        public IEnumerable<(int Start, int Length)> CheckText(string text)
        {
            return System.Text.RegularExpressions.Regex.Matches(text, "helo").Select(m => (m.Index, m.Length));
        }

        public void ShowSuggestionsMenu(C1RichTextBox owner, Point position, string word, Action<string> replace)
        {
            Replace = replace;
        }
    }

    [Fact]
    public void SpellCheckUnderlinesAMisspeltWordOnceTheCaretLeavesIt()
    {
        var rtb = Show("<p>a helo</p>");
        var checker = new SpellChecker();
        rtb.SpellChecker = checker;
        Host.SendKey(Key.End);
        // "helo" spans columns 2 to 6 of "a helo", so its underline runs from x 16 to 48 and is 2
        // px thick.
        Assert.Equal(new[] { (16.0, 48.0, 2.0) }, Underlines(rtb));
        // Sent a key at a time, as a user types: the word being typed is not underlined.
        foreach (char c in " helo")
            Host.SendText(c.ToString());
        Assert.Single(Underlines(rtb));
        // The space ends the second "helo", so that word is now underlined as well.
        Host.SendText(" ");
        Assert.Equal(2, Underlines(rtb).Count);
        // At(3, 0) is x 25, inside the first "helo".
        Host.SendMouseLeftButtonDown(At(3, 0));
        Host.SendMouseLeftButtonUp(At(3, 0));
        // The test calls the callback the control last passed to ShowSuggestionsMenu, as if
        // "hello" were picked for the first word.
        checker.Replace("hello");
        rtb.Dispatcher.ProcessQueue();
        Assert.Equal("a hello helo ", rtb.Text.TrimEnd('\n'));
        // After the replacement, the remaining "helo" sits at columns 8 to 12, x 64 to 96.
        Assert.Equal(new[] { (64.0, 96.0, 2.0) }, Underlines(rtb));
        rtb.SpellChecker = null;
        rtb.Dispatcher.ProcessQueue();
        Assert.Empty(Underlines(rtb));
        // Choosing the suggestion was one undo step.
        Host.SendKey(Key.Z, ModifierKeys.Control);
        Assert.Equal("a helo helo ", rtb.Text.TrimEnd('\n'));
    }

    /// <summary>
    /// For each line it is called for, it adds a "*" TextBlock above the text at x 0, y 0 of that
    /// line; the whole-document Paint does nothing. PainterChanged subscriptions are dropped.
    /// </summary>
    private class Painter : IRichTextPainter
    {
        public void Paint(C1PaintingContext context)
        {
        }

        public void PaintInline(C1PaintingContext context, C1Line line)
        {
            context.PaintInline(line, 0, 0, C1PaintLayer.AboveText, new TextBlock { Text = "*" });
        }

        public event EventHandler<RichTextPainterChangeEventArgs> PainterChanged { add { } remove { } }
    }

    /// <summary>
    /// Ignores the range it is asked about and always returns one style: an underline over its own
    /// Range. StylesChanged subscriptions are dropped.
    /// </summary>
    private class Highlight : IStyleOverride
    {
        public C1TextRange Range;

        public IEnumerable<C1RangeStyle> GetStyles(C1TextRange range)
        {
            var style = new C1RangeStyle(Range);
            style.Style[C1TextElement.TextDecorationsProperty] = C1TextDecorations.Underline;
            return new[] { style };
        }

        public event EventHandler<StyleOverrideChangeEventArgs> StylesChanged { add { } remove { } }
    }

    [Fact]
    public void StyleOverridesAndPaintersShow()
    {
        var rtb = Show("<p>abcdef</p><p>gh</p>");
        // Offsets 1 to 3 and 2 to 4 share "c"; together they span "bcd", x 8 to 32.
        rtb.StyleOverrides.Add(new Highlight { Range = new C1TextRange(rtb.Document, 1, 2) });
        rtb.StyleOverrides.Add(new Highlight { Range = new C1TextRange(rtb.Document, 2, 2) });
        rtb.Painters.Add(new Painter());
        rtb.Dispatcher.ProcessQueue();
        // The painter also runs on the document's own lines, which hold no text.
        Assert.Equal(new[] { "abcdef*", "gh*" }, PaintedLines(rtb).Where(l => l != "*"));
        // The overlapping ranges are merged into disjoint pieces, painted as one underline.
        Assert.Equal(new[] { (8.0, 32.0, 1.0) }, Underlines(rtb));
        Assert.Equal("abcdef\ngh", rtb.Text.TrimEnd());
    }

    [Fact]
    public void PrintViewShowsPages()
    {
        var rtb = Show(string.Concat(Enumerable.Range(1, 6).Select(i => "<p>line " + i + "</p>")), 500, 400);
        // Six paragraphs go onto 200 by 100 pages with 10 px padding. The first page shows three
        // lines, and the pages sit side by side, the second 200 px right of the first.
        rtb.PageLayout = new C1PageLayout { Width = 200, Height = 100, Padding = new Thickness(10) };
        rtb.ViewMode = TextViewMode.Print;
        rtb.Dispatcher.ProcessQueue();
        var pages = Descendants(rtb).OfType<C1PagesPanel>().Single().Children;
        Assert.Equal(3, pages.Count);
        Assert.Equal(new[] { "line 1", "line 2", "line 3" }, PaintedLines(pages[0]));
        // Line 6 starts where page 2 ends; moving the caret there repaints it on page 3 only.
        for (int i = 0; i < 5; i++)
            Host.SendKey(Key.Down);
        Assert.Equal(new[] { "line 4", "line 5" }, PaintedLines(pages[1]));
        Assert.Equal(new[] { "line 6" }, PaintedLines(pages[2]));
        Assert.Single(Carets(pages[2]));
        Assert.Equal(new Point(200, 0), pages[1].TransformToVisual(pages[0]).Transform(new Point()));
        // Return at the end brings the caret below the last page, then onto new pages.
        Host.SendKey(Key.End);
        for (int i = 0; i < 5; i++)
            Host.SendKey(Key.Enter);
        Assert.Equal(5, pages.Count);
        Assert.Single(Carets(pages[4]));
    }

    [Fact]
    public void ScrollBarsFollowTheContentAndTheCaret()
    {
        // Twenty paragraphs 30 px apart make far more content than the 100 px view, so the
        // vertical bar shows and starts at 0.
        var rtb = Show(string.Concat(Enumerable.Range(1, 20).Select(i => "<p>line " + i + "</p>")), 300, 100);
        var bar = Descendants(rtb).OfType<System.Windows.Controls.Primitives.ScrollBar>().Single(b => b.Name == "VerticalScrollBar");
        Assert.Equal(Visibility.Visible, bar.Visibility);
        Assert.Equal(0, bar.Value);
        double max = bar.Maximum;
        Assert.True(max > 400);
        Host.SendText("x");
        for (int i = 0; i < 10; i++)
            Host.SendKey(Key.Down);
        Assert.True(bar.Value > 200);
        Assert.Contains("line 11", PaintedLines(rtb));
        Assert.DoesNotContain("xline 1", PaintedLines(rtb));
        Host.SendKey(Key.Back);
        Host.SendKey(Key.Back);
        Assert.True(bar.Maximum < max);
        // Undoing back to the first edit brings the caret at the top into view.
        for (int i = 0; i < 3; i++)
            Host.SendKey(Key.Z, ModifierKeys.Control);
        Assert.Equal(0, bar.Value);
    }

    [Fact]
    public void HoveringAHyperlinkShowsItsAddressAsATooltip()
    {
        var rtb = Show("<p>go <a href='http://example.org/'>there</a></p>");
        Host.SendMouseMove(At(5, 0));
        // Elapse advances the dispatcher timers by 500 ms, enough for the tooltip to open over
        // "there" at At(5, 0).
        System.Windows.Threading.DispatcherTimer.Elapse(TimeSpan.FromMilliseconds(500));
        var tip = (ToolTip)System.Windows.Media.VisualTreeHelper.GetOpenPopups().Single().Child;
        Assert.True(tip.IsOpen);
        Assert.Equal(new Uri("http://example.org/"), tip.Content);
        // A caret key leaves the tooltip open, but typing a character closes it, so no popup stays
        // open.
        Host.SendKey(Key.Left);
        Assert.True(tip.IsOpen);
        Host.SendKey(Key.C);
        Assert.Empty(System.Windows.Media.VisualTreeHelper.GetOpenPopups());
        Host.SendMouseMove(At(0, 3));
    }

    [Fact]
    public void TextAndHtmlReadAndReplaceTheContent()
    {
        // With null, Show loads no HTML.
        var rtb = Show(null);
        // Text with a "\n" paints two lines, and the HTML written for it holds the newline as a
        // <br/>.
        rtb.Text = "one\ntwo";
        rtb.Dispatcher.ProcessQueue();
        Assert.Equal(new[] { "one", "two" }, PaintedLines(rtb));
        Assert.Contains("one<br/>two", rtb.Html);
        rtb.Html = "<p><i>three</i></p>";
        // Html replaces the whole content, and the italic run's style can be read from the content
        // range.
        Assert.Equal("three", rtb.Text.TrimEnd());
        Assert.Equal(FontStyles.Italic, rtb.Document.ContentRange.FontStyle);
        Host.SendText("x");
        Assert.Equal("xthree", rtb.Text.TrimEnd());
    }

    [Fact]
    public void ChangeEventsFireOncePerChange()
    {
        // Counters are compared as (text, selection, document). Typing raises text and selection
        // once each, and a caret move raises only selection. A new Document raises selection and
        // document but not text.
        var rtb = Show("<p>ab</p>");
        int text = 0, selection = 0, document = 0;
        rtb.TextChanged += (s, e) => text++;
        rtb.SelectionChanged += (s, e) => selection++;
        rtb.DocumentChanged += (s, e) => document++;
        Host.SendText("x");
        Assert.Equal((1, 1, 0), (text, selection, document));
        Host.SendKey(Key.Right);
        Assert.Equal((1, 2, 0), (text, selection, document));
        rtb.Document = new C1Document { new C1Paragraph { new C1Run { Text = "new" } } };
        Assert.Equal((1, 3, 1), (text, selection, document));
        // The control edits the new document: "y" lands at its start, before "new".
        Host.SendText("y");
        Assert.Equal((2, 4, 1), (text, selection, document));
        Assert.Equal("ynew", rtb.Text.TrimEnd());
    }
}
