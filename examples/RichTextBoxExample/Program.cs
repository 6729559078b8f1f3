// Runs the editor on the Silverlight stand-in and does the host's part: a root visual, input
// sent as the browser would, and a turn of the message loop after each step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;

class Program
{
    static void Main()
    {
        var rtb = new C1RichTextBox { Width = 400, Height = 200 };
        Application.Current.RootVisual = new Grid { Children = { rtb } };
        rtb.Html = "<p>Hello <i>world</i>.</p>";
        rtb.Dispatcher.ProcessQueue();
        rtb.Focus();

        // The user types a line, a key at a time, and presses Return.
        var host = Application.Current.Host;
        foreach (char c in "A new line with a mistke.")
            host.SendText(c.ToString());
        host.SendKey(Key.Enter);

        // A word is made bold as a toolbar would, in one undo step, and Ctrl+Z undoes it.
        var word = new C1TextRange(rtb.Document, 2, 3);
        using (new DocumentHistoryGroup(rtb.History))
            word.FontWeight = FontWeights.Bold;
        Console.WriteLine("\"{0}\" bold: {1}", word.Text, word.FontWeight == FontWeights.Bold);
        host.SendKey(Key.Z, ModifierKeys.Control);
        Console.WriteLine("after Ctrl+Z: {0}", word.FontWeight == FontWeights.Bold);

        rtb.SpellChecker = new SpellChecker { Misspelt = "mistke" };
        rtb.Dispatcher.ProcessQueue();

        Console.WriteLine("Text:\n" + rtb.Text);
        Console.WriteLine("Html:\n" + rtb.Html);
        var errors = rtb.StyleOverrides.SelectMany(o => o.GetStyles(rtb.Document.ContentRange));
        Console.WriteLine("Spelling errors: " + string.Join(", ", errors.Select(e => e.Range.Text)));
        Console.WriteLine("Painted lines:");
        foreach (var line in Descendants(Application.Current.RootVisual).OfType<Canvas>())
        {
            string text = string.Concat(line.Children.OfType<TextBlock>().Select(t => t.Text));
            if (text.Length > 0)
                Console.WriteLine("  y={0}: {1}", line.TransformToVisual(null).Transform(new Point()).Y, text);
        }
    }

    static IEnumerable<DependencyObject> Descendants(DependencyObject element)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
        {
            var child = VisualTreeHelper.GetChild(element, i);
            yield return child;
            foreach (var d in Descendants(child))
                yield return d;
        }
    }

    /// <summary>
    /// Flags one word; a real checker would look words up in a dictionary.
    /// </summary>
    class SpellChecker : ISpellChecker
    {
        public string Misspelt;
        public bool Enabled { get { return true; } }
        public event EventHandler DictionaryChanged { add { } remove { } }

        public IEnumerable<(int Start, int Length)> CheckText(string text)
        {
            return Regex.Matches(text, @"\b" + Misspelt + @"\b").Select(m => (m.Index, m.Length));
        }

        public void ShowSuggestionsMenu(C1RichTextBox owner, Point position, string word, Action<string> replace)
        {
        }
    }
}
