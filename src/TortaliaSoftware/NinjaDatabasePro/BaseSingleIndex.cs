using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An index on one value of each row. Subclass it and add an instance with AddIndex to index any
    /// value computed from a row.
    /// </summary>
    public abstract class BaseSingleIndex<T, TIndex> : IIndex, IOrderedIndex where T : class, new()
    {
        private readonly Dictionary<long, TIndex> _values = new Dictionary<long, TIndex>();

        protected BaseSingleIndex(string indexName, IndexStyle indexStyle)
        {
            IndexName = indexName;
            IndexStyle = indexStyle;
        }

        public string IndexName { get; private set; }

        public IndexStyle IndexStyle { get; private set; }

        public Type TableType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// The value the row is indexed under.
        /// </summary>
        public abstract TIndex GetIndexValue(T row);

        public void Clear()
        {
            _values.Clear();
        }

        public void Set(long primaryKey, object row)
        {
            TIndex value = GetIndexValue((T)row);
            if (IndexStyle == IndexStyle.Unique && _values.Any(o => o.Key != primaryKey && EqualityComparer<TIndex>.Default.Equals(o.Value, value)))
            {
                throw new NinjaDbProException(string.Format("The unique index {0} already holds the value {1}.", IndexName, value));
            }
            _values[primaryKey] = value;
        }

        public void Remove(long primaryKey)
        {
            _values.Remove(primaryKey);
        }

        List<long> IOrderedIndex.OrderedKeys()
        {
            return Entries().Select(o => o.Key).ToList();
        }

        /// <summary>
        /// The indexed keys and values in index order, ties by key.
        /// </summary>
        internal List<KeyValuePair<long, TIndex>> Entries()
        {
            return _values.OrderBy(o => o.Value).ThenBy(o => o.Key).ToList();
        }
    }

    /// <summary>
    /// The built-in index on a member of the row.
    /// </summary>
    internal class PropertyIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class, new()
    {
        private readonly MemberAccessor _member;

        public PropertyIndex(string indexName, string propertyName, IndexStyle indexStyle)
            : base(indexName, indexStyle)
        {
            _member = NinjaDbPro.FindMember(typeof(T), propertyName);
        }

        public override TIndex GetIndexValue(T row)
        {
            return (TIndex)_member.GetValue(row);
        }
    }

    /// <summary>
    /// The built-in full-text index: the text of a string member, searched by phrase, keywords or regex.
    /// </summary>
    internal class FullTextIndex<T> : PropertyIndex<T, string> where T : class, new()
    {
        public FullTextIndex(string indexName, string propertyName)
            : base(indexName, propertyName, IndexStyle.Dynamic)
        {
        }
    }
}
