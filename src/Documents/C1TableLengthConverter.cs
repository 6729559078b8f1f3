/*
 * Converts text to a C1TableLength: a trailing "%" gives a percentage, a plain number gives a
 * fixed length, and null or unparsable text gives C1TableLength.Auto. Converting back returns the
 * value's ToString.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace C1.Silverlight.RichTextBox.Documents
{
	public class C1TableLengthConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType.IsAssignableFrom(typeof(string)) || sourceType.IsAssignableFrom(typeof(C1TableLength));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType.IsAssignableFrom(typeof(C1TableLength));
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value != null)
			{
				string text = value.ToString().Trim();
				double number;

				if(text.EndsWith("%"))
				{
					// Parsing uses the invariant culture and allows thousands separators: "12.5%"
					// becomes 12.5 percent and "1,200" becomes 1200.
					if (Double.TryParse(text.TrimEnd('%'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
						return new C1TableLength(number, C1TableUnitType.Percent);
				}

				// If the percent parse fails, this parse also fails because the text still ends in
				// "%", so the result is Auto.
				if(Double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
					return new C1TableLength(number);
			}

			return C1TableLength.Auto;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if(value != null && destinationType.IsAssignableFrom(typeof(string)))
			{
				return value.ToString();
			}

			// A null value or a destination that cannot take a string gives null.
			return null;
		}
	}
}
