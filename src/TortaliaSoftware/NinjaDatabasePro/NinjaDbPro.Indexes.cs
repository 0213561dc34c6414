using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This part holds the indexes: their definitions in the schema, their contents built from the rows
    /// in memory, index queries and searches.
    /// </summary>
    public partial class NinjaDbPro
    {
        /// <summary>
        /// Changes whenever lazily loaded values are dropped, so index records load their row again.
        /// </summary>
        internal int LazyGeneration { get; private set; }

        public void AddIndex<T, TIndex>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
        {
            AddIndex(typeof(T), new IndexDefinition { Name = indexName, Kind = "Single", Style = indexStyle, Properties = new List<string> { propertyName }, IndexTypeName = typeof(TIndex).AssemblyQualifiedName });
        }

        public void AddCompositeIndex<T>(string indexName, List<string> properties, IndexStyle indexStyle) where T : class, new()
        {
            AddIndex(typeof(T), new IndexDefinition { Name = indexName, Kind = "Composite", Style = indexStyle, Properties = properties });
        }

        /// <summary>
        /// Indexes the text of a string member for SearchPhrase, SearchAllKeywords, SearchAnyKeywords
        /// and SearchByRegex.
        /// </summary>
        public void AddFullTextIndex<T>(string indexName, string propertyName) where T : class, new()
        {
            AddIndex(typeof(T), new IndexDefinition { Name = indexName, Kind = "FullText", Style = IndexStyle.Dynamic, Properties = new List<string> { propertyName } });
        }

        /// <summary>
        /// Adds a caller's index, held while the database is open.
        /// </summary>
        public void AddIndex<T, TIndex>(BaseSingleIndex<T, TIndex> singleIndex) where T : class, new()
        {
            AddIndex(typeof(T), singleIndex, null);
        }

        /// <summary>
        /// Adds a caller's composite index, held while the database is open.
        /// </summary>
        public void AddCompositeIndex<T>(BaseCompositeIndex<T> compositeIndex) where T : class, new()
        {
            AddIndex(typeof(T), compositeIndex, null);
        }

        public void RemoveIndex<T>(string indexName)
        {
            TableInfo table = GetTable(typeof(T), false);
            IndexHolder holder = FindIndex(table, indexName);
            if (holder != null)
            {
                table.Indexes.Remove(holder);
                if (table.IndexDefinitions.Remove(holder.Definition))
                {
                    WriteIndexDefinitions();
                }
            }
        }

        /// <summary>
        /// Builds every index of T again from the rows.
        /// </summary>
        public void ReIndex<T>() where T : class, new()
        {
            TableInfo table = GetTable(typeof(T), false);
            if (table != null)
            {
                table.Indexes.ForEach(o => Build(table, o));
            }
        }

        public bool IndexExists<T>(string indexName) where T : class, new()
        {
            return IndexExists(typeof(T), indexName);
        }

        public bool IndexExists(Type type, string indexName)
        {
            return FindIndex(GetTable(type, false), indexName) != null;
        }

        /// <summary>
        /// The index of T with that name, or null.
        /// </summary>
        public IIndex GetIndex<T>(string indexName) where T : class, new()
        {
            IndexHolder holder = FindIndex(GetTable(typeof(T), false), indexName);
            return holder == null ? null : holder.Index;
        }

        /// <summary>
        /// Every row of the index, in index order.
        /// </summary>
        public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName) where T : class, new()
        {
            return Single<T, TIndex>(indexName).Entries().Select(o => new SingleIndexRecord<T, TIndex>(this, o.Value, o.Key)).ToList();
        }

        /// <summary>
        /// The rows of the index holding the value, in key order.
        /// </summary>
        public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName, TIndex valueToFind) where T : class, new()
        {
            return CreateIndexQuery<T, TIndex>(indexName).Where(o => EqualityComparer<TIndex>.Default.Equals(o.Index, valueToFind)).ToList();
        }

        public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName) where T : class, new()
        {
            return Composite<T>(indexName).Entries().Select(o => new CompositeIndexRecord<T>(this, o.Value, o.Key)).ToList();
        }

        /// <summary>
        /// The rows of the composite index holding the values, in key order.
        /// </summary>
        public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName, List<object> valuesToFind) where T : class, new()
        {
            BaseCompositeIndex<T> index = Composite<T>(indexName);
            string lookupKey = ObjectArrayStringSerializer.Serialize(valuesToFind);
            return index.Entries().Where(o => index.Matches(o.Key, lookupKey)).Select(o => new CompositeIndexRecord<T>(this, o.Value, o.Key)).ToList();
        }

        /// <summary>
        /// Drops every value the index records have loaded.
        /// </summary>
        public void ClearLazyLoadedValues()
        {
            LazyGeneration++;
        }

        /// <summary>
        /// The rows whose indexed text holds the phrase.
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchPhrase<T>(string indexName, string phrase, bool ignoreCase) where T : class, new()
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return Search<T>(indexName, o => o.IndexOf(phrase, comparison) >= 0);
        }

        /// <summary>
        /// The rows whose indexed text holds every word of the keywords.
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            return Search<T>(indexName, o => Words(keywords).All(Words(o, ignoreCase).Contains));
        }

        /// <summary>
        /// The rows whose indexed text holds any word of the keywords.
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            return Search<T>(indexName, o => Words(keywords).Any(Words(o, ignoreCase).Contains));
        }

        /// <summary>
        /// The rows whose indexed text the regex matches.
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchByRegex<T>(string indexName, Regex searchRegex) where T : class, new()
        {
            return Search<T>(indexName, searchRegex.IsMatch);
        }

        /// <summary>
        /// Every row in index order, foreign-key members left null.
        /// </summary>
        public List<T> LoadAllByIndex<T>(string indexName, bool ascending) where T : class, new()
        {
            return LoadPageByIndex<T>(indexName, 1, int.MaxValue, ascending);
        }

        /// <summary>
        /// A page of rows in index order; pages start at 1.
        /// </summary>
        public List<T> LoadPageByIndex<T>(string indexName, int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            List<long> keys = ((IOrderedIndex)BuiltIndex(typeof(T), indexName).Index).OrderedKeys();
            return LoadRows<T>(Page(keys, pageNumber, pageSize, ascending), false);
        }

        private void AddIndex(Type type, IndexDefinition definition)
        {
            AddIndex(type, CreateIndex(type, definition), definition);
        }

        private void AddIndex(Type type, IIndex index, IndexDefinition definition)
        {
            TableInfo table = GetTable(type, true);
            IndexHolder old = FindIndex(table, index.IndexName);
            if (old != null)
            {
                table.Indexes.Remove(old);
                table.IndexDefinitions.Remove(old.Definition);
            }
            IndexHolder holder = new IndexHolder { Index = index, Definition = definition };
            Build(table, holder);
            table.Indexes.Add(holder);
            if (definition != null || (old != null && old.Definition != null))
            {
                if (definition != null)
                {
                    table.IndexDefinitions.Add(definition);
                }
                WriteIndexDefinitions();
            }
        }

        private void WriteIndexDefinitions()
        {
            _schemaDirty = true;
            if (!_bulk)
            {
                WriteSchema();
            }
        }

        /// <summary>
        /// The built-in index an index definition stands for.
        /// </summary>
        private static IIndex CreateIndex(Type type, IndexDefinition definition)
        {
            if (definition.Kind == "Composite")
            {
                return (IIndex)Activator.CreateInstance(typeof(PropertyCompositeIndex<>).MakeGenericType(type), definition.Name, definition.Properties, definition.Style);
            }
            if (definition.Kind == "FullText")
            {
                return (IIndex)Activator.CreateInstance(typeof(FullTextIndex<>).MakeGenericType(type), definition.Name, definition.Properties[0]);
            }
            Type indexType = typeof(PropertyIndex<,>).MakeGenericType(type, Type.GetType(definition.IndexTypeName));
            return (IIndex)Activator.CreateInstance(indexType, definition.Name, definition.Properties[0], definition.Style);
        }

        private static IndexHolder FindIndex(TableInfo table, string indexName)
        {
            return table == null ? null : table.Indexes.FirstOrDefault(o => o.Index.IndexName == indexName);
        }

        /// <summary>
        /// The index with that name, built from the rows if it is not yet.
        /// </summary>
        private IndexHolder BuiltIndex(Type type, string indexName)
        {
            TableInfo table = GetTable(type, false);
            IndexHolder holder = FindIndex(table, indexName);
            if (holder == null)
            {
                throw new NinjaDbProException(string.Format("{0} has no index named {1}.", type.Name, indexName));
            }
            if (!holder.Built)
            {
                Build(table, holder);
            }
            return holder;
        }

        private BaseSingleIndex<T, TIndex> Single<T, TIndex>(string indexName) where T : class, new()
        {
            BaseSingleIndex<T, TIndex> index = BuiltIndex(typeof(T), indexName).Index as BaseSingleIndex<T, TIndex>;
            if (index == null)
            {
                throw new NinjaDbProException(string.Format("The index {0} does not hold {1} values.", indexName, typeof(TIndex).Name));
            }
            return index;
        }

        private BaseCompositeIndex<T> Composite<T>(string indexName) where T : class, new()
        {
            BaseCompositeIndex<T> index = BuiltIndex(typeof(T), indexName).Index as BaseCompositeIndex<T>;
            if (index == null)
            {
                throw new NinjaDbProException(string.Format("The index {0} is not a composite index.", indexName));
            }
            return index;
        }

        private List<SingleIndexRecord<T, string>> Search<T>(string indexName, Func<string, bool> match) where T : class, new()
        {
            return CreateIndexQuery<T, string>(indexName).Where(o => o.Index != null && match(o.Index)).ToList();
        }

        private static HashSet<string> Words(string text, bool ignoreCase = false)
        {
            return new HashSet<string>(Regex.Split(text, @"\W+").Where(o => o.Length > 0), ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        /// <summary>
        /// Fills an index from the rows of its table.
        /// </summary>
        private void Build(TableInfo table, IndexHolder holder)
        {
            holder.Index.Clear();
            LoadContext context = new LoadContext(false, null);
            foreach (long key in table.Rows.Keys)
            {
                holder.Index.Set(key, LoadRow(table, key, context));
            }
            holder.Built = true;
        }

        /// <summary>
        /// Sets a saved row's values in the indexes that follow every save.
        /// </summary>
        private void SetIndexes(TableInfo table, long key, object row)
        {
            foreach (IndexHolder holder in table.Indexes.Where(o => o.Index.IndexStyle != IndexStyle.Manual))
            {
                if (!holder.Built)
                {
                    Build(table, holder);
                }
                holder.Index.Set(key, row);
            }
            _transaction.Tables.Add(table);
        }

        private static void RemoveFromIndexes(TableInfo table, long key)
        {
            foreach (IndexHolder holder in table.Indexes.Where(o => o.Index.IndexStyle != IndexStyle.Manual))
            {
                holder.Index.Remove(key);
            }
        }

        /// <summary>
        /// An index of a table, its schema definition (null for a caller's index) and whether its
        /// contents are built.
        /// </summary>
        private sealed class IndexHolder
        {
            public IIndex Index;
            public IndexDefinition Definition;
            public bool Built;
        }
    }
}
