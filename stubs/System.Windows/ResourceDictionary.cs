// Stand-in for Silverlight: an element's resources by key.
using System.Collections.Generic;

namespace System.Windows
{
    public class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>
        /// As in Silverlight, a missing key gives null.
        /// </summary>
        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }
}
