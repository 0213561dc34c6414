/*
 * Saves, loads and deletes rows, each kept in a table found or created by GetTable under the
 * class's type name and a numeric table Id. A save runs in RunInTransaction and goes through
 * SaveObject: it gives a new row the table's next key, updates the indexes that follow saves,
 * writes the row, saves related objects recursively and writes the row again if their keys
 * changed. A load goes through LoadRow with a LoadContext that keeps each row loaded in that call,
 * so shared and circular references come back as single instances. A delete goes through
 * DeleteRow, which frees the row's region, updates indexes and cascades into OneToMany lists,
 * sharing one set of deleted entries so no row is handled twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This part saves, loads and deletes rows and the object graphs around them.
    /// </summary>
    public partial class NinjaDbPro
    {
        /// <summary>
        /// Saves the object and, cascading, its related objects. A key of 0 inserts.
        /// </summary>
        public T Save<T>(T value) where T : class, new()
        {
            return RunInTransaction(() =>
            {
                // A new SaveContext per call means each object is visited at most once in this
                // call, which also ends reference cycles.
                SaveObject(value, new SaveContext(null));
                return value;
            });
        }

        /// <summary>
        /// Saves only the named "Class.Member" members; a foreign-key member must be named to be followed.
        /// </summary>
        public T SavePartial<T>(T value, List<string> fieldsOrPropertiesToSave) where T : class, new()
        {
            return RunInTransaction(() =>
            {
                // Includes compares against the short type name plus the member name, so entries
                // look like "Order.Lines".
                SaveObject(value, new SaveContext(new HashSet<string>(fieldsOrPropertiesToSave)));
                return value;
            });
        }

        /// <summary>
        /// Saves the list: an item with IsDeleted is deleted and dropped from the list, and an item with a
        /// key and IsDirty false is skipped.
        /// </summary>
        public List<T> Save<T>(List<T> list) where T : class, new()
        {
            return RunInTransaction(() =>
            {
                // One context serves the whole list, so an object reached from two items is saved
                // once.
                SaveContext context = new SaveContext(null);
                // Iterates over a copy because deleted items are removed from the list inside the
                // loop.
                foreach (T item in list.ToList())
                {
                    TableInfo table = GetTable(item.GetType(), true);
                    // FlagOf gives null when there is no bool member IsDeleted, so such an item is
                    // never taken as deleted.
                    if (FlagOf(item, "IsDeleted") == true)
                    {
                        DeleteRow(table, KeyOf(table, item), item, new HashSet<RowEntry>());
                        list.Remove(item);
                    }
                    else if (KeyOf(table, item) == 0 || FlagOf(item, "IsDirty") != false)
                    {
                        SaveObject(item, context);
                    }
                }
                return list;
            });
        }

        /// <summary>
        /// Deletes the row of the object; returns how many rows went.
        /// </summary>
        public int Delete<T>(T row) where T : class, new()
        {
            return RunInTransaction(() =>
            {
                TableInfo table = GetTable(row.GetType(), false);
                // Uses the object's runtime type, so a subclass instance is looked up in its own
                // table; an unknown table deletes nothing.
                return table == null ? 0 : DeleteRow(table, KeyOf(table, row), row, new HashSet<RowEntry>());
            });
        }

        public int Delete<T>(long primaryKey) where T : class, new()
        {
            return Delete<T>(new[] { primaryKey });
        }

        public int Delete<T>(long[] primaryKeys) where T : class, new()
        {
            return RunInTransaction(() =>
            {
                TableInfo table = GetTable(typeof(T), false);
                // One set for all keys, so a repeated key or a child owned by two deleted parents
                // is deleted and counted once.
                HashSet<RowEntry> deleted = new HashSet<RowEntry>();
                return table == null ? 0 : primaryKeys.Sum(o => DeleteRow(table, o, null, deleted));
            });
        }

        /// <summary>
        /// Deletes every row of T; returns how many rows went.
        /// </summary>
        public int Truncate<T>() where T : class, new()
        {
            // RowKeys returns a copied list, so rows can be removed while the keys are walked.
            return Delete<T>(RowKeys(typeof(T)).ToArray());
        }

        public int RowCount<T>() where T : class, new()
        {
            TableInfo table = GetTable(typeof(T), false);
            return table == null ? 0 : table.Rows.Count;
        }

        public long GetNextPrimaryKeyValue<T>() where T : class, new()
        {
            TableInfo table = GetTable(typeof(T), false);
            // The key the next insert would take; it is read without being reserved.
            return table == null ? 1 : table.NextKey;
        }

        /// <summary>
        /// Loads the row with its related objects; null if there is none.
        /// </summary>
        public T Load<T>(long primaryKey) where T : class, new()
        {
            return (T)Load(typeof(T), primaryKey);
        }

        public object Load(Type type, long primaryKey)
        {
            TableInfo table = GetTable(type, false);
            // A full load follows foreign-key members (WithChildren is true).
            return table == null ? null : LoadRow(table, primaryKey, new LoadContext(true, null));
        }

        /// <summary>
        /// Loads only the named "Class.Member" members; a foreign-key member must be named to be followed.
        /// </summary>
        public T LoadPartial<T>(long primaryKey, List<string> propertiesOrFieldsToLoad) where T : class, new()
        {
            TableInfo table = GetTable(typeof(T), false);
            // The key member is set only when named too, for example "Order.Id"; otherwise it
            // keeps its constructor value.
            return table == null ? null : (T)LoadRow(table, primaryKey, new LoadContext(true, new HashSet<string>(propertiesOrFieldsToLoad)));
        }

        /// <summary>
        /// Every row by key, foreign-key members left null.
        /// </summary>
        public List<T> LoadAll<T>() where T : class, new()
        {
            return LoadRows<T>(RowKeys(typeof(T)), false);
        }

        public List<T> LoadAllWithChildren<T>() where T : class, new()
        {
            return LoadRows<T>(RowKeys(typeof(T)), true);
        }

        /// <summary>
        /// A page of rows by key; pages start at 1.
        /// </summary>
        public List<T> LoadPage<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            return LoadRows<T>(Page(RowKeys(typeof(T)), pageNumber, pageSize, ascending), false);
        }

        public List<T> LoadPageWithChildren<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            return LoadRows<T>(Page(RowKeys(typeof(T)), pageNumber, pageSize, ascending), true);
        }

        /// <summary>
        /// LINQ to objects over the table's rows with their related objects.
        /// </summary>
        public ObjectQuery<T> CreateObjectQuery<T>() where T : class, new()
        {
            CheckOpen();
            return new ObjectQuery<T>(this);
        }

        /// <summary>
        /// The persisted member of the type with that name.
        /// </summary>
        internal static MemberAccessor FindMember(Type type, string name)
        {
            MemberAccessor member = MemberAccessor.GetMembers(type).FirstOrDefault(o => o.Name == name);
            if (member == null)
            {
                throw new NinjaDbProException(string.Format("{0} has no persisted member {1}.", type.Name, name));
            }
            return member;
        }

        private static IEnumerable<long> Page(IEnumerable<long> keys, int pageNumber, int pageSize, bool ascending)
        {
            // Page 2 of size 10 skips 10 keys and takes the 11th to 20th; descending reverses the
            // keys first. Skip treats a negative count as 0, so page 0 acts as page 1.
            return (ascending ? keys : keys.Reverse()).Skip((pageNumber - 1) * pageSize).Take(pageSize);
        }

        private IEnumerable<long> RowKeys(Type type)
        {
            TableInfo table = GetTable(type, false);
            // A snapshot of the keys, taken now rather than when enumerated.
            return table == null ? new long[0] : table.Rows.Keys.ToList();
        }

        private List<T> LoadRows<T>(IEnumerable<long> keys, bool withChildren)
        {
            // The table is null only when the keys are empty, since they come from that table.
            TableInfo table = GetTable(typeof(T), false);
            // One context for all rows, so a related object shared by two rows loads once as one
            // instance.
            LoadContext context = new LoadContext(withChildren, null);
            return keys.Select(o => (T)LoadRow(table, o, context)).ToList();
        }

        /// <summary>
        /// The table of the type, created by the first save. A class without a key cannot be saved.
        /// </summary>
        private TableInfo GetTable(Type type, bool create)
        {
            CheckOpen();
            TableInfo table;
            // A table read from the schema may not be bound to its type yet; it is bound on first
            // use.
            if (_tables.TryGetValue(Serializer.TypeName(type), out table))
            {
                if (table.Type == null)
                {
                    Bind(table, type);
                }
            }
            else if (create)
            {
                // A new table's Id is one past the largest in use, or 1 when there is none: Ids 1,
                // 2 and 5 give 6.
                table = new TableInfo { Id = _tablesById.Count == 0 ? 1 : _tablesById.Keys.Max() + 1, ClassName = Serializer.TypeName(type) };
                Bind(table, type);
            }
            else
            {
                return null;
            }
            // Checked before registration, so a class without a key leaves no table behind;
            // lookups with create false pass this check.
            if (create && table.KeyMember == null)
            {
                throw new NinjaDbProException(string.Format("{0} cannot be saved: it needs a public int or long property Id, ID or {0}Id with a getter and a setter.", type.Name));
            }
            if (!_tables.ContainsKey(table.ClassName))
            {
                _tables[table.ClassName] = table;
                _tablesById[table.Id] = table;
                // Marks the schema for writing since a table was added.
                _schemaDirty = true;
            }
            return table;
        }

        private static long KeyOf(TableInfo table, object row)
        {
            // Convert.ToInt64 accepts an int or long key member.
            return Convert.ToInt64(table.KeyMember.GetValue(row));
        }

        /// <summary>
        /// Writes the object's row first, then its related objects, then the row again if their keys
        /// changed. Each object is saved once per call.
        /// </summary>
        private void SaveObject(object row, SaveContext context)
        {
            // Visited compares by reference, so two distinct but equal objects are each saved.
            if (row == null || !context.Visited.Add(row))
            {
                return;
            }
            TableInfo table = GetTable(row.GetType(), true);
            long key = KeyOf(table, row);
            if (key < 0)
            {
                throw new NinjaDbProException("Primary key should be positive or zero.");
            }
            RowEntry entry = null;
            // A nonzero key must already have a row; a caller cannot insert under a chosen key. On
            // insert the entry stays null.
            if (key > 0 && !table.Rows.TryGetValue(key, out entry))
            {
                throw new NinjaDbProException(string.Format("Cannot find record of type {0} with primary key {1}.", table.Type.Name, key));
            }
            // A partial save skips the Required check, since unnamed members keep their stored
            // values.
            if (context.Partial == null)
            {
                CheckRequired(table, row);
            }
            // BeforeSave runs before a key is given, so on insert it sees key 0.
            foreach (ITrigger trigger in Triggers)
            {
                trigger.BeforeSave(row);
            }
            if (key == 0)
            {
                // With NextKey at 7 the row gets key 7 and NextKey becomes 8; ChangeType fits the
                // long into an int key member.
                key = table.NextKey++;
                _keysDirty = true;
                table.KeyMember.SetValue(row, Convert.ChangeType(key, table.KeyMember.MemberType));
                // The journaled action sets the object's key back to 0.
                Journal(() => table.KeyMember.SetValue(row, Convert.ChangeType(0, table.KeyMember.MemberType)));
            }
            if (context.Partial == null)
            {
                // CreateDate is set only on insert, UpdateDate on every full save; partial saves
                // change neither.
                SetMember(row, "CreateDate", entry == null);
                SetMember(row, "UpdateDate", true);
            }
            SetIndexes(table, key, row);
            // Only a partial update reads the stored fields, so members it does not name keep
            // their stored values.
            Dictionary<string, object> stored = context.Partial != null && entry != null ? ReadFields(table, entry) : null;
            // Taken before related objects are saved: unsaved ones have key 0 and RowValue leaves
            // them out of this first write.
            string relatedKeys = RelatedKeys(table, row, context);
            entry = WriteRow(table, key, entry, BuildRow(table, row, context, stored));
            // In a partial save only the named foreign-key members are followed.
            foreach (TableMember member in table.Members.Where(o => o.ForeignKey != null && Includes(context.Partial, table, o.Accessor.Name)))
            {
                foreach (object related in Related(member, row))
                {
                    SaveObject(related, context);
                }
            }
            // Example: an Order with a new Line first stores an empty key list; once the Line gets
            // key 3 the text changes to "3" and the row is written again with [3].
            if (RelatedKeys(table, row, context) != relatedKeys)
            {
                WriteRow(table, key, entry, BuildRow(table, row, context, stored));
            }
            // Cleared only after the row and its related objects are written.
            MemberAccessor dirty = FlagMember(row, "IsDirty");
            if (dirty != null)
            {
                dirty.SetValue(row, false);
            }
            foreach (ITrigger trigger in Triggers)
            {
                trigger.AfterSave(row);
            }
        }

        /// <summary>
        /// Fails with a constraint message on a [Required] member that is null or its type's default.
        /// </summary>
        private static void CheckRequired(TableInfo table, object row)
        {
            foreach (TableMember member in table.Members.Where(o => o.Required))
            {
                object value = member.Accessor.GetValue(row);
                // Value types fail at their default, so an int 0 or a false bool counts as missing
                // just like a null.
                if (value == null || (value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType()))))
                {
                    throw new NinjaDbProException(string.Format("The Required constraint failed on {0}.{1}: it is null or its type's default value.", table.Type.Name, member.Accessor.Name));
                }
            }
        }

        /// <summary>
        /// Sets a DateTime or DateTime? member of that name to now, when told to.
        /// </summary>
        private static void SetMember(object row, string name, bool set)
        {
            // Only a DateTime or DateTime? member with that name is set, to local time.
            MemberAccessor member = MemberAccessor.GetMembers(row.GetType()).FirstOrDefault(o => o.Name == name && (o.MemberType == typeof(DateTime) || o.MemberType == typeof(DateTime?)));
            if (set && member != null)
            {
                member.SetValue(row, DateTime.Now);
            }
        }

        private static bool? FlagOf(object row, string name)
        {
            MemberAccessor member = FlagMember(row, name);
            return member == null ? (bool?)null : (bool)member.GetValue(row);
        }

        /// <summary>
        /// The bool member of the row with that name, or null.
        /// </summary>
        private static MemberAccessor FlagMember(object row, string name)
        {
            return MemberAccessor.GetMembers(row.GetType()).FirstOrDefault(o => o.Name == name && o.MemberType == typeof(bool));
        }

        private static bool Includes(HashSet<string> partial, TableInfo table, string member)
        {
            // A null set means a full save or load, where every member is included.
            return partial == null || partial.Contains(table.Type.Name + "." + member);
        }

        private static IEnumerable<object> Related(TableMember member, object row)
        {
            object value = member.Accessor.GetValue(row);
            if (value == null)
            {
                return new object[0];
            }
            // A list member yields its non-null items, a single member its one object.
            return member.IsList ? ((IEnumerable)value).Cast<object>().Where(o => o != null) : new[] { value };
        }

        /// <summary>
        /// What the row holds for a member: its value, or the key(s) of the related objects that have one.
        /// </summary>
        private object RowValue(TableMember member, object row)
        {
            if (member.ForeignKey == null)
            {
                return member.Accessor.GetValue(row);
            }
            // GetTable with create true, so a related type without a key fails here; objects not
            // yet saved (key 0) are left out.
            List<long> keys = Related(member, row).Select(o => KeyOf(GetTable(o.GetType(), true), o)).Where(o => o > 0).ToList();
            if (member.IsList)
            {
                // A null list stays null, while an empty or fully unsaved list is stored as an
                // empty key list.
                return member.Accessor.GetValue(row) == null ? null : keys;
            }
            return keys.Count == 0 ? (object)null : keys[0];
        }

        private string RelatedKeys(TableInfo table, object row, SaveContext context)
        {
            // Foreign-key members with keys 4 and [3, 5] give "4|3,5"; any change in the related
            // keys changes this text.
            return string.Join("|", table.Members.Where(o => o.ForeignKey != null && Includes(context.Partial, table, o.Accessor.Name))
                .Select(o => RowValue(o, row)).Select(o => o is List<long> ? string.Join(",", (List<long>)o) : Convert.ToString(o)));
        }

        /// <summary>
        /// The row's bytes: the included members from the object, the others as stored.
        /// </summary>
        private byte[] BuildRow(TableInfo table, object row, SaveContext context, Dictionary<string, object> stored)
        {
            // A member that is neither included nor stored is left out of the bytes, as for
            // unnamed members in a partial insert.
            List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();
            foreach (TableMember member in table.Members)
            {
                string name = member.Accessor.Name;
                object value;
                if (Includes(context.Partial, table, name))
                {
                    fields.Add(new KeyValuePair<string, object>(name, RowValue(member, row)));
                }
                else if (stored != null && stored.TryGetValue(name, out value))
                {
                    fields.Add(new KeyValuePair<string, object>(name, value));
                }
            }
            return _serializer.SerializeFields(fields);
        }

        /// <summary>
        /// Writes a row under the key, inserting it when it has no entry.
        /// </summary>
        private RowEntry WriteRow(TableInfo table, long key, RowEntry entry, byte[] row)
        {
            byte[] record = EncodeRecord(row);
            DropCache(table.Id, key);
            if (entry != null)
            {
                Store(table, entry, record, false);
                return entry;
            }
            // A new entry joins the table's rows before Store, and the journaled action takes it
            // out again.
            entry = new RowEntry { TableId = table.Id, Key = key };
            table.Rows[key] = entry;
            Journal(() => table.Rows.Remove(key));
            Store(table, entry, record, true);
            return entry;
        }

        private Dictionary<string, object> ReadFields(TableInfo table, RowEntry entry)
        {
            // Each field name is resolved to its member's stored type; a name with no current
            // member gets null.
            return _serializer.DeserializeFields(ReadRow(table, entry), name =>
            {
                TableMember member = table.Members.FirstOrDefault(o => o.Accessor.Name == name);
                return member == null ? null : member.StoredType;
            });
        }

        /// <summary>
        /// Deletes a row and the OneToMany lists it owns; returns 1 if the row was there.
        /// </summary>
        private int DeleteRow(TableInfo table, long key, object row, HashSet<RowEntry> deleted)
        {
            RowEntry entry;
            // A missing key or an entry already in the set gives 0, which stops a cascade from
            // coming back to a row.
            if (!table.Rows.TryGetValue(key, out entry) || !deleted.Add(entry))
            {
                return 0;
            }
            if (Triggers.Count > 0)
            {
                // A row is loaded, without children, only when triggers exist, so they get an
                // object even for deletes by key.
                row = row ?? LoadRow(table, key, new LoadContext(false, null));
            }
            foreach (ITrigger trigger in Triggers)
            {
                trigger.BeforeDelete(row);
            }
            // Only OneToMany list members own their children; other related rows are left in
            // place.
            List<TableMember> owned = table.Members.Where(o => o.IsList && o.ForeignKey != null && o.ForeignKey.Relationship == Relationship.OneToMany).ToList();
            // The child keys are read before the entry is removed and its region freed.
            Dictionary<string, object> fields = owned.Count > 0 ? ReadFields(table, entry) : null;
            table.Rows.Remove(key);
            entry.Deleted = true;
            Journal(() =>
            {
                table.Rows[key] = entry;
                entry.Deleted = false;
            });
            // The region is freed now outside an explicit transaction, or when it was allocated in
            // this one; otherwise it is queued until commit, leaving the bytes in place for the
            // journaled restore of the entry.
            if (!_transaction.IsExplicit || _transaction.Allocated.Contains(entry.Offset))
            {
                FreeRegion(entry.Offset, entry.Capacity);
            }
            else
            {
                _transaction.FreeAtCommit.Add(new KeyValuePair<long, long>(entry.Offset, entry.Capacity));
            }
            Touch(table, entry);
            DropCache(table.Id, key);
            // Only indexes that are not Manual lose the key.
            RemoveFromIndexes(table, key);
            foreach (TableMember member in owned)
            {
                object keys;
                TableInfo children = GetTable(member.RelatedType, false);
                // The child table may be unknown and the stored list absent or null; then there is
                // nothing to cascade.
                if (children != null && fields.TryGetValue(member.Accessor.Name, out keys) && keys != null)
                {
                    foreach (long child in (List<long>)keys)
                    {
                        // Children are deleted with the same set and no object, so their own
                        // OneToMany lists cascade as well.
                        DeleteRow(children, child, null, deleted);
                    }
                }
            }
            foreach (ITrigger trigger in Triggers)
            {
                trigger.AfterDelete(row);
            }
            // Cascaded children are not added to this count.
            return 1;
        }

        /// <summary>
        /// Loads a row once per call: a row met again, as through a Parent back reference, is the same
        /// instance. Related objects are loaded only with children.
        /// </summary>
        private object LoadRow(TableInfo table, long key, LoadContext context)
        {
            (int, long) id = (table.Id, key);
            object row;
            RowEntry entry;
            // A row met again in this call, as through a back reference, returns the same
            // instance.
            if (context.Loaded.TryGetValue(id, out row))
            {
                return row;
            }
            // A table with no bound type or a missing key loads as null.
            if (table.Type == null || !table.Rows.TryGetValue(key, out entry))
            {
                return null;
            }
            Dictionary<string, object> fields = ReadFields(table, entry);
            // The true argument allows a non-public parameterless constructor.
            row = Activator.CreateInstance(table.Type, true);
            // Registered before its members are filled, so a back reference reached below gets
            // this same instance.
            context.Loaded[id] = row;
            if (Includes(context.Partial, table, table.KeyMember.Name))
            {
                table.KeyMember.SetValue(row, Convert.ChangeType(key, table.KeyMember.MemberType));
            }
            foreach (TableMember member in table.Members)
            {
                object value;
                // A member that is not included, or has no stored field, keeps the value the
                // constructor gave it.
                if (!Includes(context.Partial, table, member.Accessor.Name) || !fields.TryGetValue(member.Accessor.Name, out value))
                {
                    continue;
                }
                if (member.ForeignKey == null)
                {
                    member.Accessor.SetValue(row, value);
                }
                else if (context.WithChildren && value != null)
                {
                    member.Accessor.SetValue(row, LoadRelated(member, value, context));
                }
            }
            return row;
        }

        private object LoadRelated(TableMember member, object keys, LoadContext context)
        {
            TableInfo related = GetTable(member.RelatedType, false);
            if (!member.IsList)
            {
                // A single reference is stored as one boxed long key.
                return related == null ? null : LoadRow(related, (long)keys, context);
            }
            // An interface member such as IList gets a List of the related type; a concrete member
            // type is created as declared.
            Type listType = member.Accessor.MemberType.IsInterface ? typeof(List<>).MakeGenericType(member.RelatedType) : member.Accessor.MemberType;
            IList list = (IList)Activator.CreateInstance(listType);
            foreach (long key in (List<long>)keys)
            {
                // Related rows that no longer exist are skipped, so the list shrinks instead of
                // holding nulls.
                object item = related == null ? null : LoadRow(related, key, context);
                if (item != null)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// The objects of one save call, and the members a partial save names.
        /// </summary>
        private sealed class SaveContext
        {
            public SaveContext(HashSet<string> partial)
            {
                Partial = partial;
            }

            /// <summary>
            /// Reference equality, so an object counts as visited only when the very same instance
            /// is met again.
            /// </summary>
            public readonly HashSet<object> Visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            public readonly HashSet<string> Partial;
        }

        /// <summary>
        /// The rows of one load call, whether related objects are loaded, and the members a partial
        /// load names.
        /// </summary>
        private sealed class LoadContext
        {
            public LoadContext(bool withChildren, HashSet<string> partial)
            {
                WithChildren = withChildren;
                Partial = partial;
            }

            public readonly bool WithChildren;
            public readonly HashSet<string> Partial;
            /// <summary>
            /// Keyed by table Id and primary key, so equal keys in different tables do not collide.
            /// </summary>
            public readonly Dictionary<(int, long), object> Loaded = new Dictionary<(int, long), object>();
        }
    }
}
