using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An embedded object database kept in three files (data, index, schema) named after the database.
    /// This part holds the database's life, its files, the slots of the data file and transactions.
    /// </summary>
    public partial class NinjaDbPro : IDisposable
    {
        private const string NotOpenMessage = "You should open database before performing this operation.";
        private const int DataHeaderSize = 8;
        private const int IndexHeaderSize = 22;
        private const int IndexRowSize = 29;
        private static readonly string[] FileExtensions = { ".data", ".index", ".schema" };

        private readonly Serializer _serializer = new Serializer();
        private IStorage _storage = new FileDatabase();
        private Stream _dataStream;
        private Stream _indexStream;
        private bool _disposed;
        private Dictionary<string, TableInfo> _tables;
        private Dictionary<int, TableInfo> _tablesById;
        private readonly SortedList<long, long> _gaps = new SortedList<long, long>();
        private Transaction _transaction;
        private int _indexRowWidth;
        private long _indexRowCount;
        private bool _bulk;
        private bool _schemaDirty;
        private bool _keysDirty;
        private readonly List<RowEntry> _heldEntries = new List<RowEntry>();

        public NinjaDbPro(string databaseDirectory, string databaseName)
        {
            DatabaseDirectory = databaseDirectory;
            DatabaseName = databaseName;
            Triggers = new List<ITrigger>();
            Encryptor = new AesEncryption();
            EncryptionBlockSize = 128;
            EncryptionKeySize = 256;
            IndexPadding = -1;
            CacheExpirationTime = TimeSpan.FromMinutes(1);
        }

        public string DatabaseDirectory { get; private set; }

        public string DatabaseName { get; private set; }

        public decimal DatabaseAssemblyVersion
        {
            get { return 1.0M; }
        }

        public decimal DatabaseFileVersion
        {
            get { return 1.0M; }
        }

        public string UserName { get; set; }

        public string LicenseKey { get; set; }

        /// <summary>
        /// The format new rows are written in. Each row keeps the format it was written in.
        /// </summary>
        public EncodingFormat DataFormat { get; set; }

        public string EncryptionPassword { get; set; }

        public string EncryptionSalt { get; set; }

        /// <summary>
        /// When set, the schema file is encrypted with it.
        /// </summary>
        public string SchemaEncryptionPassword { get; set; }

        /// <summary>
        /// Encrypts and decrypts rows and the schema; AES by default.
        /// </summary>
        public IEncryption Encryptor { get; set; }

        public int EncryptionBlockSize { get; set; }

        public int EncryptionKeySize { get; set; }

        /// <summary>
        /// NUL bytes after each index row of a new index file; -1 lets the library pick.
        /// </summary>
        public int IndexPadding { get; set; }

        public List<ITrigger> Triggers { get; private set; }

        public IStorage Storage
        {
            get { return _storage; }
            set
            {
                if (IsDatabaseOpen)
                {
                    throw new NinjaDbProException("Cannot set the storage while the database is open.");
                }
                _storage = value;
            }
        }

        public bool IsDatabaseOpen
        {
            get { return _dataStream != null; }
        }

        public bool IsTransactionOpen
        {
            get { return _transaction != null && _transaction.IsExplicit; }
        }

        public long DataFileSize
        {
            get
            {
                CheckOpen();
                return _dataStream.Length;
            }
        }

        public long IndexFileSize
        {
            get
            {
                CheckOpen();
                return _indexStream.Length;
            }
        }

        public long SchemaFileSize
        {
            get
            {
                if (!_storage.FileExists(FilePath(2)))
                {
                    return 0;
                }
                using (Stream stream = _storage.OpenFile(FilePath(2)))
                {
                    return stream.Length;
                }
            }
        }

        public long TotalFileSize
        {
            get { return DataFileSize + IndexFileSize + SchemaFileSize; }
        }

        /// <summary>
        /// Opens the database, creating its files when missing.
        /// </summary>
        public void OpenDatabase()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            if (IsDatabaseOpen)
            {
                throw new NinjaDbProException("The database is already open.");
            }
            bool newSchema = !_storage.FileExists(FilePath(2));
            LoadTables(ReadSchemaFile());
            _dataStream = _storage.OpenFile(FilePath(0));
            _indexStream = _storage.OpenFile(FilePath(1));
            if (_dataStream.Length < DataHeaderSize)
            {
                _dataStream.SetLength(0);
                _dataStream.Write(new byte[] { (byte)'N', (byte)'D', (byte)'B', (byte)'D', 1, 0, 0, 0 }, 0, DataHeaderSize);
            }
            if (_indexStream.Length < IndexHeaderSize)
            {
                _indexRowWidth = IndexRowSize + Math.Max(0, IndexPadding);
                byte[] header = new byte[IndexHeaderSize];
                header[0] = (byte)'N';
                header[1] = (byte)'D';
                header[2] = (byte)'B';
                header[3] = (byte)'I';
                header[4] = 1;
                BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(6), _indexRowWidth);
                BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(10), _indexRowWidth - IndexRowSize);
                _indexStream.SetLength(0);
                _indexStream.Write(header, 0, IndexHeaderSize);
            }
            ReadIndex();
            RecalculateGaps();
            if (newSchema)
            {
                WriteSchema();
            }
        }

        /// <summary>
        /// Closes the database; an open transaction is rolled back.
        /// </summary>
        public void CloseDatabase()
        {
            CheckOpen();
            if (_transaction != null)
            {
                Rollback();
            }
            WriteHeld(true);
            _bulk = false;
            _dataStream.Dispose();
            _indexStream.Dispose();
            _dataStream = null;
            _indexStream = null;
            _tables = null;
            _tablesById = null;
            _gaps.Clear();
            ClearCache();
        }

        public void Dispose()
        {
            if (IsDatabaseOpen)
            {
                CloseDatabase();
            }
            _disposed = true;
        }

        public bool DoesDatabaseExist()
        {
            return _storage.FileExists(FilePath(0));
        }

        /// <summary>
        /// Deletes the database's files. Backups stay.
        /// </summary>
        public void DeleteEntireDatabase()
        {
            if (IsDatabaseOpen)
            {
                throw new NinjaDbProException("Close the database before deleting it.");
            }
            for (int i = 0; i < FileExtensions.Length; i++)
            {
                _storage.DeleteFile(FilePath(i));
            }
        }

        /// <summary>
        /// Writes whatever is held in memory and flushes the files.
        /// </summary>
        public void Flush()
        {
            CheckOpen();
            WriteHeld(true);
            _dataStream.Flush();
            _indexStream.Flush();
        }

        /// <summary>
        /// Opens the database if closed, then keeps index and schema changes in memory until
        /// CommitBulkOperation.
        /// </summary>
        public void BeginBulkOperation()
        {
            if (!IsDatabaseOpen)
            {
                OpenDatabase();
            }
            _bulk = true;
        }

        /// <summary>
        /// Writes the held index and schema changes, flushes and closes.
        /// </summary>
        public void CommitBulkOperation()
        {
            CheckOpen();
            _bulk = false;
            CloseDatabase();
        }

        /// <summary>
        /// Drops the held index and schema changes and closes.
        /// </summary>
        public void RollbackBulkOperation()
        {
            CheckOpen();
            _bulk = false;
            _heldEntries.Clear();
            _schemaDirty = false;
            _keysDirty = false;
            CloseDatabase();
        }

        public void BeginTransaction()
        {
            CheckOpen();
            if (IsTransactionOpen)
            {
                throw new NinjaDbProException("Transaction already open.");
            }
            _transaction = new Transaction { IsExplicit = true };
        }

        public void CommitTransaction()
        {
            CheckTransaction();
            Commit();
        }

        public void RollbackTransaction()
        {
            CheckTransaction();
            Rollback();
        }

        /// <summary>
        /// Finds the free gaps of the data file again from the index.
        /// </summary>
        public void ReCalculateUnusedSpace()
        {
            CheckOpen();
            RecalculateGaps();
        }

        /// <summary>
        /// Rewrites the data file with the live rows in insert order and no gaps, drops deleted index
        /// rows, and returns the bytes reclaimed.
        /// </summary>
        public long Pack()
        {
            CheckOpen();
            if (_transaction != null)
            {
                throw new NinjaDbProException("Cannot pack with an open transaction.");
            }
            long before = _dataStream.Length;
            List<RowEntry> live = _tablesById.Values.SelectMany(o => o.Rows.Values)
                .OrderBy(o => o.Position < 0 ? long.MaxValue : o.Position).ThenBy(o => o.Key).ToList();
            List<byte[]> records = live.Select(o => ReadBytes(o.Offset, o.Length)).ToList();
            _dataStream.SetLength(DataHeaderSize);
            _dataStream.Position = DataHeaderSize;
            _indexStream.SetLength(IndexHeaderSize);
            _indexRowCount = 0;
            _heldEntries.Clear();
            for (int i = 0; i < live.Count; i++)
            {
                live[i].Offset = _dataStream.Position;
                live[i].Capacity = live[i].Length;
                _dataStream.Write(records[i], 0, records[i].Length);
                live[i].Position = -1;
                WriteIndexRow(live[i]);
            }
            _gaps.Clear();
            _keysDirty = true;
            WriteHeld(true);
            return before - _dataStream.Length;
        }

        private string FilePath(int file)
        {
            return Path.Combine(DatabaseDirectory, DatabaseName + FileExtensions[file]);
        }

        private void CheckOpen()
        {
            if (!IsDatabaseOpen)
            {
                throw new NinjaDbProException(NotOpenMessage);
            }
        }

        private void CheckTransaction()
        {
            CheckOpen();
            if (!IsTransactionOpen)
            {
                throw new NinjaDbProException("No open transaction.");
            }
        }

        /// <summary>
        /// Reads the index file: every live row goes to its table, and each table's next key is past
        /// its highest key.
        /// </summary>
        private void ReadIndex()
        {
            byte[] content = new byte[_indexStream.Length];
            _indexStream.Position = 0;
            _indexStream.ReadExactly(content, 0, content.Length);
            _indexRowWidth = BinaryPrimitives.ReadInt32LittleEndian(content.AsSpan(6));
            _indexRowCount = (content.Length - IndexHeaderSize) / _indexRowWidth;
            for (long position = 0; position < _indexRowCount; position++)
            {
                ReadOnlySpan<byte> row = content.AsSpan((int)(IndexHeaderSize + position * _indexRowWidth));
                if (row[28] != 0)
                {
                    continue;
                }
                RowEntry entry = new RowEntry
                {
                    TableId = BinaryPrimitives.ReadInt32LittleEndian(row),
                    Key = BinaryPrimitives.ReadInt64LittleEndian(row.Slice(4)),
                    Offset = BinaryPrimitives.ReadInt64LittleEndian(row.Slice(12)),
                    Length = BinaryPrimitives.ReadInt32LittleEndian(row.Slice(20)),
                    Capacity = BinaryPrimitives.ReadInt32LittleEndian(row.Slice(24)),
                    Position = position
                };
                TableInfo table;
                if (!_tablesById.TryGetValue(entry.TableId, out table))
                {
                    table = new TableInfo { Id = entry.TableId };
                    _tablesById[table.Id] = table;
                }
                table.Rows[entry.Key] = entry;
                table.NextKey = Math.Max(table.NextKey, entry.Key + 1);
            }
        }

        /// <summary>
        /// Writes a row of the index file in place, or appends it when new.
        /// </summary>
        private void WriteIndexRow(RowEntry entry)
        {
            if (entry.Position < 0)
            {
                if (entry.Deleted)
                {
                    return;
                }
                entry.Position = _indexRowCount++;
            }
            byte[] row = new byte[_indexRowWidth];
            BinaryPrimitives.WriteInt32LittleEndian(row, entry.TableId);
            BinaryPrimitives.WriteInt64LittleEndian(row.AsSpan(4), entry.Key);
            BinaryPrimitives.WriteInt64LittleEndian(row.AsSpan(12), entry.Offset);
            BinaryPrimitives.WriteInt32LittleEndian(row.AsSpan(20), entry.Length);
            BinaryPrimitives.WriteInt32LittleEndian(row.AsSpan(24), entry.Capacity);
            row[28] = entry.Deleted ? (byte)1 : (byte)0;
            _indexStream.Position = IndexHeaderSize + entry.Position * _indexRowWidth;
            _indexStream.Write(row, 0, row.Length);
        }

        /// <summary>
        /// Writes the held index rows, and the schema when a table or index changed (or, with keys,
        /// when a next key changed).
        /// </summary>
        private void WriteHeld(bool withKeys)
        {
            foreach (RowEntry entry in _heldEntries)
            {
                WriteIndexRow(entry);
            }
            _heldEntries.Clear();
            if (_schemaDirty || (withKeys && _keysDirty))
            {
                WriteSchema();
            }
        }

        private byte[] ReadBytes(long offset, int length)
        {
            byte[] bytes = new byte[length];
            _dataStream.Position = offset;
            _dataStream.ReadExactly(bytes, 0, length);
            return bytes;
        }

        /// <summary>
        /// Writes a record. Outside an explicit transaction the bytes it covers are kept so that a
        /// failed call can put them back.
        /// </summary>
        private void WriteRecord(long offset, byte[] record)
        {
            if (!_transaction.IsExplicit && offset < _dataStream.Length)
            {
                byte[] old = ReadBytes(offset, (int)Math.Min(record.Length, _dataStream.Length - offset));
                Journal(() =>
                {
                    _dataStream.Position = offset;
                    _dataStream.Write(old, 0, old.Length);
                });
            }
            _dataStream.Position = offset;
            _dataStream.Write(record, 0, record.Length);
        }

        /// <summary>
        /// Every gap of the data file that no row's slot covers, nor a slot a transaction still holds.
        /// </summary>
        private void RecalculateGaps()
        {
            IEnumerable<KeyValuePair<long, long>> slots = _tablesById.Values.SelectMany(o => o.Rows.Values)
                .Select(o => new KeyValuePair<long, long>(o.Offset, o.Capacity));
            if (_transaction != null)
            {
                slots = slots.Concat(_transaction.FreeAtCommit);
            }
            _gaps.Clear();
            long position = DataHeaderSize;
            foreach (KeyValuePair<long, long> slot in slots.OrderBy(o => o.Key))
            {
                if (slot.Key > position)
                {
                    _gaps.Add(position, slot.Key - position);
                }
                position = Math.Max(position, slot.Key + slot.Value);
            }
            if (_dataStream.Length > position)
            {
                _gaps.Add(position, _dataStream.Length - position);
            }
        }

        /// <summary>
        /// Places a record: in its own slot when it fits and the slot may be overwritten, else in the
        /// smallest gap that holds it, else at the end of the file.
        /// </summary>
        private void Store(TableInfo table, RowEntry entry, byte[] record, bool isNew)
        {
            bool ownSlotFree = !isNew && (!_transaction.IsExplicit || _transaction.Allocated.Contains(entry.Offset));
            long oldOffset = entry.Offset;
            int oldLength = entry.Length;
            int oldCapacity = entry.Capacity;
            if (!isNew)
            {
                Journal(() =>
                {
                    entry.Offset = oldOffset;
                    entry.Length = oldLength;
                    entry.Capacity = oldCapacity;
                });
            }
            if (ownSlotFree && record.Length <= oldCapacity)
            {
                entry.Length = record.Length;
            }
            else
            {
                if (ownSlotFree)
                {
                    FreeRegion(oldOffset, oldCapacity);
                }
                else if (!isNew)
                {
                    _transaction.FreeAtCommit.Add(new KeyValuePair<long, long>(oldOffset, oldCapacity));
                }
                entry.Offset = Allocate(record.Length);
                entry.Length = record.Length;
                entry.Capacity = record.Length;
            }
            Touch(table, entry);
            WriteRecord(entry.Offset, record);
        }

        private void Touch(TableInfo table, RowEntry entry)
        {
            if (_transaction.TouchedSet.Add(entry))
            {
                _transaction.Touched.Add(entry);
            }
            _transaction.Tables.Add(table);
        }

        /// <summary>
        /// Takes the smallest gap that holds the length, or the end of the file.
        /// </summary>
        private long Allocate(int length)
        {
            int best = -1;
            for (int i = 0; i < _gaps.Count; i++)
            {
                if (_gaps.Values[i] >= length && (best < 0 || _gaps.Values[i] < _gaps.Values[best]))
                {
                    best = i;
                }
            }
            long offset = _dataStream.Length;
            if (best >= 0)
            {
                offset = _gaps.Keys[best];
                long size = _gaps.Values[best];
                _gaps.RemoveAt(best);
                if (size > length)
                {
                    _gaps.Add(offset + length, size - length);
                }
            }
            _transaction.Allocated.Add(offset);
            Journal(() => AddGap(offset, length));
            return offset;
        }

        private void FreeRegion(long offset, long length)
        {
            AddGap(offset, length);
            Journal(() => RemoveGap(offset, length));
        }

        /// <summary>
        /// Adds a free region, merged with the gaps beside it.
        /// </summary>
        private void AddGap(long offset, long length)
        {
            int before = FindGap(offset);
            if (before >= 0 && _gaps.Keys[before] + _gaps.Values[before] == offset)
            {
                offset = _gaps.Keys[before];
                length += _gaps.Values[before];
                _gaps.RemoveAt(before);
            }
            long after;
            if (_gaps.TryGetValue(offset + length, out after))
            {
                _gaps.Remove(offset + length);
                length += after;
            }
            _gaps.Add(offset, length);
        }

        /// <summary>
        /// Takes a region out of the gap that holds it.
        /// </summary>
        private void RemoveGap(long offset, long length)
        {
            int index = FindGap(offset);
            long start = _gaps.Keys[index];
            long end = start + _gaps.Values[index];
            _gaps.RemoveAt(index);
            if (offset > start)
            {
                _gaps.Add(start, offset - start);
            }
            if (end > offset + length)
            {
                _gaps.Add(offset + length, end - offset - length);
            }
        }

        /// <summary>
        /// The index of the last gap starting at or before the offset, or -1.
        /// </summary>
        private int FindGap(long offset)
        {
            IList<long> keys = _gaps.Keys;
            int low = 0;
            int high = keys.Count - 1;
            int found = -1;
            while (low <= high)
            {
                int middle = (low + high) / 2;
                if (keys[middle] <= offset)
                {
                    found = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return found;
        }

        private void Journal(Action undo)
        {
            _transaction.Undo.Add(undo);
        }

        /// <summary>
        /// Runs a call in an implicit transaction unless one is open: if it fails, nothing of it stays.
        /// </summary>
        private TResult RunInTransaction<TResult>(Func<TResult> action)
        {
            CheckOpen();
            if (_transaction != null)
            {
                return action();
            }
            _transaction = new Transaction();
            try
            {
                TResult result = action();
                Commit();
                return result;
            }
            catch
            {
                Rollback();
                throw;
            }
        }

        private void Commit()
        {
            Transaction transaction = _transaction;
            _transaction = null;
            foreach (KeyValuePair<long, long> slot in transaction.FreeAtCommit)
            {
                AddGap(slot.Key, slot.Value);
            }
            _heldEntries.AddRange(transaction.Touched);
            if (!_bulk)
            {
                WriteHeld(false);
            }
        }

        private void Rollback()
        {
            Transaction transaction = _transaction;
            _transaction = null;
            for (int i = transaction.Undo.Count - 1; i >= 0; i--)
            {
                transaction.Undo[i]();
            }
            ClearCache();
            foreach (TableInfo table in transaction.Tables)
            {
                foreach (IndexHolder holder in table.Indexes.Where(o => o.Index.IndexStyle != IndexStyle.Manual))
                {
                    holder.Built = false;
                }
            }
        }

        /// <summary>
        /// Where a row is: its slot in the data file and its row in the index file.
        /// </summary>
        private sealed class RowEntry
        {
            public int TableId;
            public long Key;
            public long Offset;
            public int Length;
            public int Capacity;
            public long Position = -1;
            public bool Deleted;
        }

        /// <summary>
        /// The changes of a transaction: how to undo them, the slots it allocated, the slots it frees at
        /// commit and the index rows to write.
        /// </summary>
        private sealed class Transaction
        {
            public bool IsExplicit;
            public readonly List<Action> Undo = new List<Action>();
            public readonly HashSet<long> Allocated = new HashSet<long>();
            public readonly List<KeyValuePair<long, long>> FreeAtCommit = new List<KeyValuePair<long, long>>();
            public readonly List<RowEntry> Touched = new List<RowEntry>();
            public readonly HashSet<RowEntry> TouchedSet = new HashSet<RowEntry>();
            public readonly HashSet<TableInfo> Tables = new HashSet<TableInfo>();
        }
    }
}
