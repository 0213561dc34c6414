using System;
using System.Collections.Generic;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Turns a list of boxed values into text and back, keeping each element's runtime type and value.
    /// Equal lists give equal text, so the text serves as a composite index lookup key.
    /// </summary>
    public static class ObjectArrayStringSerializer
    {
        private static readonly Serializer _serializer = new Serializer();

        /// <summary>
        /// Serializes the values (Base64 of the tagged binary form); a null list gives null.
        /// </summary>
        public static string Serialize(List<object> values)
        {
            return values == null ? null : Convert.ToBase64String(_serializer.SerializeValues(values));
        }

        /// <summary>
        /// Reads text written by Serialize back into a list of values; null gives null.
        /// </summary>
        public static List<object> Deserialize(string value)
        {
            return value == null ? null : _serializer.DeserializeValues(Convert.FromBase64String(value));
        }
    }
}
