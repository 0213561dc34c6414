using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A row found through a single index: its value, its key and the row, loaded on first read.
    /// </summary>
    public class SingleIndexRecord<T, TIndex> where T : class, new()
    {
        private readonly NinjaDbPro _database;
        private T _value;
        private int _generation = -1;

        internal SingleIndexRecord(NinjaDbPro database, TIndex index, long primaryKey)
        {
            _database = database;
            Index = index;
            PrimaryKey = primaryKey;
        }

        public TIndex Index { get; private set; }

        public long PrimaryKey { get; private set; }

        /// <summary>
        /// The row, loaded on first read and kept until ClearLazyLoadedValues.
        /// </summary>
        public T LazyValue
        {
            get
            {
                if (_generation != _database.LazyGeneration)
                {
                    _value = _database.Load<T>(PrimaryKey);
                    _generation = _database.LazyGeneration;
                }
                return _value;
            }
        }
    }

    /// <summary>
    /// A row found through a composite index: its values, its key and the row, loaded on first read.
    /// </summary>
    public class CompositeIndexRecord<T> where T : class, new()
    {
        private readonly SingleIndexRecord<T, List<object>> _record;

        internal CompositeIndexRecord(NinjaDbPro database, List<object> index, long primaryKey)
        {
            _record = new SingleIndexRecord<T, List<object>>(database, index, primaryKey);
        }

        public List<object> Index
        {
            get { return _record.Index; }
        }

        public long PrimaryKey
        {
            get { return _record.PrimaryKey; }
        }

        /// <summary>
        /// The row, loaded on first read and kept until ClearLazyLoadedValues.
        /// </summary>
        public T LazyValue
        {
            get { return _record.LazyValue; }
        }
    }
}
