// Stand-in for Silverlight: a block of text, measured with a fixed width per character.
using System.Linq;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Each character is 0.5 x its font size wide; a line is 1.2 x the font size high, or
    /// LineHeight under BlockLineHeight. The text size is known at once, without layout.
    /// </summary>
    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        private string _text = "";
        private double _fontSize = 11;
        private FontFamily _fontFamily = new FontFamily("Portable User Interface");
        private FontWeight _fontWeight = FontWeights.Normal;
        private FontStyle _fontStyle = FontStyles.Normal;
        private double _lineHeight = double.NaN;
        private LineStackingStrategy _lineStackingStrategy;

        public TextBlock()
        {
            Inlines = new InlineCollection(this);
        }

        public InlineCollection Inlines { get; private set; }
        public Brush Foreground { get; set; }

        /// <summary>
        /// The text, or with inlines the text of all runs.
        /// </summary>
        public string Text
        {
            get { return Inlines.Count > 0 ? string.Concat(Inlines.OfType<Run>().Select(r => r.Text)) : _text; }
            set { _text = value ?? ""; Inlines.Clear(); InvalidateMeasure(); }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set { SetLayoutValue(ref _fontSize, value); }
        }

        public FontFamily FontFamily
        {
            get { return _fontFamily; }
            set { SetLayoutValue(ref _fontFamily, value); }
        }

        public FontWeight FontWeight
        {
            get { return _fontWeight; }
            set { SetLayoutValue(ref _fontWeight, value); }
        }

        public FontStyle FontStyle
        {
            get { return _fontStyle; }
            set { SetLayoutValue(ref _fontStyle, value); }
        }

        public double LineHeight
        {
            get { return _lineHeight; }
            set { SetLayoutValue(ref _lineHeight, value); }
        }

        public LineStackingStrategy LineStackingStrategy
        {
            get { return _lineStackingStrategy; }
            set { SetLayoutValue(ref _lineStackingStrategy, value); }
        }

        internal override Size ActualSize
        {
            get { return MeasureText(); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureText();
        }

        private Size MeasureText()
        {
            double width = 0, lineWidth = 0, maxFontSize = 0;
            int lines = 1;
            // Only Run inlines count here, so any other inline, such as a LineBreak, adds no width
            // and no line, whereas Silverlight starts a new line at a LineBreak.
            foreach (Run run in Inlines.Count > 0 ? Inlines.OfType<Run>() : new[] { new Run { Text = _text } })
            {
                double fontSize = double.IsNaN(run.FontSize) ? _fontSize : run.FontSize;
                maxFontSize = Math.Max(maxFontSize, fontSize);
                foreach (char c in run.Text ?? "")
                {
                    if (c == '\n')
                    {
                        lines++;
                        lineWidth = 0;
                    }
                    else
                    {
                        lineWidth += 0.5 * fontSize;
                        width = Math.Max(width, lineWidth);
                    }
                }
            }
            bool fixedHeight = _lineStackingStrategy == LineStackingStrategy.BlockLineHeight && _lineHeight > 0;
            // Every line gets the height of the largest font size anywhere in the text, whereas
            // Silverlight sizes each line by the tallest text on that line.
            return new Size(width, lines * (fixedHeight ? _lineHeight : 1.2 * maxFontSize));
        }
    }
}
