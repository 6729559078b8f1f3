/*
 * Lays out and paints the text of one C1Run. LayoutInline hands the run's remaining text to
 * FitText, which cuts it into line fragments and returns where the next line should resume.
 * Fragments end at changes between spaces and non-spaces, at tabs, line breaks and style-override
 * boundaries, and at the line's width limit. At paint time PaintInlineOverride stages fragments in
 * the line's DeferredText groups, which all run views on that line share. PaintDeferredText turns
 * each staged batch into one TextBlock with one Run per group and draws text decorations through
 * DrawTextDecorations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Represents the <see cref="C1Run" /> element.
    /// </summary>
    public class C1RunView : C1SpanView
    {
        /// <summary>
        /// Initializes a new instance of <see cref="C1RunView"/> class.
        /// </summary>
        /// <param name="viewManager">Parent <see cref="C1RichTextViewManager" />.</param>
        /// <param name="element">Element this view is servicing.</param>
        public C1RunView(C1RichTextViewManager viewManager, C1TextElement element)
            : base(viewManager, element) { }

        /// <summary>
        /// Returns the pointer where layout continues. That is a position inside the run when the
        /// line filled before the text ended, or one step past ContentEnd when the run is collapsed
        /// or fully placed.
        /// </summary>
        internal override C1TextPointer LayoutInline(C1Line line, C1TextPointer position, LayoutContext context)
        {
            // Accessing properties of the C1Run can
            // impact performance, it's better to use cast once and continue to work with typed references.

            var run = position.Element as C1Run;
            // A position inside another element gives this view nothing to lay out, so layout is
            // sent to this run's end.
            if (run != Element)
            {
                return Element.ContentEnd;
            }
            base.LayoutInline(line, position, context);

            if (Element.IsCollapsed)
            {
                return Element.ContentEnd.GetPositionAtOffset(1);
            }
            var fittedText = FitText(line, run, position.Offset, context);

            // A result equal to ContentEnd is replaced by the position one past it, the same value
            // a collapsed run returns, so layout leaves the run.
            return fittedText != Element.ContentEnd ? fittedText : Element.ContentEnd.GetPositionAtOffset(1);
        }

        /// <summary>
        /// Turns a wanted width into a font size for one space, since a space's width grows in
        /// proportion to font size. For example, if a space at size 10 measured 2.5, the ratio
        /// would be 4, and a 12-wide tab would be drawn as a space at size 48.
        /// </summary>
        private static readonly double whitespaceRatio = 10.0 / TextHelper.Measure(' ', TextHelper.DefaultFontPack, 10.0);

        /// <summary>
        /// Appends fragments to the line from offset until the line is full, a break is forced or
        /// the run's text ends, and returns the pointer after the last character placed. Each
        /// fragment holds one style override and either only whitespace, only non-whitespace, or a
        /// single tab or line break.
        /// </summary>
        private C1TextPointer FitText(C1Line line, C1Run run, int offset, LayoutContext context)
        {
            // These starting metrics come from the run itself and are replaced once an override
            // style appears.
            uint fontPack = TextHelper.PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
            double fontSize = run.FontSize;

            double spaceWidth = TextHelper.Measure(' ', fontPack, fontSize);
            C1TextElementStyle currentStyle = null;

            // Each pass builds and adds exactly one fragment.
            while (line.Width < line.AvailableWidth && !line.ForceBreak)
            {
                C1TextPointer overrideEnd;
                C1TextElementStyle overrideStyle;
                // Gets the override style in effect at offset and where it ends. overrideEnd
                // bounds the scan below, so no fragment spans two override styles.
                context.NextStyleOverride(new C1TextPointer(run, offset), out overrideEnd, out overrideStyle);

                double remainingWidth = line.AvailableWidth - line.TotalWidth;

                // An offset at or past the end of the text, as in an empty run, yields a
                // zero-length fragment marked as whitespace.
                C1LineFragment fragment = new C1LineFragment(this)
                                    {
                                        StartOffset = offset,
                                        Whitespace = offset >= run.Text.Length || Char.IsWhiteSpace(run.Text[offset]),
                                        StyleOverride = overrideStyle
                                    };

                // Font metrics are recomputed only when the override differs from the previous
                // pass's, so measurements follow the style of the fragment being filled.
                if (overrideStyle != currentStyle)
                {
                    currentStyle = overrideStyle;
                    fontPack = TextHelper.PackFont(fragment.FontFamilyCode, fragment.FontWeightCode, fragment.FontStyleCode);
                    fontSize = fragment.FontSize;
                    spaceWidth = TextHelper.Measure(' ', fontPack, fontSize);
                }

                // If the override ends in a later element, the rest of this run lies under it and
                // the scan may go to the end of the text.
                int end = overrideEnd.Element == run
                              ? overrideEnd.Offset
                              : run.Text.Length;

                for (; offset < end; offset++)
                {
                    char c = run.Text[offset];
                    // process \n
                    if (c == '\n')
                    {
                        // A line break after other characters ends the current fragment, so the
                        // break always starts a fragment of its own.
                        if (offset != fragment.StartOffset)
                        {
                            break;
                        }
                        // The break is consumed, takes the width of one space, is marked fixed
                        // width and ends the line.
                        offset++;
                        fragment.Width += spaceWidth;
                        line.ForceBreak = true;
                        fragment.Whitespace = fragment.FixedWidth = true;
                        break;
                    }
                    // process tab
                    if (c == '\t')
                    {
                        if (offset != fragment.StartOffset)
                        {
                            break;
                        }
                        // A tab reaches the next multiple of tabWidth measured from the line
                        // start. For example, with space 4 and TabSize 4, tabWidth is 16; at
                        // totalWidth 37 the width is 16 - (37 - 32) = 11, ending at 48. At exactly
                        // 32 it is a full 16.
                        double tabWidth = spaceWidth * ViewManager.TabSize;
                        double totalWidth = line.TotalWidth;

                        fragment.Width = tabWidth -
                                         (totalWidth - Math.Floor(totalWidth / tabWidth) * tabWidth);
                        fragment.Tab = true;
                        fragment.Whitespace = true;
                        fragment.FixedWidth = true;
                        offset++;
                        break;
                    }
                    // A change between whitespace and non-whitespace ends the fragment, so words
                    // and the spaces between them become separate fragments.
                    bool isWhitespace = Char.IsWhiteSpace(c);

                    if (isWhitespace != fragment.Whitespace)
                    {
                        break;
                    }
                    fragment.Width += TextHelper.Measure(c, fontPack, fontSize);
                    // The character that overflows the remaining width stays in this fragment,
                    // because offset moves past it, and the scan stops.
                    if (fragment.Width > remainingWidth)
                    {
                        offset++;
                        break;
                    }
                }
                line.Add(fragment);
                // Length counts every character scanned, including a consumed break, tab or
                // overflowing character.
                fragment.Length = offset - fragment.StartOffset;
                // Reaching the end of the text stops layout here even if the line still has room.
                if (offset >= run.Text.Length)
                {
                    break;
                }
            }
            return new C1TextPointer(run, offset);
        }

        /// <summary>
        /// Paint fragment of line.
        /// </summary>
        /// <param name="context">The <see cref="C1PaintingContext"/> used for painting.</param>
        /// <param name="line"></param>
        /// <param name="start">Fragment start index to paint</param>
        /// <param name="end">Fragment end index to paint.</param>
        internal override void PaintInlineOverride(C1PaintingContext context, C1Line line, int start, int end)
        {
            // do nothing if line already have all it's content and effects
            if (line.ValidPaint)
            {
                return;
            }
            base.PaintInlineOverride(context, line, start, end);

            for (int i = start; i < end; i++)
            {
                // Fragments in the range that belong to other elements are passed over.
                C1LineFragment fragment = line.Fragments.ElementAt(i);
                var run = fragment.Element as C1Run;
                
                // process fragments only appended by our current instance
                if (run == Element)
                {
                   
                    // DeferredText is a list of groups. Each group becomes one Run, and all groups
                    // staged together share one TextBlock.
                    List<C1LineFragment> deferredTextRun = line.DeferredText.LastOrDefault();

                    var lastStagedFragment = deferredTextRun != null
                                                 ? deferredTextRun.Last()
                                                 : null;

                   
                    // Only baseline-aligned fragments with the same text effect may join the
                    // current batch, because the whole batch is drawn as one TextBlock with a
                    // single Effect.
                    if (lastStagedFragment != null &&
                        lastStagedFragment.VerticalAlignment == C1VerticalAlignment.Baseline &&
                        fragment.VerticalAlignment == C1VerticalAlignment.Baseline &&
                        lastStagedFragment.TextEffect == fragment.TextEffect)
                    {
                        // if we can append fragment to the end of staged one and texteffect are same, just append it
                        if (lastStagedFragment.FontSize == fragment.FontSize &&
                            lastStagedFragment.FontWeightCode == fragment.FontWeightCode &&
                            lastStagedFragment.FontFamilyCode == fragment.FontFamilyCode &&
                            lastStagedFragment.FontStyleCode == fragment.FontStyleCode &&
                            lastStagedFragment.Foreground == fragment.Foreground &&
                            !lastStagedFragment.FixedWidth &&
                            !fragment.FixedWidth)
                        {
                            // Same font, size and foreground let the fragment join the last Run.
                            // Fixed-width fragments never join, because they are drawn as a scaled
                            // space.
                            deferredTextRun.Add(fragment);
                        }
                        else
                        {
                            // Formatting differs, so the fragment becomes a new Run inside the
                            // same TextBlock.
                            line.DeferredText.Add(new List<C1LineFragment> {fragment});
                        }
                    }
                    else
                    {
                        // otherwise create new staged text element for current fragment.
                        PaintDeferredText(context, line);
                        // Once the old batch is flushed, this fragment starts a fresh one.
                        line.DeferredText.Add(new List<C1LineFragment> {fragment});
                    }
                }
            }
            // after foreach staged buffer must never contain fragmens with different texteffects.
            // if we are at the end of line, or the next fragment is not a run, paint the staged text
            if (end >= line.Fragments.Count() || !(line.Fragments.ElementAt(end).Element is C1Run))
            {
                // Batches carry on into later run fragments, which may belong to other run views
                // on the line. They are flushed only when the line ends or a non-run fragment
                // follows.
                PaintDeferredText(context, line);
            }
        }
        /// <summary>
        /// Paint fragments batched in lines deferred text collection.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="line"></param>
        private static void PaintDeferredText(C1PaintingContext context, C1Line line)
        {
            // With nothing staged, nothing is painted and DeferredText stays empty.
            if (line.DeferredText.Count == 0)
            {
                return;
            }

            // All staged fragments share one text effect, so the first fragment supplies the
            // TextBlock's effect, its line height and the position where the block is painted.
            var firstFragment = line.DeferredText.First().First();
            // one texblock can handle fonts sizes only rounded to int
            TextBlock textBlock = new TextBlock
                                      {
                                          LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                                          LineHeight = Math.Floor(firstFragment.Height),
                                          Effect = firstFragment.TextEffect
                                      };

            // create separate run for each fragmen
            foreach (List<C1LineFragment> fragmentRun in line.DeferredText)
            {
                // A group's first fragment supplies the Run formatting, which is valid because
                // groups only join fragments with equal font and foreground.
                var fragment = fragmentRun.First();
                if (!fragment.FixedWidth)
                {
                    // The group's fragment texts are joined into the single string of one Run.
                    textBlock.Inlines.Add(new System.Windows.Documents.Run
                    {
                        FontSize = fragment.FontSize,
                        FontWeight = fragment.FontWeight,
                        FontFamily = fragment.FontFamily,
                        FontStyle = fragment.FontStyle,
                        Foreground = fragment.Foreground,
                        Text = fragmentRun.Aggregate(new StringBuilder(), (sb, f) => sb.Append(f.Text)).ToString()
                    });
                }
                else
                {
                    // Tabs and line breaks become one space scaled by font size, so the space
                    // comes out fragment.Width wide and stays in line with the measured layout.
                    textBlock.Inlines.Add(new System.Windows.Documents.Run
                                              {
                                                  FontSize = fragment.Width * whitespaceRatio,
                                                  Text = " "
                                              });
                }

                // we have to delay decorations painting until after all text was rendered 
                // because of text must be drawn over decoration
                foreach (var l in
                    fragmentRun.GroupSequences((c1, c2) => c1.TextDecorations == c2.TextDecorations).
                        ToList())
                {
                    // Decorations are drawn for each sequence that GroupSequences forms by
                    // comparing TextDecorations, before the TextBlock itself is painted.
                    DrawTextDecorations(context, line, l);
                }
            }
            // The TextBlock is placed at the first fragment's position, and later Runs flow after
            // it. Clearing afterwards lets the next batch start empty.
            context.PaintInline(line, firstFragment.RelativeLeft, firstFragment.RelativeTop, C1PaintLayer.Text, textBlock);
            line.DeferredText.Clear();
        }

        /// <summary>
        /// Draws every decoration of the first fragment as a horizontal line, starting at its
        /// rounded left edge and spanning the summed widths of all fragments in the sequence.
        /// </summary>
        private static void DrawTextDecorations(C1PaintingContext context, C1Line line, IEnumerable<C1LineFragment> fragmentRun)
        {
            var fragment = fragmentRun.First();
            C1TextDecorationCollection textDecorations = fragment.TextDecorations;

            // Fragments without decorations draw nothing.
            if (textDecorations == null)
            {
                return;
            }
            double left = Math.Round(fragment.RelativeLeft);
            double width = fragmentRun.Aggregate(0.0, (acc, f) => acc + f.Width);
            const double defaultUnderlineOffset = 0.15;
            // Converts a length to pixels. Font units are multiplied by font size and Line units
            // by the parent line's height; any other unit is used as is. For example, 0.1 in Font
            // units at size 20 gives 2.
            Func<double, C1TextDecorationUnit, double> calcLength =
                (length, unit) =>
                    {
                        switch (unit)
                        {
                            case C1TextDecorationUnit.Font:
                                return length * fragment.FontSize;
                            case C1TextDecorationUnit.Line:
                                return length * fragment.Parent.Height;
                            default:
                                return length;
                        }
                    };

            foreach (C1TextDecoration decoration in textDecorations)
            {
                double top = 0;
                // The base position for each location is measured from the fragment's top. The
                // Line location starts at 0, and its offset alone places it.
                switch (decoration.Location)
                {
                    case C1TextDecorationLocation.Line:
                        top = 0;
                        break;
                    case C1TextDecorationLocation.Baseline:
                        top = fragment.RelativeTop + fragment.Baseline;
                        break;
                    case C1TextDecorationLocation.OverLine:
                        top = fragment.RelativeTop;
                        break;
                    case C1TextDecorationLocation.Strikethrough:
                        top = fragment.RelativeTop + fragment.Baseline - fragment.XHeight / 2;
                        break;
                    case C1TextDecorationLocation.Underline:
                        // An underline sits 0.15 font sizes below the baseline: at size 20 that is
                        // 3 pixels.
                        top = fragment.RelativeTop + fragment.Baseline +
                              fragment.FontSize * defaultUnderlineOffset;
                        break;
                }
                top += calcLength(decoration.LocationOffset, decoration.LocationOffsetUnit);

                // line must be pushed to center of a pixel or will be rendered with antialiasing
                top = Math.Round(top - 0.5) + 0.5;

                // After snapping, a computed top of 10.2 becomes Math.Round(9.7) + 0.5 = 10.5.
                // Thickness is rounded up to whole pixels.
                Line decorationLine = new Line
                {
                    Stroke = fragment.Foreground,
                    StrokeThickness = Math.Ceiling(calcLength(decoration.Thickness, decoration.ThicknessUnit)),
                    X1 = left,
                    X2 = left + width,
                    Y1 = top,
                    Y2 = top
                };
                if (decoration.Style != null)
                {
                    decorationLine.ApplyStyle(decoration.Style);
                }
                // The X and Y values already hold the fragment's relative position, so the line is
                // painted with no extra offset.
                context.PaintInline(line, 0, 0, C1PaintLayer.Text, decorationLine);
            }
        }
    }
}
