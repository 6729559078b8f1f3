using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace C1.Silverlight.RichTextBox.Documents
{
    // based on Silverlight 4 Dictionary<TKey, TValue>, extended with Encoding/Decoding support
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1TextElementStyle : IDictionary<StyleProperty, object>, IDictionary
    {
        /// <summary>
        /// Gives the raw encoded values, which are not decoded.
        /// </summary>
        internal Dictionary<StyleProperty, object> CodedDictionary
        {
            get { return _dictionary; }
        }

        Dictionary<StyleProperty, object> _dictionary;

        ///<summary>
        ///Initializes a new instance of the System.Collections.Generic.Dictionary`2 class that is empty, has the default initial capacity, and uses the default equality comparer for the key type.
        ///</summary>
        public C1TextElementStyle()
        {
            _dictionary = new Dictionary<StyleProperty, object>();
        }

        ///<summary>
        ///Initializes a new instance of the C1TextElementStyle class.
        ///</summary>
        public C1TextElementStyle(C1TextElementStyle style)
        {
            // The copy shares value objects with the source.
            _dictionary = new Dictionary<StyleProperty, object>(style._dictionary);
        }

        #region Encoded dictionary interface

        /// <summary>
        /// A property without an Encode function stores its value unchanged.
        /// </summary>
        static object Encode(StyleProperty prop, object value)
        {
            return prop.Encode == null ? value : prop.Encode(value);
        }

        static object Decode(StyleProperty prop, object value)
        {
            return prop.Decode == null ? value : prop.Decode(value);
        }

        ///<summary>
        ///Adds the elements of the specified collection to the current instance of the System.Collections.Generic.Dictionary`2 class.
        ///</summary>
        ///<param name="style">The collection whose elements should be added to the System.Collections.Generic.Dictionary`2.</param>
        ///<exception cref="ArgumentNullException">collection is null.</exception>
        public void Add(C1TextElementStyle style)
        {
            // Copies encoded values directly without decoding them again, and overwrites existing
            // keys instead of throwing like Add does.
            foreach (var kv in style._dictionary)
            {
                _dictionary[kv.Key] = kv.Value;
            }
        }

        #endregion

        #region Generic dictionary impl

        ///<summary>
        ///Adds the specified key and value to the dictionary.
        ///</summary>
        ///<param name="key">The key of the element to add.</param>
        ///<param name="value">The value of the element to add. The value can be null for reference types.</param>
        ///<exception cref="ArgumentNullException">key is null.</exception>
        ///<exception cref="ArgumentException">An element with the same key already exists in the System.Collections.Generic.Dictionary`2.The System.Collections.Generic.Dictionary`2 is read-only.</exception>
        public void Add(StyleProperty key, object value)
        {
            // Throws if the key is already present.
            _dictionary.Add(key, Encode(key, value));
        }

        ///<summary>
        ///Determines whether the System.Collections.Generic.Dictionary`2 contains the specified key.
        ///</summary>
        ///<param name="key">The key to locate in the System.Collections.Generic.Dictionary`2.</param>
        ///<returns>true if the System.Collections.Generic.Dictionary`2 contains an element with the specified key; otherwise, false.</returns>
        ///<exception cref="ArgumentNullException">key is null.</exception>
        public bool ContainsKey(StyleProperty key)
        {
            return _dictionary.ContainsKey(key);
        }

        ///<summary>
        ///Gets a collection containing the keys in the System.Collections.Generic.Dictionary`2.
        ///</summary>
        ///<returns>A System.Collections.Generic.Dictionary`2.KeyCollection containing the keys in the System.Collections.Generic.Dictionary`2.</returns>
        public ICollection<StyleProperty> Keys
        {
            get
            {
                return _dictionary.Keys;
            }
        }

        ///<summary>
        ///Removes the value with the specified key from the System.Collections.Generic.Dictionary`2.
        ///</summary>
        ///<param name="key">The key of the element to remove.</param>
        ///<returns>true if the element is successfully found and removed; otherwise, false. This method returns false if key is not found in the System.Collections.Generic.Dictionary`2.</returns>
        ///<exception cref="ArgumentNullException">key is null.</exception>
        ///<exception cref="InvalidOperationException">The comparer threw an exception.-or-The source System.Collections.Generic.SortedList`2 is read-only.</exception>
        public bool Remove(StyleProperty key)
        {
            return _dictionary.Remove(key);
        }

        ///<summary>
        ///Gets the value associated with the specified key.
        ///</summary>
        ///<param name="key">The key of the value to get.</param>
        ///<param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the default value for the type of the value parameter. This parameter is passed uninitialized.</param>
        ///<returns>true if the System.Collections.Generic.Dictionary`2 contains an element with the specified key; otherwise, false.</returns>
        ///<exception cref="ArgumentNullException">key is null.</exception>
        public bool TryGetValue(StyleProperty key, out object value)
        {
            object v;
            if (_dictionary.TryGetValue(key, out v))
            {
                value = Decode(key, v);
                return true;
            }

            value = null;
            return false;
        }

        ///<summary>
        ///Gets a collection containing the values in the System.Collections.Generic.Dictionary`2.
        ///</summary>
        ///<returns>A System.Collections.Generic.Dictionary`2.ValueCollection containing the values in the System.Collections.Generic.Dictionary`2.</returns>
        public ICollection<object> Values
        {
            get
            {
                // Returns a fresh decoded list, so changes to it do not affect the style.
                return _dictionary.Select(kv => Decode(kv.Key, kv.Value)).ToList();
            }
        }

        ///<summary>
        ///Gets or sets the value associated with the specified key.
        ///</summary>
        ///<param name="key">The key of the value to get or set.</param>
        ///<returns>The value of the key parameter. If key is not found, a get operation throws a System.Collections.Generic.KeyNotFoundException, and a set operation creates a new element with the specified key.</returns>
        ///<exception cref="ArgumentNullException">key is null.</exception>
        ///<exception cref="System.Collections.Generic.KeyNotFoundException">key does not exist in the collection.</exception>
        ///<exception cref="InvalidOperationException">The property is retrieved and key does not exist in the collection.-or-The comparer threw an exception.-or-The source System.Collections.Generic.Dictionary`2 is read-only.</exception>
        public object this[StyleProperty key]
        {
            get
            {
                // Throws KeyNotFoundException for a missing key.
                return Decode(key, _dictionary[key]);
            }
            set
            {
                _dictionary[key] = Encode(key, value);
            }
        }

        ///<summary>
        ///Adds an item to the System.Collections.Generic.ICollection`1.
        ///</summary>
        ///<param name="item">The object to add to the System.Collections.Generic.ICollection`1.</param>
        ///<exception cref="NotSupportedException">The System.Collections.Generic.ICollection`1 is read-only.</exception>
        public void Add(KeyValuePair<StyleProperty, object> item)
        {
            Add(item.Key, item.Value);
        }

        ///<summary>
        ///Removes all items from the System.Collections.Generic.ICollection`1.
        ///</summary>
        ///<exception cref="NotSupportedException">The System.Collections.Generic.ICollection`1 is read-only.</exception>
        public void Clear()
        {
            _dictionary.Clear();
        }

        ///<summary>
        ///Determines whether the System.Collections.Generic.ICollection`1 contains a specific value.
        ///</summary>
        ///<param name="item">The object to locate in the System.Collections.Generic.ICollection`1.</param>
        ///<returns>true if item is found in the System.Collections.Generic.ICollection`1; otherwise, false.</returns>
        public bool Contains(KeyValuePair<StyleProperty, object> item)
        {
            // Compares the encoded form, so this depends on encoded values being equal for equal
            // inputs.
            return _dictionary.Contains(new KeyValuePair<StyleProperty, object>(item.Key, Encode(item.Key, item.Value)));
        }

        ///<summary>
        ///Copies the elements of the System.Collections.Generic.ICollection`1 to an System.Array, starting at a particular System.Array index.
        ///</summary>
        ///<param name="array">The one-dimensional System.Array that is the destination of the elements copied from System.Collections.Generic.ICollection`1. The System.Array must have zero-based indexing.</param>
        ///<param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        ///<exception cref="ArgumentNullException">array is null.</exception>
        ///<exception cref="ArgumentOutOfRangeException">arrayIndex is less than 0.</exception>
        ///<exception cref="ArgumentException">The number of elements in the source System.Collections.Generic.ICollection`1 is greater than the available space from arrayIndex to the end of the destination array.</exception>
        public void CopyTo(KeyValuePair<StyleProperty, object>[] array, int arrayIndex)
        {
            var e = GetEnumerator();
            for (int i = 0; i < Count && e.MoveNext(); ++i)
            {
                array.SetValue(e.Current, arrayIndex + i);
            }
        }

        ///<summary>
        ///Gets the number of elements contained in the System.Collections.Generic.ICollection`1.
        ///</summary>
        ///<returns>The number of elements contained in the System.Collections.Generic.ICollection`1.</returns>
        public int Count
        {
            get
            {
                return _dictionary.Count;
            }
        }

        ///<summary>
        ///Gets a value indicating whether the System.Collections.Generic.ICollection`1 is read-only.
        ///</summary>
        ///<returns>true if the System.Collections.Generic.ICollection`1 is read-only; otherwise, false.</returns>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        ///<summary>
        ///Removes the first occurrence of a specific object from the System.Collections.Generic.ICollection`1.
        ///</summary>
        ///<param name="item">The object to remove from the System.Collections.Generic.ICollection`1.</param>
        ///<returns>true if item was successfully removed from the System.Collections.Generic.ICollection`1; otherwise, false. This method also returns false if item is not found in the original System.Collections.Generic.ICollection`1.</returns>
        ///<exception cref="NotSupportedException">The System.Collections.Generic.ICollection`1 is read-only.</exception>
        public bool Remove(KeyValuePair<StyleProperty, object> item)
        {
            // Removes the pair only when its value matches the stored one, compared as in Contains.
            return Contains(item) && _dictionary.Remove(item.Key);
        }

        ///<summary>
        ///Returns an enumerator that iterates through the collection.
        ///</summary>
        ///<returns>A System.Collections.Generic.IEnumerator`1 that can be used to iterate through the collection.</returns>
        public IEnumerator<KeyValuePair<StyleProperty, object>> GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        } 
        #endregion

        #region Non-generic dictionary impl

        ///<summary>
        ///Copies the elements of the ICollection to an System.Array, starting at a particular System.Array index.
        ///</summary>
        ///<param name="array">The one-dimensional System.Array that is the destination of the elements copied from ICollection. The System.Array must have zero-based indexing.</param>
        ///<param name="index">The zero-based index in array at which copying begins.</param>
        ///<exception cref="ArgumentNullException">array is null</exception>
        ///<exception cref="ArgumentException">array is multidimensional.-or-The number of elements in the source is greater than the available space from index to the end of the destination array.The type of the source cannot be cast automatically to the type of the destination array.</exception>
        public void CopyTo(Array array, int index)
        {
            var e = GetEnumerator();
            for (int i = 0; i < Count && e.MoveNext(); ++i)
            {
                array.SetValue(e.Current, index + i);
            }
        }

        ///<summary>
        ///Gets a value indicating whether access to the ICollection is synchronized (thread safe).
        ///</summary>
        ///<returns>true if access to the ICollection is synchronized (thread safe); otherwise, false.</returns>
        public bool IsSynchronized
        {
            get { return false; }
        }

        ///<summary>
        ///Gets an object that can be used to synchronize access to the ICollection.
        ///</summary>
        ///<returns>An object that can be used to synchronize access to the ICollection.</returns>
        public object SyncRoot
        {
            get { return null; }
        }

        ///<summary>
        ///Adds an element with the provided key and value to the IDictionary object.
        ///</summary>
        ///<param name="key">The Object to use as the key of the element to add.</param>
        ///<param name="value">The Object to use as the value of the element to add.</param>
        ///<exception cref="ArgumentNullException">key is null</exception>
        ///<exception cref="ArgumentException">An element with the same key already exists in the IDictionary object.</exception>
        ///<exception cref="InvalidCastException">The type of key is invalid.-or-The type of value is invalid.</exception>
        ///<exception cref="NotSupportedException">The IDictionary is read-only.-or-The IDictionary has a fixed size.</exception>
        public void Add(object key, object value)
        {
            Add((StyleProperty)key, value);
        }

        ///<summary>
        ///Determines whether the IDictionary object contains an element with the specified key.
        ///</summary>
        ///<param name="key">The key to locate in the IDictionary object.</param>
        ///<returns>true if the IDictionary contains an element with the key; otherwise, false.</returns>
        ///<exception cref="ArgumentNullException">key is null.</exception>
        public bool Contains(object key)
        {
            return ((IDictionary)_dictionary).Contains(key);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            // Builds a decoded snapshot, so the enumerator does not reflect later changes.
            return Enumerate().ToDictionary(kv => kv.Key, kv => kv.Value).GetEnumerator();
        }

        ///<summary>
        ///Gets a value indicating whether the IDictionary object has a fixed size.
        ///</summary>
        ///<returns>true if the IDictionary object has a fixed size; otherwise, false.</returns>
        public bool IsFixedSize
        {
            get { return false; }
        }

        ///<summary>
        ///Gets an object containing the keys of the IDictionary object.
        ///</summary>
        ///<returns>An ICollection object containing the keys of the IDictionary object.</returns>
        ICollection IDictionary.Keys
        {
            get { return _dictionary.Keys; }
        }

        ///<summary>
        ///Removes the element with the specified key from the IDictionary object.
        ///</summary>
        ///<param name="key">The key of the element to remove.</param>
        ///<exception cref="ArgumentNullException">key is null</exception>
        ///<exception cref="NotSupportedException">The IDictionary object is read-only.-or-The IDictionary has a fixed size.</exception>
        public void Remove(object key)
        {
            ((IDictionary)_dictionary).Remove(key);
        }

        ///<summary>
        ///Gets an ICollection object containing the values in the IDictionary object.
        ///</summary>
        ///<returns>An ICollection object containing the values in the IDictionary object.</returns>
        ICollection IDictionary.Values
        {
            get { return _dictionary.Select(kv => Decode(kv.Key, kv.Value)).ToList(); }
        }

        ///<summary>
        ///Gets or sets the element with the specified key.
        ///</summary>
        ///<returns>The element with the specified key.</returns>
        ///<param name="key">The key of the element to get or set.</param>
        ///<exception cref="ArgumentNullException">key is null.</exception>
        ///<exception cref="InvalidCastException">The key cannot be automatically converted to the type of the actual key set being used.</exception>
        ///<exception cref="NotSupportedException">The property is set and the IDictionary object is read-only.-or-The property is set, key does not exist in the collection, and the IDictionary has a fixed size.</exception>
        public object this[object key]
        {
            get
            {
                var k = (StyleProperty)key;
                return Decode(k, _dictionary[k]);
            }
            set
            {
                var k = (StyleProperty)key;
                _dictionary[k] = Encode(k, value);
            }
        }

        #endregion

        /// <summary>
        /// Decodes lazily on each enumeration.
        /// </summary>
        IEnumerable<KeyValuePair<StyleProperty, object>> Enumerate()
        {
            return _dictionary.Select(
                kv => new KeyValuePair<StyleProperty, object>(kv.Key, Decode(kv.Key, kv.Value)));
        }
    }
}
