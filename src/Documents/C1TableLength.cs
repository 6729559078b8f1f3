/*
 * Stores a table width as a number paired with a unit, with equality, hashing and text output all
 * built from both fields. Auto returns the default struct, whose value is 0 and whose unit is the
 * enum's zero value.
 */
using System.ComponentModel;
using System.Globalization;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A table or column width: a pixel value, a percentage (0-100) of the available width, or Auto.
    /// The default value is Auto.
    /// </summary>
    [TypeConverter(typeof(C1TableLengthConverter))]
    public struct C1TableLength
    {
        private readonly double _value;
        private readonly C1TableUnitType _unitType;

        /// <summary>
        /// A bare number is taken as pixels.
        /// </summary>
        public C1TableLength(double value)
            : this(value, C1TableUnitType.Pixel)
        {
        }

        public C1TableLength(double value, C1TableUnitType unitType)
        {
            _value = value;
            _unitType = unitType;
        }

        public static C1TableLength Auto
        {
            get { return new C1TableLength(); }
        }

        public double Value { get { return _value; } }
        public C1TableUnitType UnitType { get { return _unitType; } }
        public bool IsAuto { get { return _unitType == C1TableUnitType.Auto; } }
        public bool IsAbsolute { get { return _unitType == C1TableUnitType.Pixel; } }
        public bool IsPercent { get { return _unitType == C1TableUnitType.Percent; } }

        public static bool operator ==(C1TableLength l1, C1TableLength l2)
        {
            // Both unit and value must match, so two Auto lengths built with different values are
            // unequal. A NaN value is unequal even to itself, as with double.
            return l1._unitType == l2._unitType && l1._value == l2._value;
        }

        public static bool operator !=(C1TableLength l1, C1TableLength l2)
        {
            return !(l1 == l2);
        }

        public override bool Equals(object obj)
        {
            return obj is C1TableLength && this == (C1TableLength)obj;
        }

        public override int GetHashCode()
        {
            // XOR of the value's hash and the unit's number, so equal lengths always give equal
            // hashes.
            return _value.GetHashCode() ^ (int)_unitType;
        }

        /// <summary>
        /// "50%", "120" or "Auto", the forms that <see cref="C1TableLengthConverter"/> reads back.
        /// </summary>
        public override string ToString()
        {
            // Invariant culture keeps the decimal point a period in any locale, so 12.5 percent
            // prints as "12.5%". Any unit other than Percent or Pixel prints "Auto" and drops its
            // value.
            switch (_unitType)
            {
                case C1TableUnitType.Percent:
                    return _value.ToString(CultureInfo.InvariantCulture) + "%";
                case C1TableUnitType.Pixel:
                    return _value.ToString(CultureInfo.InvariantCulture);
                default:
                    return "Auto";
            }
        }
    }
}
