using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// One table as the schema file keeps it: its id, class, next key, fields and index definitions.
    /// </summary>
    public class SchemaClass
    {
        public int TableId { get; set; }

        /// <summary>
        /// The class's assembly-qualified name without version, culture and key.
        /// </summary>
        public string ClassName { get; set; }

        public long NextPrimaryKey { get; set; }

        public List<Field> Fields { get; set; }

        public List<IndexDefinition> Indexes { get; set; }
    }

    /// <summary>
    /// An index as the schema file keeps it. Its contents are built from the rows when needed.
    /// </summary>
    public class IndexDefinition
    {
        public string Name { get; set; }

        /// <summary>
        /// Single, Composite or FullText.
        /// </summary>
        public string Kind { get; set; }

        public IndexStyle Style { get; set; }

        public List<string> Properties { get; set; }

        /// <summary>
        /// The type name of a single index's values.
        /// </summary>
        public string IndexTypeName { get; set; }
    }
}
