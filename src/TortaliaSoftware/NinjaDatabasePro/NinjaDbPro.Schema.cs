/*
 * Keeps table metadata, row encoding, a row cache, whole-file backups and per-table XML transfer
 * for the embedded database. ReadSchemaFile reads the schema file, which holds a flag byte and
 * then the serialized "Classes" list, encrypted when the flag is 1. LoadTables turns that list
 * into TableInfo objects bound by reflection to their classes, and WriteSchema serializes the
 * tables back into the file. Rows go through EncodeRecord on the way into the data file and
 * through ReadRow, CacheRow and DecodeRecord on the way out, so the cache holds decoded rows keyed
 * by table id and key. Backups need a closed database, while XML export and import need an open
 * one, and import runs inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using TortaliaSoftware.NinjaDatabasePro.Constraint;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This part holds the schema, row formats, the row cache, backups and XML export.
    /// </summary>
    public partial class NinjaDbPro
    {
        /// <summary>
        /// Decoded row bytes with the UTC time they were cached, keyed by table id and row key.
        /// </summary>
        private readonly Dictionary<(int, long), KeyValuePair<byte[], DateTime>> _cache = new Dictionary<(int, long), KeyValuePair<byte[], DateTime>>();
        /// <summary>
        /// Insertion order for eviction. Ids stay queued after DropCache removes their entry, so
        /// dequeuing such an id later finds nothing to drop.
        /// </summary>
        private readonly Queue<(int, long)> _cacheOrder = new Queue<(int, long)>();
        /// <summary>
        /// Sum of the lengths of the cached rows. CacheRow and DropCache keep it current, and
        /// ClearCache resets it.
        /// </summary>
        private long _cacheSize;

        /// <summary>
        /// The most bytes of rows the cache keeps; 0 keeps nothing.
        /// </summary>
        public long MaxCacheSize { get; set; }

        /// <summary>
        /// How long a cached row is served.
        /// </summary>
        public TimeSpan CacheExpirationTime { get; set; }

        /// <summary>
        /// The tables written, with their persisted fields.
        /// </summary>
        public List<Table> LoadSchema()
        {
            CheckOpen();
            // Tables come out in id order. A table that was not bound to a class at load gets its
            // type resolved from its class name here.
            return _tables.Values.OrderBy(o => o.Id).Select(o => new Table { TableType = o.Type ?? Serializer.ResolveType(o.ClassName), Fields = o.Fields }).ToList();
        }

        /// <summary>
        /// Reads the schema file, open or closed.
        /// </summary>
        public List<SchemaClass> ExportSchema()
        {
            // Uses only the storage, not the open streams, so it works whether or not the database
            // is open.
            return ReadSchemaFile();
        }

        /// <summary>
        /// Writes the schema file from the list, encrypted with the current SchemaEncryptionPassword.
        /// </summary>
        public void SaveSchema(List<SchemaClass> schemaClasses)
        {
            // While the database is open, the next WriteSchema rewrites this file from the
            // in-memory tables and replaces what was saved here.
            WriteSchemaFile(schemaClasses);
        }

        /// <summary>
        /// Copies each of the data, index and schema files to a sibling file named with ".backup"
        /// and the number. For example, backup 3 of database "Shop" writes Shop.data.backup3.
        /// </summary>
        public void Backup(int backupNumber)
        {
            CheckClosed("Close the database before doing a backup.");
            // CheckClosed throws while the data stream is set, so files are copied only when no
            // stream holds them.
            CopyFiles(backupNumber, true);
        }

        /// <summary>
        /// Copies each backup file over its database file. A database file with no backup is left
        /// as it is, so restoring a partial backup mixes old and current files.
        /// </summary>
        public void Restore(int backupNumber)
        {
            CheckClosed("Close the database before doing a restore.");
            CopyFiles(backupNumber, false);
        }

        public void DeleteBackup(int backupNumber)
        {
            CheckClosed("Close the database before deleting a backup.");
            // Each of the three database files has its own backup file, and each is deleted in
            // turn.
            for (int i = 0; i < FileExtensions.Length; i++)
            {
                _storage.DeleteFile(FilePath(i) + ".backup" + backupNumber);
            }
        }

        /// <summary>
        /// Every row of T as XML whose root element is named after the type; each row carries its key.
        /// </summary>
        public string ExportTableToXml<T>() where T : class, new()
        {
            CheckOpen();
            // EncodeLocalName escapes characters that an XML name cannot hold, so any type name
            // forms a valid element name.
            XElement root = new XElement(XmlConvert.EncodeLocalName(typeof(T).Name));
            TableInfo table = GetTable(typeof(T), false);
            // When no table is found, the result is just the empty root element, such as <Ninja
            // />.
            if (table != null)
            {
                // Rows is sorted by key, so rows come out in ascending key order.
                foreach (RowEntry entry in table.Rows.Values)
                {
                    // The Base64 text is the decoded row, so the XML carries neither compression
                    // nor encryption. The row is read through the cache like any other read.
                    root.Add(new XElement("Row", new XAttribute("Key", entry.Key), Convert.ToBase64String(ReadRow(table, entry))));
                }
            }
            return root.ToString();
        }

        /// <summary>
        /// Writes each row of the XML under the key it carries, replacing a row with that key.
        /// </summary>
        public void ImportTableFromXml<T>(string xmlString) where T : class, new()
        {
            // Runs as one transaction, so if any row fails, the rollback undoes the rows already
            // written.
            RunInTransaction(() =>
            {
                TableInfo table = GetTable(typeof(T), true);
                foreach (XElement row in XElement.Parse(xmlString).Elements("Row"))
                {
                    long key = (long)row.Attribute("Key");
                    RowEntry entry;
                    // For a key the table lacks, entry stays null and is passed to WriteRow that
                    // way.
                    table.Rows.TryGetValue(key, out entry);
                    WriteRow(table, key, entry, Convert.FromBase64String(row.Value));
                    // Keeps later inserts from reusing an imported key. Importing key 41 into a
                    // table whose next key is 10 raises the next key to 42.
                    table.NextKey = Math.Max(table.NextKey, key + 1);
                }
                // The raised next key is persisted only when the schema is written with keys, as
                // at Flush or close, because commit writes held rows without keys.
                _keysDirty = true;
                // Indexes other than manual ones are marked unbuilt because their rows changed
                // beneath them.
                foreach (IndexHolder holder in table.Indexes.Where(o => o.Index.IndexStyle != IndexStyle.Manual))
                {
                    holder.Built = false;
                }
                // RunInTransaction needs a result, so a value is returned and then ignored.
                return 0;
            });
        }

        private void CheckClosed(string message)
        {
            // IsDatabaseOpen is true while the data stream is set.
            if (IsDatabaseOpen)
            {
                throw new NinjaDbProException(message);
            }
        }

        private void CopyFiles(int backupNumber, bool toBackup)
        {
            for (int i = 0; i < FileExtensions.Length; i++)
            {
                // The backup name is the database file path plus the suffix, so each backup sits
                // beside its file.
                string backup = FilePath(i) + ".backup" + backupNumber;
                // toBackup picks the direction: from the database file to the backup, or from the
                // backup to the database file.
                string source = toBackup ? FilePath(i) : backup;
                // A missing source is skipped instead of failing. For example, a database without
                // a schema file still backs up its other two files.
                if (_storage.FileExists(source))
                {
                    _storage.CopyFile(source, toBackup ? backup : FilePath(i));
                }
            }
        }

        /// <summary>
        /// Builds the tables of an opened database from the schema file's classes.
        /// </summary>
        private void LoadTables(List<SchemaClass> classes)
        {
            // Each open starts with fresh maps. ReadIndex then adds the rows and may add tables
            // that only the index knows.
            _tables = new Dictionary<string, TableInfo>();
            _tablesById = new Dictionary<int, TableInfo>();
            foreach (SchemaClass schemaClass in classes)
            {
                // Keys start at 1 even when the schema stores 0. ReadIndex later raises NextKey
                // past the highest key it finds.
                TableInfo table = new TableInfo
                {
                    Id = schemaClass.TableId,
                    ClassName = schemaClass.ClassName,
                    NextKey = Math.Max(1, schemaClass.NextPrimaryKey),
                    Fields = schemaClass.Fields ?? new List<Field>(),
                    IndexDefinitions = schemaClass.Indexes ?? new List<IndexDefinition>()
                };
                // A repeated class name leaves the last table under that name here, while both
                // tables stay in _tablesById.
                _tables[table.ClassName] = table;
                _tablesById[table.Id] = table;
                // A class that cannot be resolved leaves the table unbound and without indexes,
                // but its rows still load.
                Type type = Serializer.ResolveType(table.ClassName);
                if (type != null)
                {
                    Bind(table, type);
                    foreach (IndexDefinition definition in table.IndexDefinitions)
                    {
                        table.Indexes.Add(new IndexHolder { Index = CreateIndex(type, definition), Definition = definition });
                    }
                }
            }
            // State that was just read matches the file, so nothing needs writing until something
            // changes.
            _schemaDirty = false;
            _keysDirty = false;
        }

        private List<SchemaClass> ReadSchemaFile()
        {
            byte[] content = new byte[0];
            // FilePath(2) is the ".schema" file.
            if (_storage.FileExists(FilePath(2)))
            {
                using (Stream stream = _storage.OpenFile(FilePath(2)))
                {
                    content = new byte[stream.Length];
                    stream.ReadExactly(content, 0, content.Length);
                }
            }
            // A missing or empty file reads as a database with no tables.
            if (content.Length == 0)
            {
                return new List<SchemaClass>();
            }
            // Byte 0 is the flag written by WriteSchemaFile. A value of 1 means encrypted with
            // SchemaEncryptionPassword and no salt.
            byte[] payload = content.Skip(1).ToArray();
            if (content[0] == 1)
            {
                if (string.IsNullOrEmpty(SchemaEncryptionPassword))
                {
                    throw new NinjaDbProException("The schema is encrypted: set SchemaEncryptionPassword.");
                }
                payload = Decrypt(payload, SchemaEncryptionPassword, null, "The schema cannot be decrypted with the current SchemaEncryptionPassword.");
            }
            object classes;
            // The type resolver answers only for the "Classes" field, and a file without that
            // field yields an empty list.
            _serializer.DeserializeFields(payload, o => o == "Classes" ? typeof(List<SchemaClass>) : null).TryGetValue("Classes", out classes);
            return (List<SchemaClass>)classes ?? new List<SchemaClass>();
        }

        private void WriteSchema()
        {
            // Each table's next key is saved, so keys keep growing across opens.
            WriteSchemaFile(_tables.Values.OrderBy(o => o.Id).Select(o => new SchemaClass
            {
                TableId = o.Id,
                ClassName = o.ClassName,
                NextPrimaryKey = o.NextKey,
                Fields = o.Fields,
                Indexes = o.IndexDefinitions
            }).ToList());
            _schemaDirty = false;
            _keysDirty = false;
        }

        private void WriteSchemaFile(List<SchemaClass> classes)
        {
            byte[] payload = _serializer.SerializeFields(new[] { new KeyValuePair<string, object>("Classes", classes) });
            byte flag = 0;
            if (!string.IsNullOrEmpty(SchemaEncryptionPassword))
            {
                payload = Encryptor.Encrypt(payload, SchemaEncryptionPassword, null, EncryptionBlockSize, EncryptionKeySize);
                flag = 1;
            }
            using (Stream stream = _storage.OpenFile(FilePath(2)))
            {
                // Truncates first, so a shorter schema leaves no bytes of the old one behind.
                stream.SetLength(0);
                stream.WriteByte(flag);
                stream.Write(payload, 0, payload.Length);
            }
        }

        /// <summary>
        /// A record: the format byte, then the row, deflated and/or encrypted as the format says.
        /// </summary>
        private byte[] EncodeRecord(byte[] row)
        {
            EncodingFormat format = DataFormat;
            byte[] payload = row;
            if (format == EncodingFormat.CompressText || format == EncodingFormat.CompressEncrypted)
            {
                using (MemoryStream output = new MemoryStream())
                {
                    // leaveOpen keeps output readable after the deflate stream is disposed.
                    // Disposing that stream flushes its last block, so ToArray must come after the
                    // inner using.
                    using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
                    {
                        deflate.Write(payload, 0, payload.Length);
                    }
                    payload = output.ToArray();
                }
            }
            // Deflating happens before encrypting, because encrypted bytes barely compress.
            if (format == EncodingFormat.Encrypted || format == EncodingFormat.CompressEncrypted)
            {
                if (string.IsNullOrEmpty(EncryptionPassword))
                {
                    throw new NinjaDbProException("Set EncryptionPassword before saving encrypted rows.");
                }
                payload = Encryptor.Encrypt(payload, EncryptionPassword, EncryptionSalt, EncryptionBlockSize, EncryptionKeySize);
            }
            // For example, a 10-byte payload gives an 11-byte record whose byte 0 is the format.
            byte[] record = new byte[payload.Length + 1];
            record[0] = (byte)format;
            payload.CopyTo(record, 1);
            return record;
        }

        /// <summary>
        /// The row of a record, read in the format the record was written in.
        /// </summary>
        private byte[] DecodeRecord(byte[] record)
        {
            // Uses the record's own format byte rather than DataFormat, so rows written under an
            // earlier setting still read.
            EncodingFormat format = (EncodingFormat)record[0];
            byte[] payload = record.Skip(1).ToArray();
            // Reverses EncodeRecord by decrypting first and then inflating.
            if (format == EncodingFormat.Encrypted || format == EncodingFormat.CompressEncrypted)
            {
                payload = Decrypt(payload, EncryptionPassword, EncryptionSalt, "The row cannot be decrypted with the current EncryptionPassword.");
            }
            if (format == EncodingFormat.CompressText || format == EncodingFormat.CompressEncrypted)
            {
                using (MemoryStream output = new MemoryStream())
                {
                    using (DeflateStream deflate = new DeflateStream(new MemoryStream(payload), CompressionMode.Decompress))
                    {
                        deflate.CopyTo(output);
                    }
                    payload = output.ToArray();
                }
            }
            return payload;
        }

        private byte[] Decrypt(byte[] payload, string password, string salt, string message)
        {
            try
            {
                return Encryptor.Decrypt(payload, password, salt, EncryptionBlockSize, EncryptionKeySize);
            }
            catch (Exception ex)
            {
                // Any failure of the encryptor, such as a wrong password, becomes this exception
                // with the original kept as the inner exception.
                throw new NinjaDbProException(message, ex);
            }
        }

        /// <summary>
        /// The row of an entry, through the cache.
        /// </summary>
        private byte[] ReadRow(TableInfo table, RowEntry entry)
        {
            // The cache stores decoded rows, so a hit skips both the file read and the decoding.
            return CacheRow(table.Id, entry.Key, () => DecodeRecord(ReadBytes(entry.Offset, entry.Length)));
        }

        /// <summary>
        /// Serves a row from the cache while it has not expired, else reads it and keeps it within
        /// MaxCacheSize, dropping the oldest rows first.
        /// </summary>
        private byte[] CacheRow(int tableId, long key, Func<byte[]> read)
        {
            (int, long) id = (tableId, key);
            KeyValuePair<byte[], DateTime> cached;
            if (_cache.TryGetValue(id, out cached))
            {
                // Age counts from when the row was cached, and a hit does not renew it, so the row
                // is read again once CacheExpirationTime passes.
                if (DateTime.UtcNow - cached.Value < CacheExpirationTime)
                {
                    return cached.Key;
                }
                DropCache(tableId, key);
            }
            byte[] row = read();
            // A row larger than MaxCacheSize is returned without being cached and evicts nothing.
            if (row.Length <= MaxCacheSize)
            {
                // For example, with MaxCacheSize 100 and 80 bytes cached, a 30-byte row evicts the
                // oldest entries until at most 70 bytes remain.
                while (_cacheSize + row.Length > MaxCacheSize)
                {
                    (int, long) oldest = _cacheOrder.Dequeue();
                    DropCache(oldest.Item1, oldest.Item2);
                }
                _cache[id] = new KeyValuePair<byte[], DateTime>(row, DateTime.UtcNow);
                _cacheOrder.Enqueue(id);
                _cacheSize += row.Length;
            }
            return row;
        }

        private void DropCache(int tableId, long key)
        {
            (int, long) id = (tableId, key);
            KeyValuePair<byte[], DateTime> cached;
            if (_cache.TryGetValue(id, out cached))
            {
                // Subtracting the stored length keeps _cacheSize equal to the sum of the cached
                // rows.
                _cacheSize -= cached.Key.Length;
                _cache.Remove(id);
            }
        }

        private void ClearCache()
        {
            _cache.Clear();
            _cacheOrder.Clear();
            _cacheSize = 0;
        }

        /// <summary>
        /// Joins a table to its class: the key member and the persisted members.
        /// </summary>
        private static void Bind(TableInfo table, Type type)
        {
            List<MemberAccessor> members = MemberAccessor.GetMembers(type);
            table.Type = type;
            // The key member is the first int or long member named Id, ID, or the type name plus
            // "Id", such as NinjaId on class Ninja. If none matches, KeyMember is null.
            table.KeyMember = members.FirstOrDefault(o => (o.Name == "Id" || o.Name == "ID" || o.Name == type.Name + "Id") && (o.MemberType == typeof(int) || o.MemberType == typeof(long)));
            // Every member except the key is persisted as a TableMember.
            table.Members = members.Where(o => o != table.KeyMember).Select(o => new TableMember(o)).ToList();
            // Fields already listed in the schema are kept. Only a null list is filled, with every
            // member including the key and its assembly-qualified type name.
            if (table.Fields == null)
            {
                table.Fields = members.Select(o => new Field { Name = o.Name, FieldTypeName = o.MemberType.AssemblyQualifiedName }).ToList();
            }
        }

        /// <summary>
        /// A table: its class, next key, rows, and index definitions and contents.
        /// </summary>
        private sealed class TableInfo
        {
            /// <summary>
            /// Table id stored in each index row and used as the key of _tablesById.
            /// </summary>
            public int Id;
            public string ClassName;
            public Type Type;
            public long NextKey = 1;
            public List<Field> Fields;
            public List<IndexDefinition> IndexDefinitions = new List<IndexDefinition>();
            public readonly List<IndexHolder> Indexes = new List<IndexHolder>();
            /// <summary>
            /// Sorted by key, so exports and scans run in key order.
            /// </summary>
            public readonly SortedDictionary<long, RowEntry> Rows = new SortedDictionary<long, RowEntry>();
            public MemberAccessor KeyMember;
            public List<TableMember> Members;
        }

        /// <summary>
        /// A persisted member other than the key, with its relationship and constraint.
        /// </summary>
        private sealed class TableMember
        {
            public TableMember(MemberAccessor accessor)
            {
                Accessor = accessor;
                ForeignKey = (ForeignKeyAttribute)Attribute.GetCustomAttribute(accessor.Member, typeof(ForeignKeyAttribute));
                Required = Attribute.IsDefined(accessor.Member, typeof(RequiredAttribute));
                // For example, List<Ninja> implements IEnumerable<Ninja>, which gives IsList true
                // and RelatedType Ninja. String is excluded even though it is IEnumerable<char>. A
                // member typed IEnumerable<T> itself is checked directly, because GetInterfaces on
                // an interface type does not return that interface.
                Type list = accessor.MemberType == typeof(string) ? null : (accessor.MemberType.IsGenericType && accessor.MemberType.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? accessor.MemberType : accessor.MemberType.GetInterfaces().FirstOrDefault(o => o.IsGenericType && o.GetGenericTypeDefinition() == typeof(IEnumerable<>)));
                IsList = list != null;
                RelatedType = IsList ? list.GetGenericArguments()[0] : accessor.MemberType;
            }

            public readonly MemberAccessor Accessor;
            public readonly ForeignKeyAttribute ForeignKey;
            public readonly bool Required;
            public readonly bool IsList;
            public readonly Type RelatedType;

            /// <summary>
            /// The type the row holds: the member's own, or the key(s) of a foreign-key member.
            /// </summary>
            public Type StoredType
            {
                // A foreign-key list stores its keys as List<long>, and a single reference stores
                // a long? so that no related row can be stored as null.
                get { return ForeignKey == null ? Accessor.MemberType : (IsList ? typeof(List<long>) : typeof(long?)); }
            }
        }
    }
}
