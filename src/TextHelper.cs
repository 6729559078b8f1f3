/*
 * Packs a font family, weight and style into one integer, and uses that code plus a character as
 * the key to a cache of character widths per unit of font size. Widths not yet cached are measured
 * with a one-character TextBlock. Families, weights and styles are turned into small integer codes
 * and back. Family codes are indexes into a list that grows as new families are encoded, and each
 * family carries baseline and x-height ratios. GenerationCache keeps one computed value and
 * recomputes it only when a supplied generation number changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;
using C1.Silverlight.Utilities;

namespace C1.Silverlight.RichTextBox
{
	/// <summary>
	/// Font family with its baseline and x-height given as fractions of the font size.
	/// </summary>
	internal class FontFamilyInfo
	{
	    public FontFamily FontFamily;
        public double Baseline;
        public double XHeight;
    }

	internal static class TextHelper
	{
        public static List<FontFamilyInfo> Families
        {
            get { return _families; }
        }

        /// <summary>
        /// Bit layout of a font pack: bits 0-15 are free for the character, bits 16-19 hold the
        /// weight, bit 20 the style, and bits 21 and up the family.
        /// </summary>
        internal const int weightBits = 4;
        internal const int styleBits = 1;
        internal const int charBits = 16;

        public static UInt32 PackFont(UInt32 family, UInt32 weight, UInt32 style)
        {
            // The fields must not overlap, so the weight must be below 16 and the style below 2;
            // then XOR acts like OR. Example: family 1, weight 7, style 0 gives (7 ^ 0 ^ 32) << 16
            // = 39 << 16 = 2555904.
            return (weight ^ (style << weightBits) ^ (family << (weightBits + styleBits))) << charBits;
        }

        public static void UnpackFont(UInt32 fontpack, out UInt32 family, out UInt32 weight, out UInt32 style)
        {
            // Reverses PackFont. For 2555904: family = 2555904 >> 21 = 1, style = (2555904 >> 20)
            // & 1 = 0, weight = (2555904 >> 16) & 15 = 7.
            family = (fontpack >> (weightBits + styleBits + charBits));
            style = (fontpack >> (charBits + weightBits)) & ((1 << styleBits) - 1);
            weight = (fontpack >> charBits) & ((1 << weightBits) - 1);
        }

        /// <summary>
        /// Keyed by font pack XOR character; each value is a width for a font size of 1.
        /// </summary>
        static Dictionary<UInt32, double> _charWidth = new Dictionary<uint, double>();
        /// <summary>
        /// A family's code is its index here, so entries must never be reordered or removed.
        /// Families added later copy their ratios from entry 0.
        /// </summary>
        static List<FontFamilyInfo> _families = new List<FontFamilyInfo>
                                                                    {
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Portable User Interface"), Baseline = 0.714,XHeight = 0.53},
                                                                        new FontFamilyInfo { FontFamily = new FontFamily("Arial"), Baseline = 0.788,XHeight = 0.52},
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Arial Black"), Baseline = 0.781, XHeight = 0.519},
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Comic Sans MS"), Baseline = 0.79, XHeight = 0.532},
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Courier New"), Baseline = 0.736,XHeight = 0.424},
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Lucida Grande"), Baseline = 0.714,XHeight = 0.53},
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Lucida Sans Unicode"), Baseline = 0.714,XHeight = 0.53},
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Times New Roman"), Baseline = 0.775,XHeight = 0.448},
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Trebuchet MS"), Baseline = 0.809, XHeight = 0.522},
                                                                        new FontFamilyInfo
                                                                            {FontFamily = new FontFamily("Verdana"), Baseline = 0.827,XHeight = 0.545},
                                                                    };
		/// <summary>
		/// A weight's code is its index here; the ten entries fit in the 4 weight bits.
		/// </summary>
		static List<FontWeight> _fontWeights = new List<FontWeight>
			{
				FontWeights.Black, FontWeights.Bold, FontWeights.ExtraBlack, 
				FontWeights.ExtraBold, FontWeights.ExtraLight, 
				FontWeights.Light, FontWeights.Medium, 
				FontWeights.Normal, FontWeights.SemiBold, FontWeights.Thin
			};

        /// <summary>
        /// Static initializers run in text order, so this must stay below the two lists it reads.
        /// The character bits are zero.
        /// </summary>
        public static readonly uint DefaultFontPack = 
            PackFont(
             EncodeFamily(TextHelper.DefaultFontFamily),
             EncodeWeight(FontWeights.Normal),
             EncodeStyle(FontStyles.Normal));

        /// <summary>
        /// The low 16 bits of a font pack are zero, so XOR with a 16-bit character gives a distinct
        /// key for each character and font. On a miss the width is measured at the requested size
        /// and stored divided by that size. Example: 'a' measuring 10 at size 20 stores 0.5; a
        /// later call at size 12 returns 6.
        /// </summary>
        public static double Measure(char c, uint fontpack, double fontsize)
        {
            double charWidth;

            var key = fontpack ^ c;

            if (_charWidth.TryGetValue(key, out charWidth))
            {
                return charWidth*fontsize;
            }

            var block = CreateTextBlock(c, fontpack, fontsize);

            charWidth = block.ActualWidth;

            _charWidth.Add(key, charWidth/fontsize);

            return charWidth;
        }

        static TextBlock CreateTextBlock(char c, uint fontpack, double fontsize)
        {
            UInt32 family;
            UInt32 weight;
            UInt32 style;

            UnpackFont(fontpack, out family, out weight, out style);
            
            return new TextBlock
                {
                    FontFamily = DecodeFamily(family),
                    FontWeight = DecodeWeight(weight),
                    FontStyle = style == 1 ? FontStyles.Italic : FontStyles.Normal,
                    FontSize = fontsize,
                    Text = c.ToString(),
                    // Fix line hight, so it is the same in Safari and Chrome (without it, it is bigger in Chrome)
                    LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                    LineHeight = fontsize
                };
        }

        /// <summary>
        /// Adds up the widths of run characters from start up to, but not including, end, using the
        /// fragment's font. A newline is measured as a space.
        /// </summary>
        internal static double Measure(C1Run run, C1LineFragment fragment, int start, int end)
        {
            var fontpack = PackFont(fragment.FontFamilyCode, fragment.FontWeightCode, fragment.FontStyleCode);
            var fontSize = fragment.FontSize;
            var width = 0.0;
            for (var i = start; i < end; ++i)
            {
                var c = run.Text[i];

                width += Measure((c == '\n' ? ' ' : c), fontpack, fontSize);
            }
            return width;
        }

        /// <summary>
        /// A null family uses the default. Families are matched with Equals in a linear search. An
        /// unknown family is appended and gets the next index.
        /// </summary>
        public static uint EncodeFamily(FontFamily family)
        {
            family = family ?? DefaultFontFamily;
            for(uint i = 0; i < _families.Count; ++i)
            {
                var familyInfo = _families[(int)i];
                if (familyInfo.FontFamily.Equals(family))
                {
                    return i;
                }
            }
            _families.Add(new FontFamilyInfo() {FontFamily = family, Baseline = _families[0].Baseline, XHeight = _families[0].XHeight});
            return (uint)_families.Count - 1;
        }

        /// <summary>
        /// The code must come from EncodeFamily; the list is indexed directly.
        /// </summary>
        public static FontFamily DecodeFamily(uint familyCode)
        {
            return _families[(int)familyCode].FontFamily;
        }
        
        public static FontFamilyInfo GetFontFamilyInfo(uint familyCode)
        {
            return _families[(int) familyCode];
        }

        public static uint EncodeWeight(FontWeight weight)
        {
            return (UInt32)_fontWeights.IndexOf(weight);
        }

        public static FontWeight DecodeWeight(uint code)
        {
            return _fontWeights[(int)code];
        }

        /// <summary>
        /// Only Italic gives 1; every other style gives 0.
        /// </summary>
        public static uint EncodeStyle(FontStyle value)
        {
            return value == FontStyles.Italic ? (UInt32)1 : (UInt32)0;
        }

        public static FontStyle DecodeStyle(uint code)
        {
            return code == 1 ? FontStyles.Italic : FontStyles.Normal;
        }

        public static FontFamily DefaultFontFamily
        {
            // Creates a new TextBlock on each call and returns its default font family.
            get { return new TextBlock().FontFamily; }
        }

        public static string NormalizeNewlines(string input)
        {
            // Null becomes an empty string. CRLF is replaced before lone CR, so "a\r\nb\rc"
            // becomes "a\nb\nc". Doing it in the other order would turn each CRLF into two
            // newlines.
            return input == null ? "" : input.Replace("\r\n", "\n").Replace('\r', '\n');
        }
    }

    /// <summary>
    /// Computes its value once in the constructor, then again only when a read finds a different
    /// generation. Comparing with != means any change counts, including a counter wrapping around.
    /// </summary>
    internal class GenerationCache<T>
    {
        T _value;
        UInt32 _generation;
        Func<T> _calcValue;
        Func<UInt32> _getGeneration;

        public GenerationCache(Func<T> calcValue, Func<UInt32> getGeneration)
        {
            _getGeneration = getGeneration;
            _calcValue = calcValue;
            _generation = _getGeneration();
            _value = _calcValue();
        }

        public T Value
        {
            get
            {
                var gen = _getGeneration();

                // Stores the new generation before recomputing; if calcValue throws, later reads
                // keep returning the old value until the generation changes again.
                if (_generation != gen)
                {
                    _generation = gen;
                    _value = _calcValue();
                }

                return _value;
            }
        }
    }
}
