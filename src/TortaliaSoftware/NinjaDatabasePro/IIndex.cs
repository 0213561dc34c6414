using System;
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// What every index implements. The database fills it with Set and Remove as rows are built,
    /// saved and deleted.
    /// </summary>
    public interface IIndex
    {
        string IndexName { get; }

        IndexStyle IndexStyle { get; }

        /// <summary>
        /// The class whose rows the index holds.
        /// </summary>
        Type TableType { get; }

        /// <summary>
        /// Empties the index.
        /// </summary>
        void Clear();

        /// <summary>
        /// Sets the value of a row. A Unique index refuses a value another row holds.
        /// </summary>
        void Set(long primaryKey, object row);

        /// <summary>
        /// Drops a row from the index.
        /// </summary>
        void Remove(long primaryKey);
    }

    /// <summary>
    /// An index whose rows can be listed in index order.
    /// </summary>
    internal interface IOrderedIndex
    {
        /// <summary>
        /// The keys of the indexed rows in index order, ties by key.
        /// </summary>
        List<long> OrderedKeys();
    }
}
