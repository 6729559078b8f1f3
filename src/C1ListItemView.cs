/*
 * Paints a list item's content like any other block, then draws its marker in front of the first
 * line. The marker is an image when one is set; otherwise it is a text glyph, or a number in
 * decimal, letter or Roman form. The number is the list's start index plus the count of list items
 * before this one. The marker is wrapped in a zero-size panel painted at the line's left edge on
 * its baseline, and that panel lays the marker out to the left of and above that point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Provides rendering logic for a <see cref="C1ListItem"/> object.
    /// </summary>
    public class C1ListItemView : C1FlowView
    {
        /// <summary>
        /// Roman numeral values and their symbols, including subtractive pairs such as 900 = CM.
        /// sortedElementalRomanNums lists the values largest first for greedy conversion.
        /// </summary>
        private static Dictionary<int, string> elementalRomanNums;
        private static IEnumerable<int> sortedElementalRomanNums;

        static C1ListItemView()
        {
            elementalRomanNums = new Dictionary<int, string>
                                     {
                                         {1000, "M"},
                                         {900, "CM"},
                                         {500, "D"},
                                         {400, "CD"},
                                         {100, "C"},
                                         {90, "XC"},
                                         {50, "L"},
                                         {40, "XL"},
                                         {10, "X"},
                                         {9, "IX"},
                                         {5, "V"},
                                         {4, "IV"},
                                         {1, "I"}
                                     };
            sortedElementalRomanNums = elementalRomanNums.Keys.OrderBy(i => i).Reverse();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1ListItemView"/> class.
        /// </summary>
        /// <param name="viewManager">The view manager that is responsable for the element view.</param>
        /// <param name="element">The element to be rendered.</param>
        public C1ListItemView(C1RichTextViewManager viewManager, C1TextElement element)
            : base(viewManager, element)
        {
        }

        internal override void PaintOverride(C1PaintingContext context)
        {
            base.PaintOverride(context);

            C1List list = Element.Parent as C1List;
            C1ListItem listItem = Element as C1ListItem;
            if (list == null || listItem == null)
            {
                return;
            }

            // Children of the list that are not items do not advance the number. For example,
            // StartIndex 1 with two earlier items gives 3.
            int index = list.StartIndex + list.Children.Take(listItem.Index).Count(el => el is C1ListItem);
            FrameworkElement bullet = CreateBullet(listItem, index);
            // The marker goes on the line holding the item's first caret position, which may be a
            // nested view's line.
            C1Line line = ViewManager.GetView(listItem).GetLine(listItem.ContentStart.ClosestCaret);
            if (bullet != null && line != null)
            {
              // Painted at the line's left edge and baseline; PinPoint puts the marker's
              // bottom-right corner at that point.
              context.Presenter.Paint(line.Left, line.Top + line.Baseline, false, new PinPoint { Children = { bullet } });
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private static FrameworkElement CreateBullet(C1ListItem listItem, int index)
        {
            // An image marker wins over every text style and gets 8 units of space on its right.
            // Image load failures go to an empty handler.
            BitmapSource image = listItem.GetValue<BitmapSource>(C1List.MarkerImageProperty);
            if (image != null)
            {
                var i = new Image
                            {
                                Source = image, 
                                Margin = new Thickness(0, 0, 8, 0)
                            };
                i.ImageFailed += delegate { /* ignore this */ };
                return i;
            }

            string text = null;
            bool scaleFont = false;
            switch (listItem.GetValue<TextMarkerStyle>(C1List.MarkerStyleProperty))
            {
                case TextMarkerStyle.Box:
                    text = "\u25a0 ";
                    break;
                case TextMarkerStyle.Square:
                    text = "\u25a1 ";
                    break;
                case TextMarkerStyle.Disc:
                    text = "\u25cf ";
                    break;
                case TextMarkerStyle.Circle:
                    text = "\u25cb ";
                    break;
                case TextMarkerStyle.Decimal:
                    text = index + ". ";
                    scaleFont = true;
                    break;
                case TextMarkerStyle.UpperLatin:
                    text = IntToLatin(index) + ". ";
                    scaleFont = true;
                    break;
                case TextMarkerStyle.LowerLatin:
                    text = IntToLatin(index).ToLower(CultureInfo.InvariantCulture) + ". ";
                    scaleFont = true;
                    break;
                case TextMarkerStyle.UpperRoman:
                    text = IntToRoman(index) + ". ";
                    scaleFont = true;
                    break;
                case TextMarkerStyle.LowerRoman:
                    text = IntToRoman(index).ToLower(CultureInfo.InvariantCulture) + ". ";
                    scaleFont = true;
                    break;
                // Any other style returns null, and then no marker is painted.
                default:
                    return null;
            }

            // Glyph bullets keep a fixed 10-unit font size and line height. Numbered markers take
            // the item's font so that the number matches the text.
            var t = new TextBlock
                        {
                            Text = text, 
                            LineStackingStrategy = LineStackingStrategy.BlockLineHeight, 
                            FontSize = 10, 
                            LineHeight = 10, 
                            VerticalAlignment = VerticalAlignment.Bottom
                        };
            if (scaleFont)
            {
                t.FontSize = listItem.FontSize;
                t.FontWeight = listItem.FontWeight;
                t.FontFamily = listItem.FontFamily;
                t.FontStyle = listItem.FontStyle;
            }

            double baseline = TextHelper.GetFontFamilyInfo(TextHelper.EncodeFamily(t.FontFamily)).Baseline;
            // The bottom margin is (baseline − 1) times the text height; for example, a baseline
            // of 0.8 and a height of 15 give −3. The grid is fixed to the text's height.
            t.Margin = new Thickness(0, 0, 0, (baseline - 1) * t.ActualHeight);

            var grid = new Grid { Height = t.ActualHeight };
            grid.Children.Add(t);
            return grid;
        }

        /// <summary>
        /// Reports zero size whatever it holds, and places every child with its bottom-right corner
        /// at the panel's origin. Its content therefore hangs up and to the left of wherever the
        /// panel is painted.
        /// </summary>
        private class PinPoint : Panel
        {
            protected override Size MeasureOverride(Size availableSize)
            {
                foreach (UIElement child in Children)
                {
                    child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                }

                return new Size();
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                foreach (FrameworkElement child in Children.OfType<FrameworkElement>())
                {
                    child.Arrange(new Rect(new Point(-child.DesiredSize.Width, -child.DesiredSize.Height), child.DesiredSize));
                }

                return new Size();
            }
        }

        private static string IntToRoman(int i)
        {
            string roman = "";
            // Numbers wrap at 4000. The greedy loop takes the largest fitting value each time; for
            // example, 14 gives X and then IV, making "XIV". Zero or a negative number gives an
            // empty string.
            i = i % 4000;

            while (i > 0)
            {
                int number = sortedElementalRomanNums.First(e => e <= i);

                roman += elementalRomanNums[number];
                i -= number;
            }

            return roman;
        }

        private static string IntToLatin(int i)
        {
            // Letters cycle every 26: 1 gives A, 26 gives Z and 28 gives B.
            return ((char)('A' + (i - 1) % 26)).ToString();
        }
    }
}
