/*
 * Describes a style property: its default value, whether it is inherited, whether a change makes
 * text reflow, and an optional encode/decode pair. When an encoder is given, the default is stored
 * already encoded. DefaultValue decodes it on each read, while CodedDefaultValue returns the
 * stored form. Create<T> adapts typed uint converters to the untyped delegates.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    using System;

    public class StyleProperty
    {
        private object _defaultValue;
        public object DefaultValue
        {
            get
            {
                // Without a decoder, the stored value is returned as-is.
                return this.Decode == null ? this._defaultValue : Decode(this._defaultValue);
            }
        }

        public bool Inherited { get; private set; }

        internal bool FlowOnChange { get; private set; }
        internal Func<object, object> Encode { get; private set; }
        internal Func<object, object> Decode { get; private set; }

        internal object CodedDefaultValue
        {
            get
            {
                return this._defaultValue;
            }
            
        }

        /// <summary>
        /// Inherited and FlowOnChange both default to true.
        /// </summary>
        internal StyleProperty(object defaultValue) 
        {
            this._defaultValue = defaultValue;
            this.Inherited = true;
            this.FlowOnChange = true;
        }
        internal StyleProperty(object defaultValue, bool inherited, bool flowOnChange) 
        {
            this._defaultValue = defaultValue;
            this.Inherited = inherited;
            this.FlowOnChange = flowOnChange;
        }

        internal StyleProperty(object defaultValue, Func<object, object> encode, Func<object, object> decode)
        {
            // The encoder runs once here, so CodedDefaultValue never needs to re-encode.
            this._defaultValue = encode(defaultValue);
            this.Encode = encode;
            this.Decode = decode;
            this.FlowOnChange = this.Inherited = true;
        }
        internal StyleProperty(object defaultValue, Func<object, object> encode, Func<object, object> decode, bool inherited, bool flowOnChange)
        {
            this._defaultValue = encode(defaultValue);
            this.Encode = encode;
            this.Decode = decode;
            this.Inherited = inherited;
            this.FlowOnChange = flowOnChange;
        }

        internal static StyleProperty Create<T>(object defaultValue, Func<T, uint> encode, Func<uint, T> decode)
        {
            // The wrappers cast the boxed values, so coded values handed to decode must be uint
            // and raw values must be T, or the casts throw.
            return new StyleProperty(defaultValue, o => encode((T)o), o => decode((uint)o));
        }
    }
}
