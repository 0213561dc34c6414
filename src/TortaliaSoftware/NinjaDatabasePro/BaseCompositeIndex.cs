using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An index on several values of each row. Subclass it and add an instance with AddCompositeIndex
    /// to index any values computed from a row.
    /// </summary>
    public abstract class BaseCompositeIndex<T> : IIndex, IOrderedIndex where T : class, new()
    {
        private readonly Dictionary<long, List<object>> _values = new Dictionary<long, List<object>>();
        private readonly Dictionary<long, string> _lookupKeys = new Dictionary<long, string>();

        protected BaseCompositeIndex(string indexName, IndexStyle indexStyle)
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
        /// The values the row is indexed under, in the index's order.
        /// </summary>
        public abstract List<object> GetIndexValues(T row);

        public void Clear()
        {
            _values.Clear();
            _lookupKeys.Clear();
        }

        public void Set(long primaryKey, object row)
        {
            List<object> values = GetIndexValues((T)row);
            string lookupKey = ObjectArrayStringSerializer.Serialize(values);
            if (IndexStyle == IndexStyle.Unique && _lookupKeys.Any(o => o.Key != primaryKey && o.Value == lookupKey))
            {
                throw new NinjaDbProException(string.Format("The unique index {0} already holds these values.", IndexName));
            }
            _values[primaryKey] = values;
            _lookupKeys[primaryKey] = lookupKey;
        }

        public void Remove(long primaryKey)
        {
            _values.Remove(primaryKey);
            _lookupKeys.Remove(primaryKey);
        }

        List<long> IOrderedIndex.OrderedKeys()
        {
            return Entries().Select(o => o.Key).ToList();
        }

        /// <summary>
        /// The indexed keys and values in index order (value by value), ties by key.
        /// </summary>
        internal List<KeyValuePair<long, List<object>>> Entries()
        {
            List<KeyValuePair<long, List<object>>> entries = _values.ToList();
            entries.Sort((a, b) =>
            {
                for (int i = 0; i < Math.Min(a.Value.Count, b.Value.Count); i++)
                {
                    int result = Comparer<object>.Default.Compare(a.Value[i], b.Value[i]);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                return a.Value.Count != b.Value.Count ? a.Value.Count.CompareTo(b.Value.Count) : a.Key.CompareTo(b.Key);
            });
            return entries;
        }

        /// <summary>
        /// True if the row's values serialize to the lookup key.
        /// </summary>
        internal bool Matches(long primaryKey, string lookupKey)
        {
            return _lookupKeys[primaryKey] == lookupKey;
        }
    }

    /// <summary>
    /// The built-in composite index on members of the row.
    /// </summary>
    internal class PropertyCompositeIndex<T> : BaseCompositeIndex<T> where T : class, new()
    {
        private readonly List<MemberAccessor> _members;

        public PropertyCompositeIndex(string indexName, List<string> properties, IndexStyle indexStyle)
            : base(indexName, indexStyle)
        {
            _members = properties.Select(o => NinjaDbPro.FindMember(typeof(T), o)).ToList();
        }

        public override List<object> GetIndexValues(T row)
        {
            return _members.Select(o => o.GetValue(row)).ToList();
        }
    }
}
