using System;
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A table of the schema: the class it stores and its persisted fields.
    /// </summary>
    public class Table
    {
        public Type TableType { get; set; }

        public List<Field> Fields { get; set; }
    }

    /// <summary>
    /// A persisted field of a table.
    /// </summary>
    public class Field
    {
        public string Name { get; set; }

        /// <summary>
        /// The field's type name as the schema file keeps it.
        /// </summary>
        public string FieldTypeName { get; set; }

        /// <summary>
        /// The field's type, or null when it cannot be resolved.
        /// </summary>
        public Type FieldType
        {
            get { return FieldTypeName == null ? null : Type.GetType(FieldTypeName); }
        }
    }
}
