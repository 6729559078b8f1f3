/*
 * Represents one horizontal piece of a laid-out line: a span of StartOffset and Length inside one
 * element's view, with a measured Width and three packed flags. Style values come from an optional
 * per-fragment override, falling back to the element. Positions are derived from the parent
 * C1Line. Left adds up the widths of earlier fragments in the line, and Top aligns the fragment
 * against the line's baseline and x-height. Element, Start and End ask the parent line to refresh
 * its fragments before answering. UpdatePosition replays a history generation's transforms to
 * shift the offset and, if needed, move the fragment to another element's view.
 */
namespace C1.Silverlight.RichTextBox
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using Documents;
    using System.Windows.Media.Effects;

    public class C1LineFragment
    {
        #region Flags

        /// <summary>
        /// Each mask is a distinct power of two, so the three flags can be set and cleared
        /// independently inside the single byte _flags.
        /// </summary>
        private const int whitespaceMask = 1;
        private const int tabMask = 2;
        private const int fixedWidthMask = 4;

        private byte _flags;

        #endregion

        /// <summary>
        /// The fragment starts detached (Parent null) and empty (StartOffset 0, Length 0) until the
        /// line code fills it in.
        /// </summary>
        internal C1LineFragment(C1TextElementView view)
        {
            this.View = view;
        }

        public C1TextElementView View { get; private set; }

        /// <summary>
        /// When attached, reading the element first makes the parent line refresh its fragments. A
        /// detached fragment returns the view's element directly.
        /// </summary>
        public C1TextElement Element
        {
            get
            {
                if (this.Parent != null)
                {
                    this.Parent.UpdateFragments();
                }
                return this.View.Element;
            }
        }

        internal string Text
        {
            get
            {
                var run = this.Element as C1Run;
                // Non-run elements such as embedded objects have no characters, so they yield an
                // empty string. For a run, StartOffset plus Length must stay within the run's text
                // or Substring throws.
                return run == null ? string.Empty : run.Text.Substring(this.StartOffset, this.Length);
            }
        }

        /// <summary>
        /// When set, any property found in it wins over the element's own value. Null means every
        /// value comes from the element.
        /// </summary>
        internal C1TextElementStyle StyleOverride { get; set; }

        #region StyleProperties

        // Style values are read from the style override first, then from the element.
        internal T GetValue<T>(StyleProperty prop)
        {
            object value;
            if (this.StyleOverride == null || !this.StyleOverride.TryGetValue(prop, out value))
            {
                // The cast below expects the stored or element value to be of type T.
                value = this.Element.GetValue<T>(prop);
            }
            return (T)value;
        }
        /// <summary>
        /// Follows the same precedence as GetValue, but reads the override's CodedDictionary and
        /// the element's coded value. The *Code properties below read these as uint and pass them
        /// to TextHelper.
        /// </summary>
        internal T GetCodedValue<T>(StyleProperty prop)
        {
            object value;
            if (this.StyleOverride == null || !this.StyleOverride.CodedDictionary.TryGetValue(prop, out value))
            {
                value = this.Element.GetCodedValue<T>(prop);
            }
            return (T)value;
        }

        internal FontFamily FontFamily { get { return this.GetValue<FontFamily>(C1TextElement.FontFamilyProperty); } }
        internal double FontSize { get { return this.GetValue<double>(C1TextElement.FontSizeProperty); } }
        internal FontStyle FontStyle { get { return this.GetValue<FontStyle>(C1TextElement.FontStyleProperty); } }
        internal FontWeight FontWeight { get { return this.GetValue<FontWeight>(C1TextElement.FontWeightProperty); } }

        internal uint FontFamilyCode { get { return this.GetCodedValue<uint>(C1TextElement.FontFamilyProperty); } }
        internal uint FontStyleCode { get { return this.GetCodedValue<uint>(C1TextElement.FontStyleProperty); } }
        internal uint FontWeightCode { get { return this.GetCodedValue<uint>(C1TextElement.FontWeightProperty); } }

        internal Brush Foreground { get { return this.GetValue<Brush>(C1TextElement.ForegroundProperty); } }
        internal Brush Background { get { return this.GetValue<Brush>(C1TextElement.BackgroundProperty); } }
        internal Brush BorderBrush { get { return this.GetValue<Brush>(C1TextElement.BorderBrushProperty); } }
        internal Thickness BorderThickness { get { return this.GetValue<Thickness>(C1TextElement.BorderThicknessProperty); } }

        internal CornerRadius CornerRadius { get { return this.GetValue<CornerRadius>(C1TextElement.CornerRadiusProperty); } }
        internal Thickness Padding { get { return this.GetValue<Thickness>(C1TextElement.PaddingProperty); } }
        internal C1TextDecorationCollection TextDecorations { get { return this.GetValue<C1TextDecorationCollection>(C1TextElement.TextDecorationsProperty); } }
        internal C1VerticalAlignment VerticalAlignment { get { return this.GetValue<C1VerticalAlignment>(C1TextElement.VerticalAlignmentProperty); } }
        internal Effect TextEffect { get { return this.GetValue<Effect>(C1TextElement.TextEffectProperty); } }

        #endregion

        internal C1Line Parent { get; set; }

        public double Width { get; internal set; }
        /// <summary>
        /// Every fragment of an expanding line reports the line's FinalWidth; otherwise the
        /// fragment keeps its own measured Width.
        /// </summary>
        internal double FinalWidth { get { return this.Parent.Expands ? this.Parent.FinalWidth : this.Width; } }
        /// <summary>
        /// Height is a property of the view, so all fragments of one view share it.
        /// </summary>
        public double Height { get { return this.View.LineFragmentHeight; } }

        internal bool Whitespace { get { return this.GetFlag(whitespaceMask); } set { this.SetFlag(whitespaceMask, value); } }
        internal bool Tab { get { return this.GetFlag(tabMask); } set { this.SetFlag(tabMask, value); } }
        internal bool FixedWidth { get { return this.GetFlag(fixedWidthMask); } set { this.SetFlag(fixedWidthMask, value); } }

        private bool GetFlag(int mask) { return (this._flags & mask) != 0; }
        /// <summary>
        /// Setting ORs the bit in and clearing ANDs with its complement. For example, _flags 3 with
        /// Tab cleared gives 3 &amp; ~2 = 1, leaving Whitespace set.
        /// </summary>
        private void SetFlag(int mask, bool value) { this._flags = (byte)(value ? this._flags | mask : this._flags & ~mask); }

        public double Left { get { return this.Parent.Left + this.RelativeLeft; } }
        internal double RelativeLeft
        {
            get
            {
                // Sums the widths of the fragments that come before this one in the parent's list.
                // For example, earlier widths 10 and 20 give 30. The cost grows with the
                // fragment's position in the line.
                return this.Parent.Fragments.TakeWhile(f => f != this).Sum(f => f.Width);
            }
        }
        public double Baseline
        {
            // For runs, the baseline is the height scaled by the font's baseline ratio. Other
            // elements use their full height, so their bottom sits on the baseline.
            get { return (this.Element is C1Run) ? this.Height * TextHelper.GetFontFamilyInfo(this.FontFamilyCode).Baseline : this.Height; }
        }
        public double XHeight
        {
            get { return this.FontSize * TextHelper.GetFontFamilyInfo(this.FontFamilyCode).XHeight; }
        }

        // Relative vertical position of the fragment inside the parent line.
        public double RelativeTop
        {
            get
            {
                // Only inline elements are aligned; any other element sits at the top of the line.
                return this.Element is C1Inline ? AlignTop(this.Parent, this.VerticalAlignment, this.Baseline, this.Height) : 0.0;
            }
        }
        public double Top { get { return this.Parent.Top + this.RelativeTop; } }

        public C1TextPointer Start
        {
            get
            {
                if (this.Parent != null)
                {
                    this.Parent.UpdateFragments();
                }
                // The pointer is created after the refresh so it uses the current StartOffset.
                return new C1TextPointer(this.Element, this.StartOffset);
            }
        }
        public C1TextPointer End
        {
            get
            {
                if (this.Parent != null)
                {
                    this.Parent.UpdateFragments();
                }
                return new C1TextPointer(this.Element, this.StartOffset + this.Length);
            }
        }

        /// <summary>
        /// Plain fields rather than properties, so UpdatePosition can pass StartOffset by ref.
        /// </summary>
        internal int StartOffset;
        internal int Length;

        #region History support
        internal void UpdatePosition(TextGeneration generation)
        {
            var uniqueId = this.View.Element.UniqueId;
            // Walks the chain of transforms starting at generation.Transform. Each transform may
            // change both the element id and the offset.
            for (; generation.Transform != null; generation = generation.Transform.Next)
            {
                generation.Transform.Transform(ref uniqueId, ref this.StartOffset, false);
            }
            // Length is not changed here. Only the owning view is swapped, looked up by the final
            // id through the view manager.
            if (uniqueId != this.View.Element.UniqueId)
            {
                this.View = this.View.ViewManager.GetView(this.View.ViewManager.Document.FindUniqueId(uniqueId));
            }
        }

        #endregion

        public double Measure(int start, int end)
        {
            var run = this.Element as C1Run;
            if (run != null)
            {
                // The exact full span returns the cached Width without measuring again; any other
                // run range is measured by TextHelper.
                return (start == this.Start.Offset && end == this.End.Offset) ?
                    this.Width : TextHelper.Measure(run, this, start, end);
            }
            else
            {
                // Non-run content is measured all-or-nothing: an empty or reversed range gives 0,
                // any other range gives the full width.
                return end <= start ? 0 : this.Width;
            }

        }

        // Called when text is deleted from the fragment.
        internal void Remove(int start)
        {
            var run = this.Element as C1Run;
            if (run != null)
            {
                // The width must be reduced before Length changes, because End.Offset depends on
                // the old Length.
                this.Width -= TextHelper.Measure(run, this, start, this.End.Offset);
            }
            // Truncates the fragment at start. For example, StartOffset 5, Length 10 and Remove(8)
            // leave Length 3.
            this.Length = start - this.StartOffset;
        }

        /// <summary>
        /// Returns the fragment's top within the line. For Baseline, a line baseline of 16 and a
        /// fragment baseline of 8 give 8. For Sub, adding height 10 gives 16 + 10 - 16 = 10. Super
        /// raises the baseline-aligned position by the line's x-height.
        /// </summary>
        internal static double AlignTop(C1Line line, C1VerticalAlignment alignment, double baseline, double height)
        {
            switch (alignment)
            {
                case C1VerticalAlignment.Baseline: return line.Baseline - baseline;
                case C1VerticalAlignment.Bottom: return line.Height - height;
                case C1VerticalAlignment.Top: return 0.0;
                case C1VerticalAlignment.Middle: return line.Baseline - line.XHeight / 2 - height / 2;
                case C1VerticalAlignment.Sub: return line.Baseline + height - 2 * baseline;
                case C1VerticalAlignment.Super: return line.Baseline - baseline - line.XHeight;
                default: return 0.0;
            }
        }
    }
}
