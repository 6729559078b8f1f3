/*
 * Dictionary keyed by ordinal case-insensitive strings whose indexer returns null for a missing
 * key instead of throwing, so a lookup such as Attributes["prefix"] for an absent attribute yields
 * null.
 */
using System;
using System.Collections.Generic;


namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a case-insensitive string dictionary of values.
    /// </summary>
    public class NameValueCollection : Dictionary<string, string>
    {
        public NameValueCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// This indexer hides the base one, so the null-on-missing behavior applies only through a
        /// NameValueCollection reference.
        /// </summary>
        public new string this[string key]
        {
            get
            {
                string value;
                if (!TryGetValue(key, out value))
                    return null;
                return value;
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
