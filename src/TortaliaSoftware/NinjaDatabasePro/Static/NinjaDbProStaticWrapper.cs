namespace TortaliaSoftware.NinjaDatabasePro.Static
{
    /// <summary>
    /// Static facade over one shared NinjaDbPro instance. Every member except Setup takes _locker
    /// before touching the instance, so two database calls never run at the same time. Each lock
    /// covers one call only, so a sequence of calls is not atomic.
    /// </summary>
    public static class NinjaDbProStaticWrapper
    {
        /// <summary>
        /// One lock guards every member, including plain property reads. Any new member that
        /// reaches _ninjaDbPro has to take this same lock to keep calls serialised.
        /// </summary>
        private static object _locker = new object();
        /// <summary>
        /// This stays null until Setup runs. Every other member dereferences it, so any call made
        /// before Setup throws a NullReferenceException.
        /// </summary>
        private static NinjaDbPro _ninjaDbPro;

        /// <summary>
        /// This reads and writes the password held by the shared instance. The value is not stored
        /// in the wrapper.
        /// </summary>
        public static string SchemaEncryptionPassword
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.SchemaEncryptionPassword;
                }
            }
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.SchemaEncryptionPassword = value;
                }
            }
        }

        /// <summary>
        /// The lock covers only reading the reference. Callers get the live list back and add to or
        /// enumerate it outside _locker, so changes to the list are not serialised with other
        /// database calls.
        /// </summary>
        public static System.Collections.Generic.List<ITrigger> Triggers
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.Triggers;
                }
            }
        }


        /// <summary>
        /// Maximum cache size. This applies if CacheRow was called
        /// </summary>
        public static long MaxCacheSize
        {
            get
            {
                lock (_locker)
                {

                    return _ninjaDbPro.MaxCacheSize;
                }
            }
            // The setter passes the value through unchanged. It takes effect only if CacheRow was
            // called, per the summary above.
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.MaxCacheSize = value;
                }
            }
        }

        public static System.TimeSpan CacheExpirationTime
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.CacheExpirationTime;
                }
            }
            // The TimeSpan is passed through as given. The wrapper does not check it for zero or
            // negative values.
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.CacheExpirationTime = value;
                }
            }
        }

        /// <summary>
        /// Encryptor implementation for row-by-row database encryption
        /// </summary>
        public static TortaliaSoftware.Serialization.IEncryption Encryptor
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.Encryptor;
                }
            }
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.Encryptor = value;
                }
            }
        }

        /// <summary>
        /// Block Size to use when encrypting/decrypting
        /// </summary>
        public static int EncryptionBlockSize
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.EncryptionBlockSize;
                }
            }
            // The block size is passed through unchanged. The wrapper does not check it against
            // EncryptionKeySize.
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.EncryptionBlockSize = value;
                }
            }
        }

        /// <summary>
        /// Key size to use when encrypting/decrypting
        /// </summary>
        public static int EncryptionKeySize
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.EncryptionKeySize;
                }
            }
            // The key size is passed through unchanged. The wrapper does not check it against
            // EncryptionBlockSize.
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.EncryptionKeySize = value;
                }
            }
        }

        /// <summary>
        /// How many extra characters to write to the end of the index file for each row (NULL characters). If you set to -1, it will automatically calculate the value for you based on your data (recommended). 
        /// </summary>
        public static int IndexPadding
        {
            // A value of -1 asks the library to pick the padding from the data, as the summary
            // above says. Any other value is passed through unchanged.
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.IndexPadding;
                }
            }
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.IndexPadding = value;
                }
            }
        }

        /// <summary>
        /// Storage provider used for the database files
        /// </summary>
        public static IStorage Storage
        {
            get
            {
                lock (_locker)
                {

                    return _ninjaDbPro.Storage;
                }
            }
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.Storage = value;
                }
            }
        }

        public static string UserName
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.UserName;
                }
            }
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.UserName = value;
                }
            }
        }

        public static string LicenseKey
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.LicenseKey;
                }
            }
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.LicenseKey = value;
                }
            }
        }

        /// <summary>
        /// Each size property is a separate locked read. Reading DataFileSize, IndexFileSize and
        /// SchemaFileSize one after another can mix values from before and after another thread's
        /// write.
        /// </summary>
        public static long DataFileSize
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.DataFileSize;
                }
            }
        }

        public static long SchemaFileSize
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.SchemaFileSize;
                }
            }
        }

        /// <summary>
        /// This is read in its own lock. It can differ from the sum of the separate size properties
        /// if another thread writes in between.
        /// </summary>
        public static long TotalFileSize
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.TotalFileSize;
                }
            }
        }

        public static long IndexFileSize
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.IndexFileSize;
                }
            }
        }

        /// <summary>
        /// Gets path to database files
        /// </summary>
        public static string DatabaseDirectory
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.DatabaseDirectory;
                }
            }
        }

        /// <summary>
        /// Gets database name
        /// </summary>
        public static string DatabaseName
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.DatabaseName;
                }
            }
        }

        /// <summary>
        /// Value incremented for each compiled version of the library (usually changes after each major update)
        /// </summary>
        public static decimal DatabaseAssemblyVersion
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.DatabaseAssemblyVersion;
                }
            }
        }

        /// <summary>
        /// Value incremented for each downloaded version of the library (usually changes after a minor update)
        /// </summary>
        public static decimal DatabaseFileVersion
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.DatabaseFileVersion;
                }
            }
        }

        public static EncodingFormat DataFormat
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.DataFormat;
                }
            }
            // Switching the format here takes the same lock as data calls, so the change cannot
            // happen in the middle of a save on another thread.
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.DataFormat = value;
                }
            }
        }

        /// <summary>
        /// This reads and writes the password held by the shared instance, under the same lock as
        /// the data calls that use it.
        /// </summary>
        public static string EncryptionPassword
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.EncryptionPassword;
                }
            }
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.EncryptionPassword = value;
                }
            }
        }

        /// <summary>
        /// The salt is read and written under the same lock as the password, but as a separate
        /// call. Changing both is not atomic across threads.
        /// </summary>
        public static string EncryptionSalt
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.EncryptionSalt;
                }
            }
            set
            {
                lock (_locker)
                {
                    _ninjaDbPro.EncryptionSalt = value;
                }
            }
        }

        /// <summary>
        /// This is a snapshot taken under the lock. Another thread can open or close the database
        /// right after it returns.
        /// </summary>
        public static bool IsDatabaseOpen
        {
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.IsDatabaseOpen;
                }
            }
        }


        /// <summary>
        /// True if database is in a transaction. Use BeginTransaction to turn this property to true. Use Commit to save all data and close transaction. Use Rollback to reverse all changes.
        /// </summary>
        public static bool IsTransactionOpen
        {
            // This is a snapshot taken under the lock. Another thread can commit or roll back
            // right after it returns.
            get
            {
                lock (_locker)
                {
                    return _ninjaDbPro.IsTransactionOpen;
                }
            }
        }

        /// <summary>
        /// This runs outside _locker, unlike every other member. It has to finish before other
        /// threads start using the wrapper. Calling it again replaces the shared instance, and the
        /// previous instance is not disposed here.
        /// </summary>
        public static void Setup(string databaseDirectory, string databaseName)
        {
            // Each call builds a new instance from the directory and name given, which later
            // members read back through DatabaseDirectory and DatabaseName.
            _ninjaDbPro = new NinjaDbPro(databaseDirectory, databaseName);
        }

        /// <summary>
        /// The lock covers only this read. Another thread's Save can run before the caller uses the
        /// key, so the key is not reserved by this call.
        /// </summary>
        public static long GetNextPrimaryKeyValue<T>() where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.GetNextPrimaryKeyValue<T>();
            }
        }

        /// <summary>
        /// Saves the schema to disk
        /// </summary>
        /// <param name="schemaClasses">List of SchemaClasses</param>
        public static void SaveSchema(System.Collections.Generic.List<SchemaClass> schemaClasses)
        {
            lock (_locker)
            {
                _ninjaDbPro.SaveSchema(schemaClasses);
            }
        }

        /// <summary>
        /// Flushes all data to disk
        /// </summary>
        public static void Flush()
        {
            lock (_locker)
            {
                _ninjaDbPro.Flush();
            }
        }

        /// <summary>
        /// The backup number is passed through unchanged. The same number identifies the backup in
        /// Restore and DeleteBackup.
        /// </summary>
        public static void Backup(int backupNumber)
        {
            lock (_locker)
            {
                _ninjaDbPro.Backup(backupNumber);
            }
        }

        /// <summary>
        /// Restore runs under the lock, so no other wrapper call runs on the database while it is
        /// in progress.
        /// </summary>
        public static void Restore(int backupNumber)
        {
            lock (_locker)
            {
                _ninjaDbPro.Restore(backupNumber);
            }
        }

        public static void DeleteBackup(int backupNumber)
        {
            lock (_locker)
            {
                _ninjaDbPro.DeleteBackup(backupNumber);
            }
        }

        /// <summary>
        /// Exports all rows in table to an xml file named after the type
        /// </summary>
        public static string ExportTableToXml<T>() where T : class, new()
        {
            lock (_locker)
            {

                return _ninjaDbPro.ExportTableToXml<T>();
            }
        }

        /// <summary>
        /// Imports all rows from XML file
        /// </summary>
        public static void ImportTableFromXml<T>(string xmlString) where T : class, new()
        {
            // The whole import runs as one locked call, so other threads see the table only before
            // or after the import.
            lock (_locker)
            {
                _ninjaDbPro.ImportTableFromXml<T>(xmlString);
            }
        }

        /// <summary>
        /// Returns true if the database files already exist on disk
        /// </summary>
        public static bool DoesDatabaseExist()
        {
            // This checks disk state under the lock. Another thread can create or delete the
            // database right after it returns.
            lock (_locker)
            {
                return _ninjaDbPro.DoesDatabaseExist();
            }
        }

        /// <summary>
        /// Load schema from disk
        /// </summary>
        public static System.Collections.Generic.List<SchemaClass> ExportSchema()
        {
            lock (_locker)
            {
                return _ninjaDbPro.ExportSchema();
            }
        }

        /// <summary>
        /// Calling this method will cause all row updates, new rows and deleted rows to be added into memory in a temporary cache. Call CommitTransaction to save the data to disk. Call RollbackTransaction to undo the changes.
        /// </summary>
        public static void BeginTransaction()
        {
            // The lock is released as soon as the transaction starts. Calls from other threads can
            // therefore run between BeginTransaction and CommitTransaction or RollbackTransaction,
            // because the wrapper does not hold the lock across the whole transaction.
            lock (_locker)
            {
                _ninjaDbPro.BeginTransaction();
            }
        }

        /// <summary>
        /// Begins a bulk operation which will open and close files as needed until the bulk operation is committed or rolled back
        /// </summary>
        public static void BeginBulkOperation()
        {
            // As with transactions, the lock covers only this call. Calls from other threads can
            // run until CommitBulkOperation or RollbackBulkOperation is called.
            lock (_locker)
            {
                _ninjaDbPro.BeginBulkOperation();
            }
        }

        /// <summary>
        /// Commits a bulk operation. Flushes any data and closes all files
        /// </summary>
        public static void CommitBulkOperation()
        {
            lock (_locker)
            {
                _ninjaDbPro.CommitBulkOperation();
            }
        }

        /// <summary>
        /// Stops a bulk operation
        /// </summary>
        public static void RollbackBulkOperation()
        {
            lock (_locker)
            {
                _ninjaDbPro.RollbackBulkOperation();
            }
        }

        /// <summary>
        /// Calling this method will save all row updates, new rows and deleted rows to the appropriate files. Call BeginTransaction to start transaction mode.
        /// </summary>
        public static void CommitTransaction()
        {
            lock (_locker)
            {
                _ninjaDbPro.CommitTransaction();
            }

        }

        /// <summary>
        /// This is a single locked call that runs the library's recalculation of unused space.
        /// </summary>
        public static void ReCalculateUnusedSpace()
        {
            lock (_locker)
            {
                _ninjaDbPro.ReCalculateUnusedSpace();
            }

        }

        /// <summary>
        /// Calling this method will cancel all pending row updates, new rows and deleted rows. Call BeginTransaction to start transaction mode.
        /// </summary>
        public static void RollbackTransaction()
        {
            lock (_locker)
            {
                _ninjaDbPro.RollbackTransaction();
            }
        }

        /// <summary>
        /// Gets a single index using the provided index name. Index names are case sensitive
        /// </summary>
        /// <typeparam name="T">Type of class to get the index for</typeparam>
        /// <param name="indexName">Index name to retrieve</param>
        /// <returns>IIndex</returns>
        public static IIndex GetIndex<T>(string indexName) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.GetIndex<T>(indexName);
            }
        }

        /// <summary>
        /// Search index by regular expression
        /// </summary>
        public static System.Collections.Generic.List<SingleIndexRecord<T, string>> SearchByRegex<T>(string indexName, System.Text.RegularExpressions.Regex searchRegex) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.SearchByRegex<T>(indexName, searchRegex);
            }
        }

        /// <summary>
        /// Searches a full text index for the exact string provided
        /// </summary>
        public static System.Collections.Generic.List<SingleIndexRecord<T, string>> SearchPhrase<T>(string indexName, string phrase, bool ignoreCase) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.SearchPhrase<T>(indexName, phrase, ignoreCase);
            }
        }

        /// <summary>
        /// Searches a full text index for all words provided with AND operators between. Like a search engine 
        /// </summary>
        public static System.Collections.Generic.List<SingleIndexRecord<T, string>> SearchAllKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.SearchAllKeywords<T>(indexName, keywords, ignoreCase);
            }
        }

        /// <summary>
        /// Searches a full text index for any words provided with OR operators between. Like a search engine 
        /// </summary>
        public static System.Collections.Generic.List<SingleIndexRecord<T, string>> SearchAnyKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.SearchAnyKeywords<T>(indexName, keywords, ignoreCase);
            }
        }

        /// <summary>
        /// Full text indexes do not have to match the property name.
        /// </summary>
        public static void AddFullTextIndex<T>(string indexName, string propertyName) where T : class, new()
        {
            lock (_locker)
            {
                _ninjaDbPro.AddFullTextIndex<T>(indexName, propertyName);
            }
        }

        /// <summary>
        /// Allows you to add a BaseSingleIndex derived class manually to the database.
        /// </summary>
        public static void AddIndex<T, TIndex>(BaseSingleIndex<T, TIndex> singleIndex) where T : class, new()
        {
            lock (_locker)
            {
                _ninjaDbPro.AddIndex<T, TIndex>(singleIndex);
            }
        }

        /// <summary>
        /// Allows you to add a BaseCompositeIndex derived class manually to the database. 
        /// </summary>
        public static void AddCompositeIndex<T>(BaseCompositeIndex<T> compositeIndex) where T : class, new()
        {
            lock (_locker)
            {
                _ninjaDbPro.AddCompositeIndex<T>(compositeIndex);
            }
        }

        /// <summary>
        /// Add a single index to the database
        /// </summary>
        /// <typeparam name="T">Type of object you want to index</typeparam>
        /// <typeparam name="TIndex">Property type of the object</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="propertyName">Property name to be indexed</param>
        /// <param name="indexStyle">Index type to use. DuplicateDisallow does not allow two items with the same index value. DuplicateAllow allows duplicates.</param>
        public static void AddIndex<T, TIndex>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
        {
            lock (_locker)
            {
                _ninjaDbPro.AddIndex<T, TIndex>(indexName, propertyName, indexStyle);
            }
        }

        /// <summary>
        /// Composite indexes are indexes with more than one property grouped together.
        /// Add a composite index to the database
        /// </summary>
        /// <typeparam name="T">Type of object you want to index</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="properties">Property names to be included in index</param>
        /// <param name="indexStyle">Index type to use. DuplicateDisallow does not allow two items with the same index value. DuplicateAllow allows duplicates.</param>
        public static void AddCompositeIndex<T>(string indexName, System.Collections.Generic.List<string> properties, IndexStyle indexStyle) where T : class, new()
        {
            lock (_locker)
            {
                _ninjaDbPro.AddCompositeIndex<T>(indexName, properties, indexStyle);
            }
        }

        /// <summary>
        /// Deletes and rebuilds all indexes
        /// </summary>
        public static void ReIndex<T>() where T : class, new()
        {
            lock (_locker)
            {
                _ninjaDbPro.ReIndex<T>();
            }
        }

        /// <summary>
        /// Removes an index by name. Index names are case sensitive
        /// </summary>
        public static void RemoveIndex<T>(string indexName)
        {
            lock (_locker)
            {
                _ninjaDbPro.RemoveIndex<T>(indexName);
            }
        }

        public static void OpenDatabase()
        {
            lock (_locker)
            {
                _ninjaDbPro.OpenDatabase();
            }
        }

        public static void CloseDatabase()
        {
            lock (_locker)
            {
                _ninjaDbPro.CloseDatabase();
            }
        }

        /// <summary>
        /// The lock is held only while the query object is created. Anything the caller later does
        /// with the returned query runs outside _locker.
        /// </summary>
        public static ObjectQuery<T> CreateObjectQuery<T>() where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.CreateObjectQuery<T>();
            }
        }

        /// <summary>
        /// The result list is fully built while the lock is held. The caller can then read it
        /// without the lock.
        /// </summary>
        public static System.Collections.Generic.List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.CreateIndexQuery<T, TIndex>(indexName);
            }
        }

        public static System.Collections.Generic.List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.CreateCompositeIndexQuery<T>(indexName);
            }
        }

        public static System.Collections.Generic.List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName, TIndex valueToFind) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.CreateIndexQuery<T, TIndex>(indexName, valueToFind);
            }
        }

        /// <summary>
        /// The values are passed through in the order given. The wrapper does not check their count
        /// or order against the composite index.
        /// </summary>
        public static System.Collections.Generic.List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName, System.Collections.Generic.List<object> valuesToFind) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.CreateCompositeIndexQuery<T>(indexName, valuesToFind);
            }
        }

        public static void ClearLazyLoadedValues()
        {
            lock (_locker)
            {
                _ninjaDbPro.ClearLazyLoadedValues();
            }
        }

        /// <summary>
        /// Loads all rows by index. Usually this will be the index on the primary key. Index names are case sensitive
        /// </summary>
        public static System.Collections.Generic.List<T> LoadAllByIndex<T>(string indexName, bool ascending) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.LoadAllByIndex<T>(indexName, ascending);
            }
        }

        /// <summary>
        /// Loads all rows per page by arbitrary index. Usually this will be the index on the primary key. Index names are case sensitive
        /// </summary>
        public static System.Collections.Generic.List<T> LoadPageByIndex<T>(string indexName, int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            // pageNumber and pageSize are passed through without checks. Zero or negative values
            // get whatever handling the library gives them.
            lock (_locker)
            {
                return _ninjaDbPro.LoadPageByIndex<T>(indexName, pageNumber, pageSize, ascending);
            }
        }

        /// <summary>
        /// Deletion runs under the lock, but the instance stays assigned. Later calls still reach
        /// it.
        /// </summary>
        public static void DeleteEntireDatabase()
        {
            lock (_locker)
            {
                _ninjaDbPro.DeleteEntireDatabase();
            }
        }

        /// <summary>
        /// Removes deleted rows from the database to reclaim space of deleted rows. This method also reorders the rows to the order they were originally entered.
        /// </summary>
        public static long Pack()
        {
            // The byte count the library returns is passed through unchanged. The whole pack runs under
            // the lock, so no save or load can interleave with it.
            lock (_locker)
            {
                return _ninjaDbPro.Pack();
            }
        }

        /// <summary>
        /// Saves a class to the disk
        /// </summary>
        public static T Save<T>(T value) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.Save<T>(value);
            }
        }

        /// <summary>
        /// Only the listed members are passed on to be written. The list is not checked or copied
        /// here.
        /// </summary>
        public static T SavePartial<T>(T value, System.Collections.Generic.List<string> fieldsOrPropertiesToSave) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.SavePartial<T>(value, fieldsOrPropertiesToSave);
            }
        }

        /// <summary>
        /// Saves List of objects to disk
        /// </summary>
        public static System.Collections.Generic.List<T> Save<T>(System.Collections.Generic.List<T> list) where T : class, new()
        {
            // The whole list is saved in one locked call, so other threads never see part of the
            // list written.
            lock (_locker)
            {
                return _ninjaDbPro.Save<T>(list);
            }
        }

        /// <summary>
        /// Deletes a class using the PrimaryKey property
        /// </summary>
        public static int Delete<T>(T row) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.Delete<T>(row);
            }
        }

        /// <summary>
        /// Deletes records from the database based on an array of primary keys
        /// </summary>
        public static int Delete<T>(long[] primaryKeys) where T : class, new()
        {
            // The array is passed through as given. A null or empty array gets the library's own
            // handling. The int it returns is passed back unchanged.
            lock (_locker)
            {
                return _ninjaDbPro.Delete<T>(primaryKeys);
            }
        }

        /// <summary>
        /// Deletes a single record by primary key
        /// </summary>
        public static int Delete<T>(long primaryKey) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.Delete<T>(primaryKey);
            }
        }


        /// <summary>
        /// Gets count of non-deleted rows in database file for T. This method is fast because it does not need to read any data from disk after the first load. 
        /// </summary>
        public static int RowCount<T>() where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.RowCount<T>();
            }
        }

        /// <summary>
        /// Truncates the table for type T, deleting all of its rows
        /// </summary>
        public static int Truncate<T>() where T : class, new()
        {
            // Truncate runs as one locked call. Its count is returned unchanged.
            lock (_locker)
            {
                return _ninjaDbPro.Truncate<T>();
            }
        }

        /// <summary>
        /// Gets a single row by primary key
        /// </summary>
        public static T Load<T>(long primaryKey) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.Load<T>(primaryKey);
            }
        }

        /// <summary>
        /// Only the members named in the list are passed on to be loaded. The list is not checked
        /// here.
        /// </summary>
        public static T LoadPartial<T>(long primaryKey, System.Collections.Generic.List<string> propertiesOrFieldsToLoad) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.LoadPartial<T>(primaryKey, propertiesOrFieldsToLoad);
            }
        }

        /// <summary>
        /// This is the non-generic overload for callers that know the type only at run time. It
        /// uses the same lock as Load&lt;T&gt;.
        /// </summary>
        public static object Load(System.Type type, long primaryKey)
        {
            lock (_locker)
            {
                return _ninjaDbPro.Load(type, primaryKey);
            }
        }

        /// <summary>
        /// Gets an entire list of type T from the database file
        /// </summary>
        public static System.Collections.Generic.List<T> LoadAll<T>() where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.LoadAll<T>();
            }
        }

        /// <summary>
        /// Gets a single page of type T from the database file
        /// </summary>
        public static System.Collections.Generic.List<T> LoadPage<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            // The arguments go straight to the library with no range checks in the wrapper.
            lock (_locker)
            {
                return _ninjaDbPro.LoadPage<T>(pageNumber, pageSize, ascending);
            }
        }

        /// <summary>
        /// Loading children happens inside the same single lock, so the parent and child rows come
        /// from one uninterrupted call.
        /// </summary>
        public static System.Collections.Generic.List<T> LoadAllWithChildren<T>() where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.LoadAllWithChildren<T>();
            }
        }

        public static System.Collections.Generic.List<T> LoadPageWithChildren<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.LoadPageWithChildren<T>(pageNumber, pageSize, ascending);
            }
        }

        public static System.Collections.Generic.List<Table> LoadSchema()
        {
            lock (_locker)
            {
                return _ninjaDbPro.LoadSchema();
            }
        }

        /// <summary>
        /// Checks to see if an index exists by name. Index names are case sensitive
        /// </summary>
        public static bool IndexExists<T>(string indexName) where T : class, new()
        {
            lock (_locker)
            {
                return _ninjaDbPro.IndexExists<T>(indexName);
            }
        }

        /// <summary>
        /// Checks to see if an index exists by name. Index names are case sensitive
        /// </summary>
        public static bool IndexExists(System.Type type, string indexName)
        {
            // This is the non-generic form of IndexExists<T>, using the same lock.
            lock (_locker)
            {
                return _ninjaDbPro.IndexExists(type, indexName);
            }
        }

        /// <summary>
        /// Call this method when you are done with the database like before it goes out of scope. This closes all the files and returns memory to the OS.
        /// </summary>
        public static void Dispose()
        {
            // C# lock is re-entrant on the same thread. A call back into this wrapper from inside
            // a database call on that thread does not block on _locker.
            lock (_locker)
            {
                _ninjaDbPro.Dispose();
            }
        }
    }
}
